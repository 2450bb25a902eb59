/*
 * A time window and the two float values that span it.
 */
namespace BrivaRix
{
    public class FloatLerpEvent
    {
        public float StartTime { get; set; }
        public float EndTime { get; set; }
        public float StartValue { get; set; }
        public float EndValue { get; set; }
    }
}
