/*
 * Component holding an integer refund amount for an entity.
 */
namespace BrivaRix.Components
{
    public struct Refundable
    {
        public int Value;

        public Refundable(int val)
        {
            Value = val;
        }
    }
}
