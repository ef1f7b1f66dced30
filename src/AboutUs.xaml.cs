/*
 * Builds the About page: it shrinks the top spacer and logo on short iOS screens, enlarges text
 * and narrows the middle grid column on tablets, and sets the two description texts in code. The
 * back button closes the modal page, and the contact label opens the website in the browser.
 */
using Microsoft.Maui.Devices;

namespace ElnoLin;

public partial class AboutUs : ContentPage
{
    public AboutUs()
    {
        InitializeComponent();

        toolbarAboutUs.Margin = Utils.backImgMargine();

        DisplayInfo display = DeviceDisplay.MainDisplayInfo;
        // Pixel height divided by density gives device-independent units, e.g. 1334 px at density
        // 2 gives 667, under 800, so the compact sizes apply.
        var heightInDips = display.Height / display.Density;
        if (DeviceInfo.Platform == DevicePlatform.iOS && heightInDips < 800)
        {
            this.BoxFirst.HeightRequest = 20;
            logoImg1.HeightRequest = 50;
        }
        // On tablets the side columns grow from 5 to 25 parts and the middle one shrinks from 90 to 50.
        if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
        {
            lbltermHead.FontSize = 30;
            lblAboutUs.FontSize = 18;
            lblAboutUs2.FontSize = 18;
            lblContactWebsite.FontSize = 25;

            //top grid
            midcol1.Width = new GridLength(25, GridUnitType.Star);
            midcol2.Width = new GridLength(50, GridUnitType.Star);
            midcol3.Width = new GridLength(25, GridUnitType.Star);
        }

        lblAboutUs.Text = "The ElnoLin App is a product of Sample Ventures Co. The purpose of the Application is to serve as a secure digital dosing record and safety-optimization tool for food allergen desensitization.";
        lblAboutUs2.Text = "The ElnoLin is an Integrative and Evidence-Based Approach to Food Allergen Desensitization, providing education and tools to empower families living with life-threatening food allergy.";

    }
    void BackBt_Clicked(object sender, EventArgs e)
    {
        // This works only if the page was pushed onto the main page's modal stack.
        Application.Current.MainPage.Navigation.PopModalAsync();
    }
    void lblContactWebsite_Clicked(object sender, EventArgs e)
    {
        Launcher.OpenAsync(new Uri("http://www.product-site.example"));
    }
}
