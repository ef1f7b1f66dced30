/*
 * Builds the start page with sign-up, sign-in and contact buttons, sized at construction for
 * tablets, Android phones or short screens. Each button shows the loader, pushes its page modally
 * on the app's main page, and hides the loader once the push finishes. On Android tablets the
 * contact label moves between bottom and top as the page rotates. The Android back button asks
 * before closing the app through a platform service.
 */
using Microsoft.Maui.Controls;
using Dallanex;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using System;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;


namespace ElnoLin
{
    public partial class MainPage : ContentPage
    {
        string AuthType;

        public MainPage(bool openauth)
        {
            InitializeComponent();
            stk_Loader.IsVisible = false;
            #region set font and heigh
            // On tablets, a corner radius of 40 on an 80-high button gives fully rounded ends, and
            // each border gets the same 500 by 80 box so it matches its button.
            if (Microsoft.Maui.Devices.DeviceInfo.Idiom == DeviceIdiom.Tablet)
            {
                btnSignUp.WidthRequest = 500;
                btnSignUp.HeightRequest = 80;
                btnSignUp.CornerRadius = 40;
                btnSignUp.FontSize = 25;

                btnBdr1.WidthRequest = 500;
                btnBdr1.HeightRequest = 80;

                btnSignIn.WidthRequest = 500;
                btnSignIn.HeightRequest = 80;

                btnBdr2.WidthRequest = 500;
                btnBdr2.HeightRequest = 80;

                btnSignIn.CornerRadius = 40;
                btnSignIn.FontSize = 25;

                lblContact.FontSize = 40;
                lblContact.HeightRequest = 80;

                BoxFirst.HeightRequest = 120;

                // Android tablets start with the label at the bottom; OnSizeAllocated then
                // switches it by orientation.
                if(Microsoft.Maui.Devices.DeviceInfo.Platform== DevicePlatform.Android)
                {      
                    lblContact.HeightRequest = 80;
                    lblContact.VerticalOptions = LayoutOptions.EndAndExpand;
                }
            }
            else if (Microsoft.Maui.Devices.DeviceInfo.Platform == DevicePlatform.Android)
            {
                lblContact.FontSize = 20;
                BoxFirst.HeightRequest = 150;
            }
            else
            {
                // For other phones, pixel height over density gives device-independent units. For
                // example, 1334 / 2 = 667 is at most 800, so the top box shrinks to 80, while 1792
                // / 2 = 896 keeps its default.
                var mainDisplayInfo = Microsoft.Maui.Devices.DeviceDisplay.MainDisplayInfo;
                var height = mainDisplayInfo.Height;
                var density = mainDisplayInfo.Density;
                var heightInDips = height / density;

                if (heightInDips <= 800)
                {
                    BoxFirst.HeightRequest = 80;
                }
                
            }
            #endregion
            // A registration id is stored only when it is non-empty, with both the key name and
            // the value encrypted, as the App constructor also does.
            if (!string.IsNullOrEmpty(GlobalVar.RegId))
            {
                Preferences.Set(Cryptography.Encryption("registrationId"), Cryptography.Encryption(GlobalVar.RegId));
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (Microsoft.Maui.Devices.DeviceInfo.Idiom == DeviceIdiom.Tablet)
            {
                if (Microsoft.Maui.Devices.DeviceInfo.Platform == DevicePlatform.Android)
                {
                    // Width below height means portrait; a square or landscape size puts the label
                    // at the top.
                    if (width < height)
                    {
                        lblContact.VerticalOptions = LayoutOptions.EndAndExpand;
                    }
                    else
                    {
                        lblContact.VerticalOptions = LayoutOptions.StartAndExpand;
                    }
                }
            }
        }

        /// <summary>
        /// Swaps the main content for the fingerprint panel; nothing in this class swaps it back.
        /// </summary>
        public void BioMetric_Auth()
        {
            fingerprintDroid.IsVisible = true;
            stk_FingerPrint.IsVisible = true;
            stk_MainPage.IsVisible = false;
        }


        async void btnSignUp_Clicked(object sender, System.EventArgs e)
        {
            stk_Loader.IsVisible = true;
            // The loader stays up until the pushed page is shown.
            await Application.Current.MainPage.Navigation.PushModalAsync(new SignUp());
            stk_Loader.IsVisible = false;
        }

        async void btnSignIn_Clicked(object sender, System.EventArgs e)
        {
            stk_Loader.IsVisible = true;
            await Application.Current.MainPage.Navigation.PushModalAsync(new SignIn());
            stk_Loader.IsVisible = false;
        }

        async void lblContact_Clicked(object sender, System.EventArgs e)
        {
            stk_Loader.IsVisible = true;
            await Application.Current.MainPage.Navigation.PushModalAsync(new ContactUs());
            stk_Loader.IsVisible = false;
        }

        protected override bool OnBackButtonPressed()
        {
            if (Microsoft.Maui.Devices.DeviceInfo.Platform == DevicePlatform.Android)
            {
                // The prompt runs later on the main thread, so this method returns before the
                // answer is known.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    if (await DisplayAlert("Do you want to exit the application?", "", "Yes", "No"))
                    {
                        Microsoft.Maui.Controls.DependencyService.Get<IAndroidMethods>().CloseApp();
                        base.OnBackButtonPressed();
                    }
                });
            }
            // Returning true stops the default back navigation on every platform; the app closes
            // only through CloseApp after a Yes.
            return true;
        }

        

        public interface ICloseApplication
        {
            void closeApplication();
        }

        public interface IAndroidMethods
        {
            void CloseApp();
        }
    }
}
