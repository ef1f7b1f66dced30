/*
 * Lets the user pick one dose option for the selected patient. The options come from
 * dose-logging/all-options and are drawn as tappable rows. Next opens PreDoseQuestions for option
 * id 1; any other option, once confirmed, logs a skip. A skip first fetches the patient's
 * protocols to find the confirmed protocol id, then PUTs it with the reason id and the current
 * time to dose-logging/skip-dose. doseOptions is the shared state: BindDoseOptions replaces it,
 * row taps rewrite its isCheck flags and btnNext_Clicked reads them.
 */
using Newtonsoft.Json.Linq;

namespace ElnoLin
{
    public partial class DoseScreen : ContentPage
    {
        Patient patientSelected = new Patient();
        List<DoseScreenModel> doseOptions = new List<DoseScreenModel>();
        string ListDoseOptionURL = GlobalVariables.basicURL + "dose-logging/all-options";
        string DoseSkipURL = GlobalVariables.basicURL + "dose-logging/skip-dose";
        string ListProtocolURL = GlobalVariables.basicURL + "protocol/get-patient-protocols/";

        public DoseScreen(Patient patient)
        {
            InitializeComponent();
            toolbarDoseScreen.Margin = Utils.backImgMargine();
            patientSelected = patient;
            LblPatientName.Text = "For " + patientSelected.Name;
            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            // Sizes the loader to the full screen height in device units, which is pixels divided
            // by density; for example, 2400 / 3 = 800.
            stk_Loader.HeightRequest = mainDisplayInfo.Height / mainDisplayInfo.Density;
            if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
            {
                midcol1.Width = new GridLength(25, GridUnitType.Star);
                midcol2.Width = new GridLength(50, GridUnitType.Star);
                midcol3.Width = new GridLength(25, GridUnitType.Star);
            }
            // BindDoseOptions is async void, so the page appears before the options arrive.
            BindDoseOptions();
        }
        async void BindDoseOptions()
        {
            try
            {
                stk_Loader.IsVisible = true;
                // Passing BindDoseOptions as the retry makes a renewed token fetch the whole list
                // again.
                JObject joResponse = await ApiRequest.Send(this, stk_Loader, HttpMethod.Get, ListDoseOptionURL, null, BindDoseOptions);
                if (joResponse == null)
                    return;
                doseOptions = new List<DoseScreenModel>();
                // iCount records each option's 0-based position in the server's order.
                int i = 0;
                foreach (JObject option in (JArray)joResponse["options"])
                {
                    // Every option starts unchecked, so Next alerts until the user taps a row.
                    doseOptions.Add(new DoseScreenModel { iCount = i, id = (int)option["id"], title = option["title"].ToString(), isCheck = false });
                    i++;
                }
                loadDoseOptions();
            }
            catch (Exception ex)
            {
                await ApiRequest.ShowException(this, stk_Loader, ex);
            }
        }
        /// <summary>
        /// One row per option; tapping a row checks it and unchecks the others.
        /// </summary>
        void loadDoseOptions()
        {
            // The rows are rebuilt from scratch, so old rows must be removed first.
            stkDoseOptions.Children.Clear();
            foreach (var item in doseOptions)
            {
                var stk = new StackLayout();
                stk.Orientation = StackOrientation.Horizontal;
                stk.Padding = new Thickness(6, 10, 3, 10);
                var img = new Image();
                img.Source = item.isCheck ? "check.png" : "uncheck.png";
                img.HeightRequest = 20;
                img.WidthRequest = 20;
                var lb = new Label();
                lb.Text = item.title;
                lb.FontSize = 15;
                lb.TextColor = Color.FromArgb("#3b3c3d");
                lb.Padding = new Thickness(10, 0, 10, 0);
                var tapGestureRecognizer = new TapGestureRecognizer();
                // The handler captures this row's item. It sets isCheck only on the option whose
                // id matches, clears all the others, then redraws every row so the check images
                // follow.
                tapGestureRecognizer.Tapped += (s, e) =>
                {
                    foreach (var option in doseOptions)
                    {
                        option.isCheck = option.id == item.id;
                    }
                    loadDoseOptions();
                };
                stk.GestureRecognizers.Add(tapGestureRecognizer);
                stk.Children.Add(img);
                stk.Children.Add(lb);
                stkDoseOptions.Children.Add(stk);
            }
        }
        /// <summary>
        /// Option 1 goes on to the pre-dose questions; any other option is a skip reason.
        /// </summary>
        async void btnNext_Clicked(object sender, EventArgs e)
        {
            // At most one option is checked, because each tap clears the rest.
            var selected = doseOptions.FirstOrDefault(o => o.isCheck);
            if (selected == null)
            {
                await DisplayAlert(GlobalVariables.ElnoLin, "Please select an option.", "OK");
                return;
            }
            if (selected.id == 1)
            {
                await Application.Current.MainPage.Navigation.PushModalAsync(new PreDoseQuestions(patientSelected));
                return;
            }
            // DisplayAlert with two buttons returns true only for "Yes".
            if (await DisplayAlert(GlobalVariables.ElnoLin, "Are you sure you want to skip the dose? Reason: " + selected.title, "Yes", "Cancel"))
            {
                SkipDoseAPI(selected.id);
            }
        }
        /// <summary>
        /// Logs the skip for the patient's confirmed protocol at the current time.
        /// </summary>
        async void SkipDoseAPI(int skipDoseReasonId)
        {
            try
            {
                stk_Loader.IsVisible = true;
                // The retry runs the whole skip again, including this protocol lookup.
                JObject joProtocols = await ApiRequest.Send(this, stk_Loader, HttpMethod.Get, ListProtocolURL + patientSelected.id, null, () => SkipDoseAPI(skipDoseReasonId));
                if (joProtocols == null)
                    return;
                // If no protocol is confirmed, protocolId stays "" and is sent as that. If several
                // are confirmed, the last one in the array wins.
                string protocolId = "";
                foreach (JObject patientProtocol in (JArray)joProtocols["patientProtocols"])
                {
                    // A JSON boolean gives "True" or "False" from ToString, hence the lowercasing.
                    if (patientProtocol["isConfirmedByPatient"].ToString().ToLower() == "true")
                    {
                        protocolId = patientProtocol["protocol"]["id"].ToString();
                    }
                }
                // The loader is shown again because the first Send hid it when its reply arrived.
                stk_Loader.IsVisible = true;
                JObject joResponse = await ApiRequest.Send(this, stk_Loader, HttpMethod.Put, DoseSkipURL, new Dictionary<string, string>
                {
                    { "patientId", patientSelected.id },
                    { "protocolId", protocolId },
                    { "skipDoseReasonId", skipDoseReasonId.ToString() },
                    { "dosingTime", DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString() }
                }, () => SkipDoseAPI(skipDoseReasonId));
                if (joResponse == null)
                    return;
                await DisplayAlert(GlobalVariables.ElnoLin, joResponse["message"].ToString(), "OK");
                // Closes the page after the user dismisses the server's message.
                await Application.Current.MainPage.Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                await ApiRequest.ShowException(this, stk_Loader, ex);
            }
        }
        private void BackBt_Clicked(object sender, EventArgs e)
        {
            Application.Current.MainPage.Navigation.PopModalAsync();
        }
    }
}
