using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ElnoLin
{
    public partial class PracticeInfo : ContentPage
    {
        HttpClient _client;
        string PracticeListURL = GlobalVariables.basicURL + "practice/list";
        string GetPracticeURL = GlobalVariables.basicURL + "patient/get-assigned-practice/";
        string AssignPracticeURL = GlobalVariables.basicURL + "patient/assign-practice/";
        Patient patientSelected;
        // Practice ids in the order of the picker's items.
        List<string> practiceIds = new List<string>();

        public PracticeInfo(Patient patient)
        {
            InitializeComponent();
            toolbarPractice.Margin = Utils.backImgMargine();
            if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
            {
                midcol1.Width = new GridLength(25, GridUnitType.Star);
                midcol2.Width = new GridLength(50, GridUnitType.Star);
                midcol3.Width = new GridLength(25, GridUnitType.Star);
            }
            patientSelected = patient;
            lblPatientName.Text = patient.Name;
            GetPracticeListAPI();
        }
        /// <summary>
        /// Fills the picker from practice/list, then shows the assigned practice.
        /// </summary>
        async void GetPracticeListAPI()
        {
            try
            {
                stk_Loader.IsVisible = true;
                JObject joResponse = await SendAPI(HttpMethod.Get, PracticeListURL, null, GetPracticeListAPI);
                if (joResponse == null)
                    return;
                practiceIds = new List<string>();
                pkrPractice.Items.Clear();
                foreach (JObject practice in (JArray)joResponse["data"])
                {
                    practiceIds.Add(practice["id"].ToString());
                    pkrPractice.Items.Add(practice["name"].ToString());
                }
                GetPracticeAPI();
            }
            catch (Exception ex)
            {
                await ShowException(ex);
            }
        }
        async void GetPracticeAPI()
        {
            try
            {
                stk_Loader.IsVisible = true;
                JObject joResponse = await SendAPI(HttpMethod.Get, GetPracticeURL + patientSelected.id, null, GetPracticeAPI);
                if (joResponse == null || !joResponse.ContainsKey("patientPracticeInfo"))
                    return;
                JObject info = (JObject)joResponse["patientPracticeInfo"];
                JObject practice = (JObject)info["practice"];
                lblPracticeName.Text = practice["name"].ToString();
                lblPhone.Text = "Phone: " + practice["phone"];
                lblEmergency.Text = "Emergency: " + practice["emergencyNumber"];
                lblAddress.Text = "Address: " + practice["address"];
                lblVerified.Text = patientSelected.isVerifiedByPractice?.ToLower() == "true" ? "Verified by your allergist" : "Not yet verified by your allergist";
                framePractice.IsVisible = true;
                pkrPractice.SelectedIndex = practiceIds.IndexOf(info["practiceId"].ToString());
                swPalforzia.IsToggled = info["isPalforziaOnlySelection"].ToString().ToLower() == "true";
            }
            catch (Exception ex)
            {
                await ShowException(ex);
            }
        }
        async void btnSubmit_Clicked(object sender, EventArgs e)
        {
            if (pkrPractice.SelectedIndex < 0)
            {
                await DisplayAlert(GlobalVariables.ElnoLin, "Please select a practice.", "OK");
                return;
            }
            AssignPracticeAPI();
        }
        /// <summary>
        /// POSTs the chosen practice; on success alerts the server's message and closes.
        /// </summary>
        async void AssignPracticeAPI()
        {
            try
            {
                stk_Loader.IsVisible = true;
                JObject joResponse = await SendAPI(HttpMethod.Post, AssignPracticeURL + patientSelected.id, new Dictionary<string, string>
                {
                    { "practiceId", practiceIds[pkrPractice.SelectedIndex] },
                    { "isPalforziaOnlySelection", swPalforzia.IsToggled.ToString() }
                }, AssignPracticeAPI);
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
