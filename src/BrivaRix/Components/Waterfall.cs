/*
 * Water data: a waterfall runs from one point to another, and a river runs between two pairs of
 * points. Each has an integer flow rate.
 */
using Microsoft.Xna.Framework;

namespace BrivaRix.Components
{
    public struct Waterfall
    {
        public Vector3 From;
        public Vector3 To;
        public int WaterFlowRate;
    }

    public struct River
    {
        public Vector3 FromA;
        public Vector3 FromB;
        public Vector3 ToA;
        public Vector3 ToB;
        public int WaterFlowRate;
    }
}
