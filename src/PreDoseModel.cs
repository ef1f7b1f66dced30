/*
 * A plain data holder with public get/set properties and no logic; unset numbers read zero and
 * unset strings read null.
 */
namespace ElnoLin
{
    class PreDoseModel
    {
        public int iCount { get; set; }
        public int id { get; set; }
        public string title { get; set; }
        /// <summary>
        /// Stored as a string rather than a bool, so this class does not limit which values it
        /// holds.
        /// </summary>
        public string isCheck { get; set; }
        public int ruleid { get; set; }
        public string ruleNumber { get; set; }
        public string ruledescription { get; set; }

    }
}
