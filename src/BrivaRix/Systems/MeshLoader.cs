/*
 * Loads content models into a growing array and returns each one's slot index as a MeshId. The
 * counter is both the next free slot and Count.
 */
using BrivaRix.Components.Rendering;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.Systems;
public class MeshLoader
{
    WorldProvider wp;
    public int Count => id;
    int id;
    public Model[] Models;
    public MeshLoader(WorldProvider wp)
    {
        this.wp = wp;
        this.Models = new Model[100];
        this.id = 0;
    }

    public MeshId LoadMesh(string name)
    {
        // The array doubles when full, so the 101st load grows it from 100 to 200.
        if (id >= Models.Length)
        {
            Array.Resize(
                ref Models,
                2 * Models.Length
            );
        }
        Models[id] = wp.Content.Load<Model>(name);
        return new MeshId
        {
            Id = id++,
        };
    }
}
