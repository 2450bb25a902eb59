/*
 * Component holding one integer that identifies a mesh.
 */
namespace BrivaRix.Components.Rendering
{
    public struct MeshId
    {
        public int Id;
    }
}
