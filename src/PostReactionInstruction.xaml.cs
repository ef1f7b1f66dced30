/*
 * Shows post-reaction instructions for one patient as a MAUI page. The constructor fills in the
 * patient name and an emergency number, makes both number labels dial when tapped, adjusts the
 * layout for tablets and short iOS screens, and then builds the instruction list.
 * GetPostInstructionPlanData turns three fixed strings into models and shows each one as a bold
 * white wrapping label with a spacer below it. The two button handlers either close this modal
 * page or open a dashboard for the stored patient.
 */
using System;
using System.Collections.Generic;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;


namespace ElnoLin {
    [global::Microsoft.Maui.Controls.Xaml.XamlCompilation(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    public partial class PostReactionInstruction : global::Microsoft.Maui.Controls.ContentPage {

        List<EmergencyActionPlanModel> PostInstructions = new List<EmergencyActionPlanModel>();
        /// <summary>
        /// Replaced by the constructor argument and read again only by Dashboard_Clicked.
        /// </summary>
        Patient patientSelected = new Patient();

        public PostReactionInstruction(Patient patientSelect, string PracticeEmergencyNo) {
        InitializeComponent();
            toolbarPostActionReaction.Margin = Utils.backImgMargine();
            patientSelected = patientSelect;
            LblPatientName.Text = "For " + patientSelect.Name;
            // A null or empty practice number falls back to 911, and the label text then becomes
            // the number that gets dialed.
            if (String.IsNullOrEmpty(PracticeEmergencyNo))
            {
                lblemergencyNo.Text = "911";
            }
            else
            {
                lblemergencyNo.Text = PracticeEmergencyNo;
            }

            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                // The number is read from the label when the tap happens, so it dials whatever
                // text the label holds at that moment.
                Launcher.OpenAsync("tel:" + lblemergencyNo.Text);
            };
            lblemergencyNo.GestureRecognizers.Add(tapGestureRecognizer);

            TapGestureRecognizer tapGestureRecognizer2 = new TapGestureRecognizer();
            tapGestureRecognizer2.Tapped += (s, e) =>
            {
                // This handler's label text is never set in this code, so it dials whatever text
                // lblemergencyNo2 carries when tapped.
                Launcher.OpenAsync("tel:" + lblemergencyNo2.Text);
            };
            lblemergencyNo2.GestureRecognizers.Add(tapGestureRecognizer2);
            {
                if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
                {
                    // Star weights of 25/50/25 give the middle column half the width, so a
                    // 1000-unit-wide grid splits into 250/500/250.
                    midcol1.Width = new GridLength(25, GridUnitType.Star);
                    midcol2.Width = new GridLength(50, GridUnitType.Star);
                    midcol3.Width = new GridLength(25, GridUnitType.Star);
                }
                else
                {
                    if (DeviceInfo.Platform == DevicePlatform.iOS)
                    {
                        DisplayInfo mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
                        // Converts the pixel height to device-independent units: for example, 1334
                        // px at density 2 gives 667, which is under 800, so the top spacer shrinks
                        // to 15.
                        var height = mainDisplayInfo.Height / mainDisplayInfo.Density;

                        if (height < 800)
                        {
                            BoxFirst.HeightRequest = 15;
                        }
                    }
                }
            }

            
            // Runs after InitializeComponent because it adds children to
            // postReactionInstructionList, which is created from XAML.
            GetPostInstructionPlanData();

        }
        private void GetPostInstructionPlanData()
        {
            string[] selStrs = { "Please immediately contact your allergist for further guidance or seek emergency medical attention.", "Continue to monitor symptoms, and do not hesitate to give epinephrine (possibly for a second time) if symptoms are worsening or not improving.",
                "If you administered epinephrine, lie back, with legs propped up by cushions to bring your feet above the level of your heart."};

            PostInstructions = new List<EmergencyActionPlanModel>();
            PostInstructions.Clear();

            for (int i = 0; i < selStrs.Length; i++)
            {

                // iCount counts from zero and id from one, so the first instruction gets iCount 0
                // and id 1.
                PostInstructions.Add(new EmergencyActionPlanModel() { iCount = i, id = i + 1, title = selStrs[i] });
            }


            foreach (EmergencyActionPlanModel item in PostInstructions)
            {


                Label labelList = new Label();
                labelList.Text = item.title;
                labelList.LineBreakMode = LineBreakMode.WordWrap;
                labelList.TextColor = Colors.White;
                labelList.VerticalOptions = LayoutOptions.FillAndExpand;
                labelList.HorizontalOptions = LayoutOptions.FillAndExpand;
                labelList.VerticalTextAlignment = TextAlignment.Start;
                labelList.HorizontalTextAlignment = TextAlignment.Start;
                labelList.FontAttributes = FontAttributes.Bold;
                // Children are only ever appended and never cleared, so each call adds a full copy
                // of the list to the container.
                postReactionInstructionList.Children.Add(labelList);

                // A 10-unit BoxView follows every label, including the last one, to space the
                // entries apart.
                postReactionInstructionList.Children.Add(new BoxView() { HeightRequest = 10});

            }
        }
        private async void BackBt_Clicked(object sender, EventArgs e)
        {
            // Pops from the modal stack of Application.Current.MainPage, so this page has to have
            // been pushed modally there.
            await Application.Current.MainPage.Navigation.PopModalAsync();
        }

        private async void Dashboard_Clicked(object sender, EventArgs e)
        {
            PatientDashboard dashboard = new PatientDashboard(false, "0","0");

            // The patient id is set on the dashboard after it is constructed and before it is
            // pushed.
            dashboard.PatientId1 = patientSelected.id;
            await Application.Current.MainPage.Navigation.PushModalAsync(dashboard);
        }
    }
}
