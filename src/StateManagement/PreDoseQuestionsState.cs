/*
 * Shares one pre-dose question list app-wide through a lazily created singleton, storing callers'
 * lists by reference.
 */
using System.Collections.Generic;

namespace ElnoLin.StateManagement
{
    public class PreDoseQuestionsState
    {
        private static PreDoseQuestionsState _instance;

        public static PreDoseQuestionsState Instance => _instance ?? (_instance = new PreDoseQuestionsState());

        public List<PreDoseQuestionModel> PreDoseQuestions { get; private set; } = new List<PreDoseQuestionModel>();

        public void SetPreDoseQuestions(List<PreDoseQuestionModel> questions)
        {
            PreDoseQuestions = questions;
        }
        public void ClearPreDoseQuestions()
        {
            // Empties the held list in place, so a list passed to SetPreDoseQuestions is emptied
            // too.
            PreDoseQuestions.Clear();
        }
    }
}
