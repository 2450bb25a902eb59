/*
 * Component that tags an entity with an integer Id.
 */
namespace BrivaRix.Components
{
    public struct ElectricArcCube
    {
        public int Id;

        public ElectricArcCube(int id)
        {
            Id = id;
        }
    }
}
