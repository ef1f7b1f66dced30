/*
 * Holds one symptom with its id, name, reaction type and a list of treatments. Each treatment
 * links a name to an emergency plan id and one of that plan's dose ids, all kept as strings.
 */
namespace ElnoLin
{
    public class SymptomsModel
    {
        public int id { get; set; }
        public string name { get; set; }
        public string reactionType { get; set; }
        public List<TreatmentModel> TreatmentList { get; set; }
    }

    public class TreatmentModel
    {
        public string treatmentId { get; set; }
        public string name { get; set; }
        public string emergencyPlanId { get; set; }
        public string emergencyPlanDoseId { get; set; }
    }
}
