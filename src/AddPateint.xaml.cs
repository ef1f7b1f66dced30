using System.Globalization;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RadioButton = InputKit.Shared.Controls.RadioButton;

namespace ElnoLin
{
    public partial class AddPateint : ContentPage
    {
        HttpClient _client;
        string AddPatientURL = GlobalVariables.basicURL + "patient/add";
        string Gender = "M";

        public AddPateint()
        {
            InitializeComponent();
            toolbarAddPatient.Margin = Utils.backImgMargine();
            // Future birth dates cannot be picked.
            txtDOB1.MaximumDate = DateTime.Now;
            if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
            {
                midcol1.Width = new GridLength(25, GridUnitType.Star);
                midcol2.Width = new GridLength(50, GridUnitType.Star);
                midcol3.Width = new GridLength(25, GridUnitType.Star);
            }
        }
        private void txtDOB1_DateSelected(object sender, DateChangedEventArgs e)
        {
            txtDOBedit.Text = e.NewDate.Value.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
            txtDOBedit.TextColor = Colors.Black;
        }
        private void RBFemale_Clicked(object sender, EventArgs e)
        {
            if ((sender as RadioButton).IsChecked)
                Gender = "F";
        }
        private void RBMale_Clicked(object sender, EventArgs e)
        {
            if ((sender as RadioButton).IsChecked)
                Gender = "M";
        }
        private void RBTrans_Clicked(object sender, EventArgs e)
        {
            if ((sender as RadioButton).IsChecked)
                Gender = "T";
        }
        /// <summary>
        /// The checks and messages of PatientProfileDetail, first failing one alerted.
        /// </summary>
        private async void btnSave_Clicked(object sender, EventArgs e)
        {
            string ErrorMessage = "";
            if (string.IsNullOrEmpty(txtfrstName.Text))
                ErrorMessage = "Please enter user First Name";
            else if (string.IsNullOrEmpty(txtlstName.Text))
                ErrorMessage = "Please enter user Last Name";
            else if (txtDOBedit.Text == "Date of Birth")
                ErrorMessage = "Please enter user DOB";
            else if (string.IsNullOrEmpty(txtHeight.Text))
                ErrorMessage = "Please enter user Height";
            else if (string.IsNullOrEmpty(txtWeight.Text))
                ErrorMessage = "Please enter user Weight";
            else if (string.IsNullOrWhiteSpace(txtfrstName.Text))
                ErrorMessage = "'First Name' cannot contain only blank space.";
            else if (string.IsNullOrWhiteSpace(txtlstName.Text))
                ErrorMessage = "'Last Name' cannot contain only blank space.";
            else if (txtHeight.Text.Contains(" "))
                ErrorMessage = "'Height' cannot contain blank space.";
            else if (txtWeight.Text.Contains(" "))
                ErrorMessage = "'Weight' cannot contain blank space.";
            else if (double.TryParse(txtHeight.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double h) && h > 300)
                ErrorMessage = "'Height' must not be greater than 300 cm.";
            else if (double.TryParse(txtWeight.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double w) && w > 1000)
                ErrorMessage = "'Weight' must not be greater than 1000 kg.";

            if (ErrorMessage != "")
                await DisplayAlert(GlobalVariables.ElnoLin, ErrorMessage, "OK");
            else
                AddPatientAPI();
        }
        /// <summary>
        /// POSTs the new patient; on success alerts the server's message and closes, and the page
        /// underneath reloads its list from its ModalPopping handler.
        /// </summary>
        private async void AddPatientAPI()
        {
            try
            {
                stk_Loader.IsVisible = true;
                _client = new HttpClient();
                Uri uri = new Uri(string.Format(AddPatientURL, string.Empty));
                string Token = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), null).ToString());
                _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                // Local midnight of the chosen date in epoch milliseconds, as PatientProfileDetail sends it.
                DateTimeOffset dateTimeOffset = (DateTimeOffset)DateTime.ParseExact(txtDOBedit.Text, "MM/dd/yyyy", CultureInfo.InvariantCulture);
                Dictionary<string, string> newbody = new Dictionary<string, string>
                { {"firstName", txtfrstName.Text.Trim() },
                   {"lastName", txtlstName.Text.Trim() },
                   {"aka", string.IsNullOrEmpty(txtAKA.Text) ? "" : txtAKA.Text.Trim() },
                   {"gender", Gender },
                   {"dob", dateTimeOffset.ToUnixTimeMilliseconds().ToString() },
                   {"height", txtHeight.Text },
                   {"weight", txtWeight.Text }
                };
                var content = new StringContent(JsonConvert.SerializeObject(newbody), Encoding.UTF8, "application/json");
                var response = await _client.PostAsync(uri, content);
                var res = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
                Console.WriteLine(res);
                JObject JObject = JObject.Parse(res.ToString());
                stk_Loader.IsVisible = false;
                if (response.IsSuccessStatusCode)
                {
                    await DisplayAlert(GlobalVariables.ElnoLin, JObject["message"].ToString(), "OK");
                    await Application.Current.MainPage.Navigation.PopModalAsync();
                }
                else
                {
                    JArray err = (JArray)JObject["errors"];
                    if (err != null)
                    {
                        foreach (JObject error in err)
                        {
                            await DisplayAlert(GlobalVariables.ElnoLin, error["message"].ToString(), "OK");
                        }
                    }
                    else
                    {
                        string ErrorMessage = JObject["message"].ToString();
                        if (ErrorMessage.Contains("Unauthorized"))
                            refreshTokenApi();
                        else
                            await DisplayAlert(GlobalVariables.ElnoLin, ErrorMessage, "OK");
                    }
                }
            }
            catch (Exception ex)
            {
                string errorLog = ex.Message.ToString();
                stk_Loader.IsVisible = false;
                if (errorLog.Contains("Endpoint"))
                    await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
                else if (errorLog.Contains("resolve host"))
                    await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.InternetErrorMsg, "OK");
                else
                    await DisplayAlert(GlobalVariables.ElnoLin, errorLog, "OK");
            }
        }
        /// <summary>
        /// Renews the token pair and saves again; if that fails the session is cleared and SignIn shown.
        /// </summary>
        private async void refreshTokenApi()
        {
            if (new refreshToken().refreshTokenResult())
            {
                AddPatientAPI();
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
