/*
 * Carries one user's notification settings as plain string properties with no logic, so callers
 * must parse and validate every value.
 */
namespace ElnoLin
{
    public class NotifSetting
    {
        public string id { get; set; }
        public string userId { get; set; }
        public string isActive { get; set; }
        public string doseReminder { get; set; }
        /// <summary>
        /// Dose times are unchecked text: nothing here enforces a format or their order.
        /// </summary>
        public string firstDoseTime { get; set; }
        public string secondDoseTime { get; set; }
        public string thirdDoseTime { get; set; }
        public string missedDoseAlert { get; set; }
        public string alertAfterDosageMissed { get; set; }
        public string observationTimer { get; set; }
        public string createdAt { get; set; }
        public string updatedAt { get; set; }
    }
}
