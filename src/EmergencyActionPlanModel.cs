/*
 * Plain data holder with three public settable properties and no logic.
 */
namespace ElnoLin
{
    public class EmergencyActionPlanModel
    {
        public int iCount { get; set; }
        public int id { get; set; }
        public string title { get; set; }
    }
}
