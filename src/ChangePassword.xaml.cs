/*
 * Runs the change-password screen: the constructor sets the layout for tablet, small or normal
 * screens, and the Submit handler checks the three password fields in order before calling
 * changePswdAPI. changePswdAPI posts the user id and the passwords as JSON with a bearer token,
 * both read from encrypted Preferences entries. On success it stores the returned reset-token
 * fields and calls logout to return to sign-in; on failure it shows the server's messages as
 * alerts. The eye buttons switch each field between masked and plain text.
 */
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Web;
using ImageCropper.Maui;
using InputKit.Shared.Controls;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Plugin.Media.Abstractions;
using Plugin.Settings;

namespace ElnoLin;

public partial class ChangePassword : ContentPage
{
    /// <summary>
    /// string.Format with string.Empty later leaves this text unchanged as long as it holds no
    /// format placeholder.
    /// </summary>
    String changePswdURL = GlobalVariables.basicURL + "user/change-password";
    /// <summary>
    /// Replaced by a new HttpClient on every changePswdAPI call.
    /// </summary>
    private HttpClient _client;
    String passFormatmsg = "Incorrect Password format. It should be minimum 8 and maximum 30 characters long and a combination of letters, numbers and special characters.";
    /// <summary>
    /// Lookaheads require a lowercase letter, an uppercase letter, a digit and one other character,
    /// with 8 to 30 characters in total: "Abcdef1!" (8 characters) passes, while "abcdefgh" fails
    /// the digit check.
    /// </summary>
    string passwordRegex = @"^(?=.*[a-z])(?=.*[A-Z])(?=.*\d)(?=.*[^\da-zA-Z]).{8,30}$";

    /// <summary>
    /// Needs Application.Current.MainPage to be set already, because the loader overlay is sized to
    /// its height.
    /// </summary>
    public ChangePassword()
	{
		InitializeComponent();
        //backImage
        toolbarChangePWd.Margin = Utils.backImgMargine();
        //stkloader
        var H = Microsoft.Maui.Controls.Application.Current.MainPage.Height;
        stk_Loader.HeightRequest = H;
        btnSave.Text = "Submit";
        stk_Loader.IsVisible = false;
        // Tablets return early, so the small-screen changes below apply only to other devices.
        if (DeviceInfo.Idiom == DeviceIdiom.Tablet) // For tablet mode
        {
            RowMid5.Height = new GridLength(70, GridUnitType.Star);
            logoImg1.HeightRequest = 130;
            logoImg1.Margin = new Thickness(0, 5, 0, 5);
            lblRecover.FontSize = 25;
            btnSave.WidthRequest = 300;
            stkiconFirstList.Padding = new Thickness(10, 20, 10, 20);
            midcol1.Width = new GridLength(25, GridUnitType.Star);
            midcol2.Width = new GridLength(50, GridUnitType.Star);
            midcol3.Width = new GridLength(25, GridUnitType.Star);
            return;
        }
        // Screens under 800 units tall get shorter first rows, and iOS also gets a shorter spacer
        // box.
        if (H < 800) // for small screen
        {
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                BoxFirst.HeightRequest = 15;
            }
            RowFirst2.Height = new GridLength(1, GridUnitType.Star);
            RowFirst3.Height = new GridLength(1, GridUnitType.Star);
        }
    }
    /// <summary>
    /// Runs on every keystroke and only recolours the entry; it does not block Submit. A match
    /// taking over 250 ms throws RegexMatchTimeoutException.
    /// </summary>
    private void HandlePassTextChanged(object sender, TextChangedEventArgs e)
    {
        bool isValidPassword = Regex.IsMatch(e.NewTextValue, passwordRegex, RegexOptions.IgnoreCase,
                                           TimeSpan.FromMilliseconds(250));
        ((Entry)sender).TextColor = isValidPassword ? Colors.Black : Colors.Red;

    }
    /// <summary>
    /// The button's text selects its action. Only the first failing check is reported, in this
    /// order: old, new and confirm present, then the new password's format, then the match.
    /// </summary>
    private void btnSave_Clicked(object sender, EventArgs e)
    {
        if (btnSave.Text == "Submit")
        {
            if (string.IsNullOrEmpty(txtOldPass.Text))
            {
                DisplayAlert(GlobalVariables.ElnoLin, "Please enter old password.", "OK");
            }
            else if (string.IsNullOrEmpty(txtNewPass.Text))
            {
                DisplayAlert(GlobalVariables.ElnoLin, "Please enter new password.", "OK");
            }
            else if (string.IsNullOrEmpty(txtConfirmPass.Text))
            {
                DisplayAlert(GlobalVariables.ElnoLin, "Please confirm new password.", "OK");
            }
            else if (!Regex.IsMatch(txtNewPass.Text, passwordRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250)))
            {
                DisplayAlert(GlobalVariables.ElnoLin, passFormatmsg, "OK");
            }
            else if (txtNewPass.Text == txtConfirmPass.Text)
            {
                // changePswdAPI is async void, so this handler returns before the request
                // finishes.
                changePswdAPI();
            }
            else
            {
                DisplayAlert(GlobalVariables.ElnoLin, "New password and confirm password must be same.", "OK");
            }
        }
        else if (btnSave.Text == "Back to Login")
        {
            Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.PopModalAsync();
        }
    }
    /// <summary>
    /// Shows the loader, sends the request, then hides the loader on every path: success, server
    /// error, or exception.
    /// </summary>
    private async void changePswdAPI()
    {
        try
        {
            stk_Loader.IsVisible = true;
            // The Preferences key itself is stored encrypted, so the lookup key must go through
            // Encryption before the stored value is decrypted.
            var verifyID = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("id"), string.Empty));
            _client = new HttpClient();
            Uri uri = new Uri(string.Format(changePswdURL, string.Empty));
            var checkAccessToken = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), string.Empty));
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", checkAccessToken);
            var json = JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                { "userId", verifyID },
                {"oldPassword",txtOldPass.Text },
                { "newPassword",txtNewPass.Text},
                {"confirmPassword",txtConfirmPass.Text }
            });
            var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
            var result = await _client.PostAsync(uri, content);
            // The body is deserialized and then parsed again from its string form, so a body that
            // is not JSON throws and is handled by the catch block.
            var replyJson = JsonConvert.DeserializeObject(result.Content.ReadAsStringAsync().Result);
            JObject reply = JObject.Parse(replyJson.ToString());
            // On success the reply must contain a "user" object with both token fields, or the
            // indexing throws into the catch.
            if (result.IsSuccessStatusCode)
            {
                stk_Loader.IsVisible = false;
                var user = (JObject)reply["user"];
                Preferences.Set(Cryptography.Encryption("passwordResetToken"), Cryptography.Encryption((user["passwordResetToken"]).ToString()));
                Preferences.Set(Cryptography.Encryption("passwordResetTokenExpiryTime"), Cryptography.Encryption((user["passwordResetTokenExpiryTime"]).ToString()));
                txtOldPass.Text = "";
                txtNewPass.Text = "";
                txtConfirmPass.Text = "";
                await DisplayAlert(GlobalVariables.ElnoLin, "Password changed successfully", "OK");
                // Runs only after the alert is dismissed, because the alert is awaited.
                logout();
            }
            else
            {
                // A missing "errors" key gives null here and falls through to the single "message"
                // alert; otherwise each error message is shown in turn.
                var dataValidation = (JArray)reply["errors"];
                if (dataValidation != null)
                {
                    if (replyJson.ToString().Contains("data"))
                    {
                        stk_Loader.IsVisible = false;
                        foreach (JObject error in dataValidation)
                        {
                            await DisplayAlert(GlobalVariables.ElnoLin, (error["message"]).ToString(), "OK");
                        }
                    }
                    else
                    {
                        stk_Loader.IsVisible = false;
                        foreach (JObject error in dataValidation)
                        {
                            await DisplayAlert(GlobalVariables.ElnoLin, (error["message"]).ToString(), "OK");
                        }
                    }
                }
                else
                {
                    stk_Loader.IsVisible = false;
                    await DisplayAlert(GlobalVariables.ElnoLin, (reply["message"]).ToString(), "OK");
                }
            }
        }
        catch (Exception ex)
        {
            // Alert text is chosen by the exception message: "Endpoint" gives the generic error,
            // "resolve host" gives the internet error, and any other message is shown as it is.
            string msg = ex.Message;
            stk_Loader.IsVisible = false;
            if (msg.Contains("Endpoint"))
            {
                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
            }else if (msg.Contains("resolve host"))
            {
                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.InternetErrorMsg, "OK");
            }
            else
            {
                await DisplayAlert(GlobalVariables.ElnoLin, msg, "OK");
            }
        }
    }
    /// <summary>
    /// Clears the stored values through refreshToken, then opens SignIn. On Android it replaces the
    /// main page; on other platforms it pushes SignIn as a modal.
    /// </summary>
    private void logout()
    {
        try
        {
            stk_Loader.IsVisible = true;
            refreshToken rt = new refreshToken();
            rt.saveKeyValues_Reset();
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                Microsoft.Maui.Controls.Application.Current.MainPage = new SignIn();
                stk_Loader.IsVisible = false;
            }
            else
            {
                Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.PushModalAsync(new SignIn());
                stk_Loader.IsVisible = false;
            }
        }
        catch (Exception ex)
        {

        }
    }
    private void BackBt_Clicked(object sender, EventArgs e)
    {
        Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.PopModalAsync();
    }
    /// <summary>
    /// A FileImageSource set from "eye.png" turns into the text "File: eye.png". That match means
    /// the text is masked, so this branch shows the hide icon and unmasks the field, and the else
    /// branch masks it again.
    /// </summary>
    private void ShowOldPass(object sender, EventArgs e)
    {
        if (ImgBtnOldPswd.Source.ToString() == "File: eye.png")
        {
            ImgBtnOldPswd.Source = "hide_eye.png";
            txtOldPass.IsPassword = !txtOldPass.IsPassword;
            txtOldPass.IsPassword = !txtOldPass.IsPassword;
            txtOldPass.IsPassword = false;
        }
        else
        {
            ImgBtnOldPswd.Source = "eye.png";
            txtOldPass.IsPassword = true;
        }
    }
    /// <summary>
    /// Same toggle as ShowOldPass, for the new-password field.
    /// </summary>
    private void ShowNewPass(object sender, EventArgs e)
    {
        if (ImgBtnNewPswd.Source.ToString() == "File: eye.png")
        {
            ImgBtnNewPswd.Source = "hide_eye.png";
            txtNewPass.IsPassword = !txtNewPass.IsPassword;
            txtNewPass.IsPassword = !txtNewPass.IsPassword;
            txtNewPass.IsPassword = false;
        }
        else
        {
            ImgBtnNewPswd.Source = "eye.png";
            txtNewPass.IsPassword = true;
        }
    }
    /// <summary>
    /// Same toggle as ShowOldPass, for the confirm-password field.
    /// </summary>
    private void ShowConfirmPass(object sender, EventArgs e)
    {
        if (ImgBtnConfirmPswd.Source.ToString() == "File: eye.png")
        {
            ImgBtnConfirmPswd.Source = "hide_eye.png";
            txtConfirmPass.IsPassword = !txtConfirmPass.IsPassword;
            txtConfirmPass.IsPassword = !txtConfirmPass.IsPassword;
            txtConfirmPass.IsPassword = false;
        }
        else
        {
            ImgBtnConfirmPswd.Source = "eye.png";
            txtConfirmPass.IsPassword = true;
        }
    }
}
