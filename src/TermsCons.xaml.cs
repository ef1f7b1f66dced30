/*
 * Runs the page where the user must accept three agreements: terms of use, privacy policy and
 * HIPAA. Each agreement is shown as a checkbox image. Tapping an unchecked image, or a read-more
 * button, opens a TermsReadMore modal. That modal is given a document type and this page, and
 * later calls fncTerms, fncPrivacy or fncHipaa to mark the image checked. Submit reads the three
 * images back and proceeds only when all three are checked. It then stores the
 * isPrivacyPolicyAgreed flag and, for page type 2, sends the agreement to the server before
 * opening MainPage. When the stored loginStatus is "1", the page becomes read-only: the checkboxes
 * and submit are hidden.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using CommunityToolkit.Maui.Alerts;
namespace ElnoLin;

public partial class TermsCons : ContentPage
{
    /// <summary>
    /// Replaced with a new HttpClient on every call to AgreeTermsOfUse.
    /// </summary>
    HttpClient _client;
    /// <summary>
    /// A value of 2 makes submit send the agreement to the server and then open MainPage; any other
    /// value makes submit just close this modal.
    /// </summary>
    public int pageTypecls = 1;

    /// <summary>
    /// Built once, when the field is initialised, from GlobalVariables.basicURL.
    /// </summary>
    string updateTermsUrl = GlobalVariables.basicURL + "user/verify-terms-of-use";

    public TermsCons(int pageType = 1)
    {
        InitializeComponent();

        pageTypecls = pageType;
        toolbarTermOfUse.Margin = Utils.backImgMargine();

        Console.WriteLine("page type {0}",  pageTypecls);

        var display = DeviceDisplay.MainDisplayInfo;
        // Converts pixels to device-independent units. For example, 2532 px at density 3 gives
        // 844, which is under the 850 threshold used below for compact spacing on iOS.
        var height = display.Height / display.Density;

        // Restores all three checks from the single stored flag. Submit sets the flag, and
        // unchecking any box clears it, so a true flag means all three were accepted together.
        if (Preferences.ContainsKey("isPrivacyPolicyAgreed") && Preferences.Get("isPrivacyPolicyAgreed", false) == true)
        {
            chkTemrs.Source = "check.png";
            chkPrivacy.Source = "check.png";
            chkHipaa.Source = "check.png";
        }

        // On tablets, 25/50/25 star columns keep the content in the middle half of the screen.
        if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
        {
            midcol1.Width = new GridLength(25, GridUnitType.Star);
            midcol2.Width = new GridLength(50, GridUnitType.Star);
            midcol3.Width = new GridLength(25, GridUnitType.Star);
            BoxFirst.HeightRequest = 20;
        }
        else if (DeviceInfo.Platform == DevicePlatform.iOS && height < 850)
        {
            BoxFirst.HeightRequest = 5;
        }

        txtTermSummary.Text = "These Terms of Use constitute a legally binding agreement made between you, whether personally or on behalf of an entity (“you”) ";
        txtPolicySummary.Text = "For Bluefield Ventures LLC’s ElnoLin App (“FAF App”), one of our main priorities is the privacy ";
        txtHipaaSummary.Text = "The Health Insurance Portability and Accountability Act of 1996 (HIPAA) is a federal law that required the ";

        // When logged in, the page is only for reading. On iOS the spacer is set again here,
        // overriding the value chosen above.
        if (Preferences.ContainsKey("loginStatus") && Preferences.Get("loginStatus", null) == "1")
        {
           
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {

                if (height < 850)
                {
                    BoxFirst.HeightRequest = 5;
                }
                else
                {
                    BoxFirst.HeightRequest = 30;
                }
            }

            lblTopNote.IsVisible = false;
            stkCheckTerm.IsVisible = false;
            stkCheckPrivacy.IsVisible = false;
            stkCheckHipaa.IsVisible = false;
            btnSubmit.IsVisible = false;
        }
    }

    private async void btnSubmit_Clicked(object sender, EventArgs e)
    {

        bool termsAccepted = false;
        // Checked state lives only in the image source. The fnc methods set "check.png", and its
        // string form carries the "File: " prefix, so the comparison must match exactly that text.
        if (chkTemrs.Source.ToString() == "File: check.png")
        {
            termsAccepted = true;
        }

        bool privacyAccepted = false;
        if (chkPrivacy.Source.ToString() == "File: check.png")
        {
            privacyAccepted = true;
        }

        bool hipaaAccepted = false;
        if (chkHipaa.Source.ToString() == "File: check.png")
        {
            hipaaAccepted = true;
        }

        // The nested checks report only the first missing agreement, in the order terms, privacy,
        // HIPAA.
        if (termsAccepted == true)
        {
            if (privacyAccepted == true)
            {
                if (hipaaAccepted == true)
                {

                    // The flag is stored before the server call, so it stays set even if the PUT
                    // fails.
                    Preferences.Set("isPrivacyPolicyAgreed", true);

                    if (pageTypecls == 2)
                    {
                     
                        HttpResponseMessage response = await AgreeTermsOfUse();

                        // Both the success and the failure branch fall through to pushing
                        // MainPage(true). The user moves on either way, after seeing a different
                        // alert.
                        if (response.IsSuccessStatusCode)
                        {

                            // Reads the body synchronously, deserializes and logs it, then parses
                            // it into a JObject.
                            var res = response.Content.ReadAsStringAsync().Result;
                            var json = JsonConvert.DeserializeObject(res);

                            Console.WriteLine(json);
                            JObject x = JObject.Parse(json.ToString());

                            await DisplayAlert(GlobalVariables.ElnoLin, "You have successfully accepted the terms and conditions. Please login to the app.", "OK");

                        }
                        else
                        {
                            await DisplayAlert("Error", "Failed to update agreement. Please try again later.", "OK");
                        }
                        await Application.Current.MainPage.Navigation.PushModalAsync(new MainPage(true));
                    }
                    else
                    {
                        // For any page type other than 2, this returns to the page that opened
                        // this modal.
                        await Application.Current.MainPage.Navigation.PopModalAsync();
                    }

                }
                else
                {
                    await DisplayAlert(GlobalVariables.ElnoLin, "Please accept HIPAA Agreement.", "OK");
                }
            }
            else
            {
                await DisplayAlert(GlobalVariables.ElnoLin, "Please accept our Privacy Policy.", "OK");
            }
        }
        else
        {
            await DisplayAlert(GlobalVariables.ElnoLin, "Please accept our Terms of Use.", "OK");
        }
    }

    /// <summary>
    /// Sends a PUT of the JSON object {"emailId": &lt;stored email&gt;} to updateTermsUrl. Any
    /// exception becomes a 500 response whose ReasonPhrase carries the message, so the caller only
    /// needs to check IsSuccessStatusCode.
    /// </summary>
    private async Task<HttpResponseMessage> AgreeTermsOfUse()
    {
        try
        {

            // Sends an empty string when no emailId has been stored.
            var emailId = Preferences.Get("emailId", string.Empty);

            _client = new HttpClient();

            // Formatting with string.Empty fills any {0} placeholder with nothing; a URL with no
            // placeholder passes through unchanged.
            var url = new Uri(string.Format(this.updateTermsUrl, string.Empty));

            var data = new Dictionary<string, string>
            {
                { "emailId", emailId },
               
            };

            var json = JsonConvert.SerializeObject(data);
            StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

            // Send the request with the PUT method
            return await _client.PutAsync(url, content);
        }
        catch (Exception ex)
        {
            return new HttpResponseMessage
            {
                StatusCode = System.Net.HttpStatusCode.InternalServerError,
                ReasonPhrase = "Exception occurred: " + ex.Message
            };
        }
    }


    /// <summary>
    /// Tapping a checked box unchecks it and clears the stored flag. Tapping an unchecked box does
    /// not check it; the check appears only after fncTerms is called from the reader's agree
    /// button. The same pattern applies to the privacy and HIPAA handlers below.
    /// </summary>
    private void chkTemrs_Tapped(object sender, EventArgs e)
    {
        if (chkTemrs.Source.ToString() == "File: check.png")
        {
            chkTemrs.Source = "uncheck.png";
            Preferences.Set("isPrivacyPolicyAgreed", false);
        }
        else
        {
            Application.Current.MainPage.Navigation.PushModalAsync(new TermsReadMore(1, this));
        }
    }

    private void chkPrivacy_Tapped(object sender, EventArgs e)
    {
        if (chkPrivacy.Source.ToString() == "File: check.png")
        {
            chkPrivacy.Source = "uncheck.png";
            Preferences.Set("isPrivacyPolicyAgreed", false);
        }
        else
        {
            Application.Current.MainPage.Navigation.PushModalAsync(new TermsReadMore(2, this));
        }
    }


    private void chkHipaa_Tapped(object sender, EventArgs e)
    {
        if (chkHipaa.Source.ToString() == "File: check.png")
        {
            chkHipaa.Source = "uncheck.png";
            Preferences.Set("isPrivacyPolicyAgreed", false);
        }
        else
        {
            Application.Current.MainPage.Navigation.PushModalAsync(new TermsReadMore(3, this));
        }
    }


    private void BackBt_Clicked(object sender, EventArgs e)
    {
        Application.Current.MainPage.Navigation.PopModalAsync();
    }

    /// <summary>
    /// Called by TermsReadMore when its document type is 1. fncPrivacy answers type 2 and fncHipaa
    /// any other type.
    /// </summary>
    public void fncTerms()
    {
        chkTemrs.Source = "check.png";
    }

    public void fncPrivacy()
    {
        chkPrivacy.Source = "check.png";
    }

    public void fncHipaa()
    {
        chkHipaa.Source = "check.png";
    }

    private void RadioBtnTerms_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
       
    }

    private void RadioBtnPrivacy_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
      
    }

    private void RadioBtnHipaa_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
     
    }

    /// <summary>
    /// Opens the same reader that tapping an unchecked box does, but whatever the box's current
    /// state.
    /// </summary>
    private void BtnReadMoreTerms_Clicked(object sender, EventArgs e)
    {
        Application.Current.MainPage.Navigation.PushModalAsync(new TermsReadMore(1,this));
    }

    private void BtnReadMorePolicy_Clicked(object sender, EventArgs e)
    {
        Application.Current.MainPage.Navigation.PushModalAsync(new TermsReadMore(2, this));
    }

    private void BtnReadMoreHipaa_Clicked(object sender, EventArgs e)
    {
        Application.Current.MainPage.Navigation.PushModalAsync(new TermsReadMore(3, this));
    }
}
