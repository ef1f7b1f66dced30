/*
 * Shows and edits one patient's notification settings: three switches, three dose times and an
 * alert-after picker holding 1 to 24. GetNotifSettingAPI loads the saved values into the controls
 * and keeps the received NotifSetting in the setting field; Save sends its isActive back
 * unchanged. btnSave_Clicked POSTs the controls' current values and closes the page on success.
 * Both calls append PatientId to their URL.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ElnoLin
{
    public partial class NotificationSetting : ContentPage
    {
        string GetNotifSettingURL = GlobalVariables.basicURL + "user/get-notification-setting/";
        string SetNotifSettingURL = GlobalVariables.basicURL + "user/set-notification-setting/";
        string PatientId = "";
        NotifSetting setting = new NotifSetting();

        /// <summary>
        /// patientId may be "" when the dashboard has no patient selected.
        /// </summary>
        public NotificationSetting(string patientId)
        {
            InitializeComponent();
            toolbarNotifSetting.Margin = Utils.backImgMargine();
            if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
            {
                midcol1.Width = new GridLength(25, GridUnitType.Star);
                midcol2.Width = new GridLength(50, GridUnitType.Star);
                midcol3.Width = new GridLength(25, GridUnitType.Star);
            }
            PatientId = patientId;
            // The items are the strings "1" to "24", so a saved value is matched by its text.
            for (int i = 1; i <= 24; i++)
                pkrAlertAfter.Items.Add(i.ToString());
            // The load is async void, so the page shows before the settings arrive.
            GetNotifSettingAPI();
        }
        async void GetNotifSettingAPI()
        {
            try
            {
                stk_Loader.IsVisible = true;
                JObject joResponse = await ApiRequest.Send(this, stk_Loader, HttpMethod.Get, GetNotifSettingURL + PatientId, null, GetNotifSettingAPI);
                if (joResponse == null)
                    return;
                // Flags arrive as JSON booleans and read back as "True"/"False"; times as "HH:mm".
                setting = JsonConvert.DeserializeObject<NotifSetting>(joResponse["notificationSetting"].ToString());
                // A missing flag gives null, which compares unequal, so the switch stays off.
                swDoseReminder.IsToggled = setting.doseReminder?.ToLower() == "true";
                swMissedDose.IsToggled = setting.missedDoseAlert?.ToLower() == "true";
                swObservationTimer.IsToggled = setting.observationTimer?.ToLower() == "true";
                // A missing or unparseable time leaves the picker's current time unchanged.
                if (DateTime.TryParse(setting.firstDoseTime, out DateTime t1))
                    tpFirstDose.Time = t1.TimeOfDay;
                if (DateTime.TryParse(setting.secondDoseTime, out DateTime t2))
                    tpSecondDose.Time = t2.TimeOfDay;
                if (DateTime.TryParse(setting.thirdDoseTime, out DateTime t3))
                    tpThirdDose.Time = t3.TimeOfDay;
                // For example, "6" selects index 5. A missing or unlisted value gives -1, leaving
                // no hour selected.
                pkrAlertAfter.SelectedIndex = pkrAlertAfter.Items.IndexOf(setting.alertAfterDosageMissed ?? "");
            }
            catch (Exception ex)
            {
                await ApiRequest.ShowException(this, stk_Loader, ex);
            }
        }
        /// <summary>
        /// POSTs the settings; on success alerts the server's message and closes.
        /// </summary>
        async void btnSave_Clicked(object sender, EventArgs e)
        {
            try
            {
                stk_Loader.IsVisible = true;
                // Flags are sent as bool.ToString(), "True" or "False", the same form they are
                // read in. Times use the TimeSpan format hh:mm, so 7 h 5 min becomes "07:05", and
                // an unset time is sent as "00:00". isActive is "True" if nothing was loaded. The
                // retry reruns the handler, so it reads the controls again.
                JObject joResponse = await ApiRequest.Send(this, stk_Loader, HttpMethod.Post, SetNotifSettingURL + PatientId, new Dictionary<string, string>
                {
                    { "isActive", setting.isActive ?? "True" },
                    { "doseReminder", swDoseReminder.IsToggled.ToString() },
                    { "firstDoseTime", (tpFirstDose.Time ?? TimeSpan.Zero).ToString(@"hh\:mm") },
                    { "secondDoseTime", (tpSecondDose.Time ?? TimeSpan.Zero).ToString(@"hh\:mm") },
                    { "thirdDoseTime", (tpThirdDose.Time ?? TimeSpan.Zero).ToString(@"hh\:mm") },
                    { "missedDoseAlert", swMissedDose.IsToggled.ToString() },
                    { "alertAfterDosageMissed", pkrAlertAfter.SelectedItem?.ToString() ?? "" },
                    { "observationTimer", swObservationTimer.IsToggled.ToString() }
                }, () => btnSave_Clicked(sender, e));
                if (joResponse == null)
                    return;
                await DisplayAlert(GlobalVariables.ElnoLin, joResponse["message"].ToString(), "OK");
                // Closes the page after the user dismisses the server's message.
                await Application.Current.MainPage.Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                await ApiRequest.ShowException(this, stk_Loader, ex);
            }
        }
        private void BackBt_Clicked(object sender, EventArgs e)
        {
            Application.Current.MainPage.Navigation.PopModalAsync();
        }
    }
}
