/*
 * Holds a logged dose's id, its patient id and its dosing time in epoch milliseconds.
 */
namespace ElnoLin
{
    public class DoseLogTimeModel
    {
        public int id { get; set; }
        public int patientId { get; set; }
        public long dosingTime { get; set; }
    }
}
