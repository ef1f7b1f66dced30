/*
 * Keeps one shared dose log time model behind a lazily created singleton instance.
 */
namespace ElnoLin.StateManagement
{
    public class DoseLogTimeState
    {
        private static DoseLogTimeState instance;
        public static DoseLogTimeState Instance => instance ?? (instance = new DoseLogTimeState());
        public DoseLogTimeModel doseLogTimeObj { get; private set; } = new DoseLogTimeModel();

        public void SetDoseTimeObj(DoseLogTimeModel doseLogObj)
        {
            doseLogTimeObj = doseLogObj;
        }
        /// <summary>
        /// Swaps in a new empty model, so a model passed earlier to SetDoseTimeObj keeps its
        /// values.
        /// </summary>
        public void ClearDoseTimeObj()
        {
            doseLogTimeObj = new DoseLogTimeModel();
        }
    }
}
