/*
 * Validates the sign-up form in a fixed order, then posts the names, email, password and its
 * confirmation to the sign-up endpoint. On success it shows the server's message and then pops the
 * top modal page. Failures appear as one alert per entry of an errors array, or as a single
 * message. Exceptions, including a body that cannot be parsed, go to ApiRequest.ShowException with
 * the loader.
 */
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ElnoLin;

public partial class SignUp : ContentPage
{
    String signUpURL = GlobalVariables.basicURL + "user/signup";
    private HttpClient _client;
    String passFormatmsg = "Incorrect Password format. It should be minimum 8 and maximum 30 characters long and a combination of letters, numbers and special characters.";
    /// <summary>
    /// Each lookahead requires one lowercase letter, one uppercase letter, one digit and one
    /// character that is neither, within 8 to 30 characters in total. Because the match runs with
    /// IgnoreCase, both letter lookaheads are met by a letter of either case. For example,
    /// "abcdef1!" (eight characters) passes.
    /// </summary>
    string passwordRegex = @"^(?=.*[a-z])(?=.*[A-Z])(?=.*\d)(?=.*[^\da-zA-Z]).{8,30}$";
    /// <summary>
    /// This is the same pattern the sign-in page uses, so any address that can register here also
    /// passes the sign-in check.
    /// </summary>
    string emailPattern = @"^([a-zA-Z0-9_\-\.]+)@([a-zA-Z0-9_\-\.]+)\.([a-zA-Z]{2,})$";

    public SignUp()
    {
        InitializeComponent();
        toolbarSignUp.Margin = Utils.backImgMargine();
        stk_Loader.IsVisible = false;
    }
    private void btnSignUp_Clicked(object sender, EventArgs e)
    {
        // The order is: names, email presence and format, password presence, confirmation
        // presence, password format, then equality. Only the first failure is shown, and alerts
        // are not awaited.
        if (string.IsNullOrEmpty(txtFirstName.Text))
        {
            DisplayAlert(GlobalVariables.ElnoLin, "Please enter first name.", "OK");
        }
        else if (string.IsNullOrEmpty(txtLastName.Text))
        {
            DisplayAlert(GlobalVariables.ElnoLin, "Please enter last name.", "OK");
        }
        else if (string.IsNullOrEmpty(txtEmail.Text))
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
        else if (string.IsNullOrEmpty(txtConfirmPass.Text))
        {
            DisplayAlert(GlobalVariables.ElnoLin, "Please confirm password.", "OK");
        }
        else if (!Regex.IsMatch(txtPassword.Text, passwordRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250)))
        {
            DisplayAlert(GlobalVariables.ElnoLin, passFormatmsg, "OK");
        }
        else if (txtPassword.Text == txtConfirmPass.Text)
        {
            // The comparison is ordinal and case-sensitive. The request starts only after every
            // check has passed. signUpAPI is async void, so this call returns before the reply
            // arrives.
            signUpAPI();
        }
        else
        {
            DisplayAlert(GlobalVariables.ElnoLin, "New password and confirm password must be same.", "OK");
        }
    }
    private async void signUpAPI()
    {
        try
        {
            stk_Loader.IsVisible = true;
            // Each attempt creates a new HttpClient and stores it in _client, replacing the
            // previous one.
            _client = new HttpClient();
            // signUpURL has no placeholder, so string.Format returns it unchanged.
            Uri uri = new Uri(string.Format(signUpURL, string.Empty));
            var json = JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                { "firstName", txtFirstName.Text },
                { "lastName", txtLastName.Text },
                { "emailId", txtEmail.Text },
                { "password", txtPassword.Text },
                { "confirmPassword", txtConfirmPass.Text }
            });
            var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
            var result = await _client.PostAsync(uri, content);
            // The body is read by blocking on Result. A body that is not a JSON object throws here
            // and goes to the catch without hiding the loader on this line.
            JObject reply = JObject.Parse(result.Content.ReadAsStringAsync().Result);
            stk_Loader.IsVisible = false;
            if (result.IsSuccessStatusCode)
            {
                // The alert is awaited, so the page closes only after OK is pressed. A reply
                // without "message" throws here and the catch handles it.
                await DisplayAlert(GlobalVariables.ElnoLin, reply["message"].ToString(), "OK");
                await Application.Current.MainPage.Navigation.PopModalAsync();
            }
            else
            {
                // A missing "errors" key gives null and falls to the single-message branch. A
                // non-array value makes the cast throw, and the catch handles it.
                var dataValidation = (JArray)reply["errors"];
                if (dataValidation != null)
                {
                    foreach (JObject error in dataValidation)
                    {
                        await DisplayAlert(GlobalVariables.ElnoLin, (error["message"]).ToString(), "OK");
                    }
                }
                else
                {
                    await DisplayAlert(GlobalVariables.ElnoLin, (reply["message"]).ToString(), "OK");
                }
            }
        }
        catch (Exception ex)
        {
            await ApiRequest.ShowException(this, stk_Loader, ex);
        }
    }
    private void BackBt_Clicked(object sender, EventArgs e)
    {
        // Pops the topmost modal page without awaiting it.
        Application.Current.MainPage.Navigation.PopModalAsync();
    }
}
