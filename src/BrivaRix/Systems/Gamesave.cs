/*
 * Keeps the configuration passed at construction and exposes its "General" section bound to
 * GeneralSettings. It also keeps a JSON serializer and a last-save time, both static and so shared
 * by all instances. Save and Load take a world and a path that defaults to gamesave.json.
 */
namespace BrivaRix.Systems;

using Arch.Core;
using Arch.Persistence;
using Microsoft.Extensions.Configuration;

public class Gamesave
{
    // ReSharper disable once UnusedAutoPropertyAccessor.Local
    private IConfiguration Configuration { get; set; }

    /// <summary>
    /// Re-binds the section on every access rather than caching it.
    /// </summary>
    private GeneralSettings GeneralSettings
    {
        get { return Configuration.GetSection("General").Get<GeneralSettings>(); }
    }

    /// <summary>
    /// Set when the type is first initialised.
    /// </summary>
    private static DateTime LastSave = DateTime.Now;
    private static ArchJsonSerializer Serializer = new ();

    public Gamesave(IConfiguration configuration)
    {
        Configuration = configuration;
    }

    public void Save(World world, bool forceSave = false, string path = "gamesave.json")
    {
    }

    public void Load(ref World world, string path = "gamesave.json")
    {
    }

}
