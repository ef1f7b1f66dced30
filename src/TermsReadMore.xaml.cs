/*
 * Utils supplies the shared back-button margin. TermsReadMore builds one agreement's HTML from
 * GlobalVariables strings and renders it one way on iOS and another elsewhere. Its agree button is
 * enabled once the text is scrolled near the end. On agree, it calls back into the TermsCons page
 * that opened it and then closes itself.
 */
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using System;

namespace ElnoLin;

public class Utils
{
    /// <summary>
    /// The margins are static and mutable, so a change affects every page built after it.
    /// </summary>
    public static double backImgLeftMargin = 15, backImgRightMargin = 0, backImgTopMargin = 15, backImgBottomMargin = 0;
    /// <summary>
    /// Thickness takes left, top, right, bottom, so the fields are reordered here to match.
    /// </summary>
    public static Thickness backImgMargine()
    {
        return new Thickness(backImgLeftMargin, backImgTopMargin, backImgRightMargin, backImgBottomMargin);
    }
}
public partial class TermsReadMore : ContentPage
{
    TermsCons trmMain;

    int docType;
    /// <summary>
    /// Shows one full document. docType 1 is terms, 2 is privacy, any other value is HIPAA. The agree
    /// button stays disabled until the text is scrolled near its end.
    /// </summary>
    public TermsReadMore(int docType, TermsCons tmMain)
    {
        InitializeComponent();

        toolbarTermReadMore.Margin = Utils.backImgMargine();

        this.docType = docType;

        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            var display = DeviceDisplay.MainDisplayInfo;
            var height = display.Height / display.Density;

            // On iOS, screens shorter than 800 units get a smaller top spacer.
            if (height < 800)
            {
                BoxFirst.HeightRequest = 15;
            }
        }

      
        btnSubmit.IsEnabled = false;

        string termsContent = "";

        if (docType == 1)
        {
            lbltermHead.Text = "Standard Terms of Use";
            termsContent = GlobalVariables.TermsHtml1 + GlobalVariables.TermsHtml2;
        }
        else if (docType == 2)
        {
            lbltermHead.Text = "Privacy Policy";
            termsContent = GlobalVariables.PrivacyPolicyHtml;
            

            // The contact section is appended only on iOS. Other platforms instead get a separate
            // tappable email label, added below.
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                termsContent += GlobalVariables.PrivacyPolicyContactUs;
            }
        }
        else
        {
            lbltermHead.Text = "HIPAA Agreement";
            termsContent = GlobalVariables.HIPAAHtml;

            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                termsContent += GlobalVariables.HipaaContactUs;
            }

        }

        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {

            // On iOS, empty paragraphs are removed and font sizes are inlined: h1 becomes bold
            // 20px, and p and li become 18px. The result goes into lbltermContent3.
            termsContent = termsContent.Replace("<p><br></p>", "");
            termsContent = termsContent.Replace("<h1>", "<b style='font-size: 20px;'>");
            termsContent = termsContent.Replace("</h1>", "</b>");
            termsContent = termsContent.Replace("<p>", "<p style='font-size: 18px;'>");
            termsContent = termsContent.Replace("<li>", "<li style='font-size: 18px;'>");

            lbltermContent3.Text = termsContent;
        }
        else
        {

            // Elsewhere, the stack is rebuilt with an HTML label followed by a green email label
            // that opens a mailto link when tapped.
            stkTermDesc.Children.Clear();

            Label label = new Label();
            label.TextType = TextType.Html;
            label.Text = termsContent.Replace("'", "'");
            stkTermDesc.Children.Add(label);

           

            Label label2 = new Label();
            label2.Text = "contact@mail.example";
            label2.TextColor = Colors.Green;

            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += async (s, e) =>
            {
                var email = "contact@mail.example";
                await Launcher.OpenAsync(new Uri($"mailto:{email}"));
            };
            label2.GestureRecognizers.Add(tapGesture);
           
            stkTermDesc.Children.Add(label2);


        }

        trmMain = tmMain;

        // Logged-in users can read but not agree.
        if (Preferences.ContainsKey("loginStatus") && Preferences.Get("loginStatus", null) == "1")
        {
            btnSubmit.IsVisible = false;
        }
    }

    private void OnScrolled(object sender, ScrolledEventArgs e)
    {
        // For example, with a content height of 3000 and a view height of 700, the maximum scroll
        // is 2300, so the button is enabled once ScrollY reaches 2200. Nothing ever disables it
        // again.
        if(scrollView.ContentSize.Height - scrollView.Height <= e.ScrollY + 100)
        {
            btnSubmit.IsEnabled = true;
        }
        
    }

    private void BackBt_Clicked(object sender, EventArgs e)
    {
        Application.Current.MainPage.Navigation.PopModalAsync();
    }

    private void btnSubmit_Clicked(object sender, EventArgs e)
    {
        if (docType == 1)
        {
            trmMain.fncTerms();
        }
        else if (docType == 2)
        {
            trmMain.fncPrivacy();
        }
        else
        {
            trmMain.fncHipaa();
        }

        // Pops only after the callback, so TermsCons already shows the updated check when it
        // reappears.
        Application.Current.MainPage.Navigation.PopModalAsync();
    }  
}
