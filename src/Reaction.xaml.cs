/*
 * Records a reaction for the selected patient. Symptoms from dosing-treatments/get-symptoms become
 * checkbox rows. Submit checks the selection and time, POSTs the reaction to
 * dose-logging/log-reaction, then opens EmergencyActionPlan. If DoseLogTimeState holds a dose for
 * this same patient, the reaction is linked to it, and the last logged dose decides whether its
 * observation timer is still running. Every request goes through CallApi, which retries once after
 * a token renewal and returns null after alerting on failure.
 */
using ElnoLin.StateManagement;
using Newtonsoft.Json.Linq;

namespace ElnoLin
{
    public partial class Reaction : ContentPage
    {
        Patient patientSelected = new Patient();
        List<CheckBox> symptomChecks = new List<CheckBox>();

        public Reaction(Patient patient)
        {
            InitializeComponent();
            toolbarReaction.Margin = Utils.backImgMargine();
            patientSelected = patient;
            LblPatientName.Text = "For " + patient.Name;

            if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
            {
                midcol1.Width = new GridLength(25, GridUnitType.Star);
                midcol2.Width = new GridLength(50, GridUnitType.Star);
                midcol3.Width = new GridLength(25, GridUnitType.Star);
            }
            else if (DeviceInfo.Platform == DevicePlatform.iOS && DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density < 800)
            {
                // On iOS phones shorter than 800 device units, the top spacer shrinks to 20.
                BoxFirst.HeightRequest = 20;
            }

            // The reaction can't be dated after today; the time is checked on Submit.
            calender.MaxSelectedDate = DateTime.Now.Date;
            calender.SelectedDate = DateTime.Now.Date;
            // Seconds are dropped, so the default time is the current minute.
            dtPicker.Time = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, 0);

            GetSymptoms();
        }

        private void BackBt_Clicked(object sender, EventArgs e)
        {
            Application.Current.MainPage.Navigation.PopModalAsync();
        }

        private async void GetSymptoms()
        {
            // CallApi passes no loader to Send, so this page shows and hides the loader itself.
            stk_Loader.IsVisible = true;
            var jo = await CallApi(HttpMethod.Get, "dosing-treatments/get-symptoms/" + patientSelected.id, null);
            stk_Loader.IsVisible = false;
            if (jo == null)
            {
                return;
            }
            foreach (JObject s in (JArray)jo["symptoms"])
            {
                // Treatment ids are kept as text through ToString.
                var symptom = new SymptomsModel { id = (int)s["id"], name = s["name"].ToString(), TreatmentList = new List<TreatmentModel>() };
                foreach (JObject t in (JArray)s["treatments"])
                {
                    symptom.TreatmentList.Add(new TreatmentModel
                    {
                        treatmentId = t["treatmentId"].ToString(),
                        name = t["name"].ToString(),
                        emergencyPlanId = t["emergencyPlanId"].ToString(),
                        emergencyPlanDoseId = t["emergencyPlanDoseId"].ToString(),
                    });
                }
                // BindingContext carries the symptom, so Submit can read it back from the
                // checkbox.
                var check = new CheckBox { BindingContext = symptom, Color = Color.FromArgb("#4495A7") };
                var row = new HorizontalStackLayout { check, new Label { Text = symptom.name, TextColor = Colors.Black, VerticalOptions = LayoutOptions.Center } };
                var tap = new TapGestureRecognizer();
                // Tapping anywhere on the row, label included, toggles the box.
                tap.Tapped += (s1, e1) => check.IsChecked = !check.IsChecked;
                row.GestureRecognizers.Add(tap);
                symptomStack.Children.Add(row);
                symptomChecks.Add(check);
            }
        }

        private async void Submit_Clicked(object sender, EventArgs e)
        {
            // The selected symptoms keep the server's order.
            var selectedSympList = symptomChecks.Where(c => c.IsChecked).Select(c => (SymptomsModel)c.BindingContext).ToList();
            if (selectedSympList.Count == 0)
            {
                await DisplayAlert(GlobalVariables.ElnoLin, "Please select at least one symptom.", "OK");
                return;
            }
            // The picked day at midnight plus the picked time. For example, today with 14:30 gives
            // today at 14:30:00; an unset time gives midnight.
            var reactionDateTime = calender.SelectedDate.Value.Date.Add(dtPicker.Time ?? TimeSpan.Zero);
            // MaxSelectedDate limits only the day, so a later time on today's date is refused
            // here.
            if (reactionDateTime > DateTime.Now)
            {
                await DisplayAlert(GlobalVariables.ElnoLin, "DateTime cannot be more than current DateTime.", "OK");
                return;
            }
            // The local date and time become epoch milliseconds.
            var reactionTime = new DateTimeOffset(reactionDateTime).ToUnixTimeMilliseconds();

            // The dose logged in this run, if it was this patient's; otherwise the reaction stands alone.
            var doseLog = DoseLogTimeState.Instance.doseLogTimeObj;
            // An id of 0 means no dose is held. The patient ids are compared as text because
            // patientSelected.id is a string.
            var withDose = doseLog.id != 0 && doseLog.patientId.ToString() == patientSelected.id;

            stk_Loader.IsVisible = true;
            // Without a linked dose, doseLogId is null and is serialized as JSON null.
            var body = new Dictionary<string, object>
            {
                { "patientId", patientSelected.id },
                { "doseLogId", withDose ? doseLog.id : null },
                { "reactionTime", reactionTime.ToString() },
                { "symptoms", selectedSympList.Select(s => new Dictionary<string, object> { { "id", s.id }, { "reactionType", s.reactionType } }) },
            };
            var logged = await CallApi(HttpMethod.Post, "dose-logging/log-reaction", body);
            if (logged == null)
            {
                // The loader is hidden here because CallApi has already alerted and leaves the
                // loader alone.
                stk_Loader.IsVisible = false;
                return;
            }

            // A failed lookup leaves emergencyNo null through the ?. chain and doesn't stop the
            // flow.
            var practice = await CallApi(HttpMethod.Get, "patient/get-assigned-practice/" + patientSelected.id, null);
            var emergencyNo = practice?["patientPracticeInfo"]?["practice"]?["emergencyNumber"]?.ToString();

            // Without a linked dose, the reaction time is used as the dosing time and the timer
            // counts as stopped.
            var dosingTime = reactionTime;
            var isTimerRunning = false;
            if (withDose)
            {
                dosingTime = doseLog.dosingTime;
                var lastDose = await CallApi(HttpMethod.Get, "dose-logging/get-last-logged-dose/" + patientSelected.id, null);
                // lastManualDose is used when present; otherwise lastLoggedDose is used.
                var patientProtocol = (lastDose?["lastManualDose"] ?? lastDose?["lastLoggedDose"])?["patientProtocol"] as JObject;
                if (patientProtocol != null)
                {
                    // For example, a dose at 1,000,000 ms with 30 minutes of observation ends at
                    // 1,000,000 + 1,800,000 = 2,800,000. The timer runs while the current time is
                    // before that.
                    var observationEnd = dosingTime + (long)patientProtocol["observationTimeInMins"] * 60000;
                    isTimerRunning = DateTimeOffset.Now.ToUnixTimeMilliseconds() < observationEnd;
                }
            }

            // A treatment shared by several selected symptoms is listed once.
            var treatments = selectedSympList.SelectMany(s => s.TreatmentList).Select(t => t.name).Distinct().ToList();
            stk_Loader.IsVisible = false;
            // doseLogId is read from the log-reaction reply, whether or not a dose was linked.
            await Application.Current.MainPage.Navigation.PushModalAsync(new EmergencyActionPlan(patientSelected, emergencyNo, treatments, selectedSympList,
                (int)logged["doseLogId"], reactionTime.ToString(), dosingTime.ToString(), isTimerRunning));
        }

        /// <summary>
        /// One call to the API; returns the reply on success, otherwise alerts its errors and returns null.
        /// An expired token is refreshed and the call made once more.
        /// </summary>
        private async Task<JObject> CallApi(HttpMethod method, string path, object body, bool retry = true)
        {
            try
            {
                // The renewal runs the retry before Send returns.
                Task<JObject> retried = null;
                // The inner call passes retry false, so it gives Send no retry action and a second
                // "Unauthorized" just returns null. This limits renewal to one round.
                Action retryCall = retry ? () => retried = CallApi(method, path, body, false) : null;
                var jo = await ApiRequest.Send(this, null, method, GlobalVariables.basicURL + path, body, retryCall);
                // After a renewal, Send returns null. If a retry was started, its task is awaited
                // for the real result; if renewal failed, retried stays null and null is returned.
                if (jo != null || retried == null)
                {
                    return jo;
                }
                return await retried;
            }
            catch (Exception ex)
            {
                // A message containing "timed out" gets the general error text; any other
                // exception goes to ShowException's own matching.
                if (ex.Message.Contains("timed out"))
                {
                    await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
                }
                else
                {
                    await ApiRequest.ShowException(this, null, ex);
                }
            }
            // Reached only after an exception has been alerted.
            return null;
        }
    }
}
