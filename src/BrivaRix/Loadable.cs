/*
 * The default LoadContent does nothing, so implementers supply one only when they need content.
 */
namespace BrivaRix
{
    using Microsoft.Xna.Framework.Content;

    public interface Loadable
    {
        void LoadContent(ContentManager cm)
        {
        }
    }
}
