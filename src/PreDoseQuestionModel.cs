/*
 * Holds one pre-dose condition with its title and its rule's id, number and description.
 */
namespace ElnoLin
{
    public class PreDoseQuestionModel
    {
        public int conditionId { get; set; }
        public string title { get; set; }
        public int ruleId { get; set; }
        public string ruleNumber { get; set; }
        public string ruledescription { get; set; }
    }
}
