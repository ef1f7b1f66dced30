/*
 * Builds the contact page: after the XAML loads, the constructor enlarges fonts and widens the
 * middle grid column on tablets, adjusts spacing or logo size on iOS by screen height, and fills
 * the reference text. Tap handlers then hand email, document and web links to the system launcher,
 * and the back button closes the page as a modal.
 */
using InputKit.Shared.Controls;
using System;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Media;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Platform;

namespace ElnoLin
{
    public partial class ContactUs : ContentPage
    {
        public ContactUs()
        {
            InitializeComponent();

            toolbarContactUs.Margin = Utils.backImgMargine();

            // On tablets the three star columns split 25:50:25, so the middle column takes half
            // the width.
            if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
            {
                lblContactus.FontSize = 30;
                lblContactEmail.FontSize = 25;
                lblContactusNoteTitle.FontSize = 19;
                lblContactusNote.FontSize = 18;
                midcol1.Width = new GridLength(25, GridUnitType.Star);
                midcol2.Width = new GridLength(50, GridUnitType.Star);
                midcol3.Width = new GridLength(25, GridUnitType.Star);
                scrollView.HorizontalOptions= LayoutOptions.FillAndExpand;
            }

            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                var displayInfo = DeviceDisplay.MainDisplayInfo;
                // Height divided by density gives the height in device-independent units; for
                // example 1334 pixels at density 2 gives 667, below 800, so only the spacer
                // shrinks to 15, while taller screens get a 150 by 150 logo instead.
                if ((displayInfo.Height / displayInfo.Density) < 800)
                {
                    BoxFirst.HeightRequest = 15;
                }
                else
                {
                    logoImg1.HeightRequest = 150;
                    logoImg1.WidthRequest = 150;
                }
            }

            htmlContentRef.Text = GlobalVariables.GetReferenceString();
        }

        /// <summary>
        /// Only http and https addresses are handed off; any other scheme still loads inside the
        /// web view.
        /// </summary>
        void WebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // Check if the URL is a link
            if (e.Url.StartsWith("http://") || e.Url.StartsWith("https://"))
            {
                // Open the link in a browser
                Launcher.TryOpenAsync(e.Url);

                // Cancel the webview's navigation
                e.Cancel = true;
            }
        }

        private void lblContactEmail_Clicked(object sender, EventArgs e)
        {
            // The address comes from the label's own text, so the shown address and the one mailed
            // always match.
            Launcher.OpenAsync($"mailto:{lblContactEmail.Text}");
        }

        private void BackBt_Clicked(System.Object sender, System.EventArgs e)
        {
            // Assumes this page was pushed onto the modal stack.
            Application.Current.MainPage.Navigation.PopModalAsync();
        }

        private void lblContactLink_Clicked(object sender, EventArgs e)
        {
            Launcher.OpenAsync(new Uri("https://resources.elnolin.example/fsa-document/Letter+of+Medical+Necessity.docx"));
        }

        private void lblRTE_Clicked(object sender, EventArgs e)
        {
            Launcher.OpenAsync(new Uri("https://www.elnolin.example/mobile-app/data-erasure"));
        }
    }
}
