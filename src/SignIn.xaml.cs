/*
 * Checks the entered email and password, then posts them to the login endpoint together with
 * GlobalVar.RegId as deviceToken and the platform name. The reply decides what happens next. A
 * successful reply whose user has not accepted the terms of use opens the terms page and stops
 * there. Otherwise the tokens and user id are stored in Preferences and the dashboard replaces the
 * main page. Error replies are shown as alerts, and any exception, including a body that cannot be
 * parsed, goes to ApiRequest.ShowException together with the loader.
 */
using System.Text.RegularExpressions;
using Dallanex;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ElnoLin;

public partial class SignIn : ContentPage
{
    String loginURL = GlobalVariables.basicURL + "user/login";
    private HttpClient _client;
    string emailPattern = @"^([a-zA-Z0-9_\-\.]+)@([a-zA-Z0-9_\-\.]+)\.([a-zA-Z]{2,})$";

    public SignIn()
    {
        InitializeComponent();
        toolbarSignIn.Margin = Utils.backImgMargine();
        stk_Loader.IsVisible = false;
        // LastUsedEmail is written only after a login that reaches the dashboard. A failed
        // attempt, or one that stops at the terms page, leaves the previous address here.
        txtEmail.Text = Setting.LastUsedEmail;
    }
    private void btnSignIn_Clicked(object sender, EventArgs e)
    {
        // The checks run in order and only the first failure is shown. DisplayAlert is not
        // awaited, so the handler returns while the alert is still open.
        if (string.IsNullOrEmpty(txtEmail.Text))
        {
            DisplayAlert(GlobalVariables.ElnoLin, "Please fill email address", "OK");
        }
        else if (!Regex.IsMatch(txtEmail.Text, emailPattern, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250)))
        {
            DisplayAlert(GlobalVariables.ElnoLin, "Please fill valid email", "OK");
        }
        else if (string.IsNullOrEmpty(txtPassword.Text))
        {
            DisplayAlert(GlobalVariables.ElnoLin, "Please enter password.", "OK");
        }
        else
        {
            // loginAPI is async void, so this call returns at its first await, before the reply
            // arrives.
            loginAPI();
        }
    }
    private async void loginAPI()
    {
        try
        {
            stk_Loader.IsVisible = true;
            // Each attempt creates a new HttpClient and stores it in _client, replacing the one
            // from the previous attempt.
            _client = new HttpClient();
            // loginURL has no placeholder, so string.Format returns it unchanged. A brace anywhere
            // in the URL would make this call throw FormatException instead.
            Uri uri = new Uri(string.Format(loginURL, string.Empty));
            // Every platform other than Android is reported as "ios".
            var json = JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                { "emailId", txtEmail.Text },
                { "password", txtPassword.Text },
                { "deviceToken", GlobalVar.RegId },
                { "osType", DeviceInfo.Platform == DevicePlatform.Android ? "android" : "ios" }
            });
            var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
            var result = await _client.PostAsync(uri, content);
            // The body is read by blocking on Result after the response has arrived. JObject.Parse
            // throws on a body that is not a JSON object, which skips hiding the loader below and
            // goes straight to the catch.
            JObject reply = JObject.Parse(result.Content.ReadAsStringAsync().Result);
            stk_Loader.IsVisible = false;
            if (result.IsSuccessStatusCode)
            {
                // If "user" is missing, the cast yields null and the next line throws
                // NullReferenceException, which the catch handles.
                var user = (JObject)reply["user"];
                // The email is saved before the terms check, so it is present even when the terms
                // page opens and no tokens are stored.
                Preferences.Set("emailId", user["emailId"].ToString());
                if (!(bool)user["isTermsOfUseVerified"])
                {
                    // Returning here leaves loginStatus, the tokens and LastUsedEmail unset, so
                    // the user is not counted as signed in.
                    await Application.Current.MainPage.Navigation.PushModalAsync(new TermsCons(2));
                    return;
                }
                Preferences.Set("loginStatus", "1");
                // Both the key names and the values pass through Cryptography.Encryption. As a
                // result, these entries are not stored under the plain names accessToken,
                // refreshToken and id.
                Preferences.Set(Cryptography.Encryption("accessToken"), Cryptography.Encryption(reply["accessToken"].ToString()));
                Preferences.Set(Cryptography.Encryption("refreshToken"), Cryptography.Encryption(reply["refreshToken"].ToString()));
                Preferences.Set(Cryptography.Encryption("id"), Cryptography.Encryption(user["id"].ToString()));
                Setting.LastUsedEmail = txtEmail.Text;
                // Replacing MainPage discards the current navigation stack, this page included.
                Application.Current.MainPage = new PatientDashboard(false, "0", "0");
            }
            else
            {
                // A missing "errors" key gives null and falls to the single-message branch. A
                // value that is not an array makes this cast throw InvalidCastException.
                var dataValidation = (JArray)reply["errors"];
                if (dataValidation != null)
                {
                    foreach (JObject error in dataValidation)
                    {
                        // Each alert is awaited, so with two errors the second appears only after
                        // the first is dismissed.
                        await DisplayAlert(GlobalVariables.ElnoLin, (error["message"]).ToString(), "OK");
                    }
                }
                else
                {
                    // If "message" is also missing, ToString is called on null and throws, and the
                    // catch handles it.
                    await DisplayAlert(GlobalVariables.ElnoLin, (reply["message"]).ToString(), "OK");
                }
            }
        }
        catch (Exception ex)
        {
            await ApiRequest.ShowException(this, stk_Loader, ex);
        }
    }
    private void lblForgot_Clicked(object sender, EventArgs e)
    {
        // The push is not awaited, so the handler returns before the page appears.
        Application.Current.MainPage.Navigation.PushModalAsync(new ForgotPassword());
    }
    // No one is signed in here, so back leads to the welcome page: the one beneath, else a new one.
    private void BackBt_Clicked(object sender, EventArgs e)
    {
        if (Application.Current.MainPage is MainPage)
        {
            Application.Current.MainPage.Navigation.PopModalAsync();
        }
        else
        {
            Application.Current.MainPage = new MainPage(true);
        }
    }
    protected override bool OnBackButtonPressed()
    {
        // BackBt_Clicked does not read its arguments, so nulls are enough here. Returning true
        // marks the hardware back press as handled, so the platform does not also navigate.
        BackBt_Clicked(null, null);
        return true;
    }
    private void ShowPass(object sender, EventArgs e)
    {
        // A file image source prints as "File: " followed by the file name, so this condition
        // holds only while eye.png is showing. Any other source falls to the else branch, which
        // hides the password.
        if (ImgBtnPswd.Source.ToString() == "File: eye.png")
        {
            ImgBtnPswd.Source = "hide_eye.png";
            txtPassword.IsPassword = false;
        }
        else
        {
            ImgBtnPswd.Source = "eye.png";
            txtPassword.IsPassword = true;
        }
    }
}
