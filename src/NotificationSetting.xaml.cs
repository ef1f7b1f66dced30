using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ElnoLin
{
    public partial class NotificationSetting : ContentPage
    {
        HttpClient _client;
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
            for (int i = 1; i <= 24; i++)
                pkrAlertAfter.Items.Add(i.ToString());
            GetNotifSettingAPI();
        }
        async void GetNotifSettingAPI()
        {
            try
            {
                stk_Loader.IsVisible = true;
                JObject joResponse = await SendAPI(HttpMethod.Get, GetNotifSettingURL + PatientId, null, GetNotifSettingAPI);
                if (joResponse == null)
                    return;
                // Flags arrive as JSON booleans and read back as "True"/"False"; times as "HH:mm".
                setting = JsonConvert.DeserializeObject<NotifSetting>(joResponse["notificationSetting"].ToString());
                swDoseReminder.IsToggled = setting.doseReminder?.ToLower() == "true";
                swMissedDose.IsToggled = setting.missedDoseAlert?.ToLower() == "true";
                swObservationTimer.IsToggled = setting.observationTimer?.ToLower() == "true";
                if (DateTime.TryParse(setting.firstDoseTime, out DateTime t1))
                    tpFirstDose.Time = t1.TimeOfDay;
                if (DateTime.TryParse(setting.secondDoseTime, out DateTime t2))
                    tpSecondDose.Time = t2.TimeOfDay;
                if (DateTime.TryParse(setting.thirdDoseTime, out DateTime t3))
                    tpThirdDose.Time = t3.TimeOfDay;
                pkrAlertAfter.SelectedIndex = pkrAlertAfter.Items.IndexOf(setting.alertAfterDosageMissed ?? "");
            }
            catch (Exception ex)
            {
                await ShowException(ex);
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
                JObject joResponse = await SendAPI(HttpMethod.Post, SetNotifSettingURL + PatientId, new Dictionary<string, string>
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
                await Application.Current.MainPage.Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                await ShowException(ex);
            }
        }
        /// <summary>
        /// Sends one request with the stored token. Returns the body on success; otherwise alerts
        /// errors[].message or message (on "Unauthorized" renews the token and runs retry)
        /// and returns null.
        /// </summary>
        async Task<JObject> SendAPI(HttpMethod method, string url, Dictionary<string, string> body, Action retry)
        {
            _client = new HttpClient();
            Uri uri = new Uri(string.Format(url, string.Empty));
            string accessToken = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), null).ToString());
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            var request = new HttpRequestMessage(method, uri);
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await _client.SendAsync(request);
            var result = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
            Console.WriteLine(result);
            JObject joResponse = JObject.Parse(result.ToString());
            stk_Loader.IsVisible = false;
            if (response.IsSuccessStatusCode)
                return joResponse;
            JArray errors = (JArray)joResponse["errors"];
            if (errors != null)
            {
                foreach (JObject root in errors)
                {
                    await DisplayAlert(GlobalVariables.ElnoLin, root["message"].ToString(), "OK");
                }
            }
            else if (joResponse["message"].ToString().Contains("Unauthorized"))
            {
                refreshTokenApi(retry);
            }
            else
            {
                await DisplayAlert(GlobalVariables.ElnoLin, joResponse["message"].ToString(), "OK");
            }
            return null;
        }
        async Task ShowException(Exception ex)
        {
            string msg = ex.Message.ToString();
            stk_Loader.IsVisible = false;
            if (msg.Contains("Endpoint"))
                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
            else if (msg.Contains("resolve host"))
                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.InternetErrorMsg, "OK");
            else
                await DisplayAlert(GlobalVariables.ElnoLin, msg, "OK");
        }
        /// <summary>
        /// Renews the token pair and runs retry; if that fails the session is cleared and SignIn shown.
        /// </summary>
        async void refreshTokenApi(Action retry)
        {
            if (new refreshToken().refreshTokenResult())
            {
                retry();
                return;
            }
            new refreshToken().saveKeyValues_Reset();
            if (DeviceInfo.Platform == DevicePlatform.Android)
                Application.Current.MainPage = new SignIn();
            else
                await Application.Current.MainPage.Navigation.PushModalAsync(new SignIn());
        }
        private void BackBt_Clicked(object sender, EventArgs e)
        {
            Application.Current.MainPage.Navigation.PopModalAsync();
        }
    }
}
