/*
 * Lets the user pick the patient's practice and a Palforzia-only flag, then POSTs them to
 * patient/assign-practice. Loading runs in order: GetPracticeListAPI fills the picker and
 * practiceIds side by side from practice/list, then calls GetPracticeAPI. GetPracticeAPI shows the
 * assigned practice's details and selects it in the picker. The picker index links the two lists,
 * so an item must sit at the same position in both; Submit requires a selection and sends the id
 * at that index.
 */
using Newtonsoft.Json.Linq;

namespace ElnoLin
{
    public partial class PracticeInfo : ContentPage
    {
        string PracticeListURL = GlobalVariables.basicURL + "practice/list";
        string GetPracticeURL = GlobalVariables.basicURL + "patient/get-assigned-practice/";
        string AssignPracticeURL = GlobalVariables.basicURL + "patient/assign-practice/";
        Patient patientSelected;
        // Practice ids in the order of the picker's items.
        List<string> practiceIds = new List<string>();

        public PracticeInfo(Patient patient)
        {
            InitializeComponent();
            toolbarPractice.Margin = Utils.backImgMargine();
            if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
            {
                midcol1.Width = new GridLength(25, GridUnitType.Star);
                midcol2.Width = new GridLength(50, GridUnitType.Star);
                midcol3.Width = new GridLength(25, GridUnitType.Star);
            }
            patientSelected = patient;
            lblPatientName.Text = patient.Name;
            // Async void, so the page shows while the list loads.
            GetPracticeListAPI();
        }
        /// <summary>
        /// Fills the picker from practice/list, then shows the assigned practice.
        /// </summary>
        async void GetPracticeListAPI()
        {
            try
            {
                stk_Loader.IsVisible = true;
                JObject joResponse = await ApiRequest.Send(this, stk_Loader, HttpMethod.Get, PracticeListURL, null, GetPracticeListAPI);
                if (joResponse == null)
                    return;
                // Both lists are cleared together so their positions stay aligned when a token
                // renewal reloads them.
                practiceIds = new List<string>();
                pkrPractice.Items.Clear();
                foreach (JObject practice in (JArray)joResponse["data"])
                {
                    practiceIds.Add(practice["id"].ToString());
                    pkrPractice.Items.Add(practice["name"].ToString());
                }
                // Called only once the picker is filled, because selecting the assigned practice
                // needs practiceIds.
                GetPracticeAPI();
            }
            catch (Exception ex)
            {
                await ApiRequest.ShowException(this, stk_Loader, ex);
            }
        }
        async void GetPracticeAPI()
        {
            try
            {
                stk_Loader.IsVisible = true;
                JObject joResponse = await ApiRequest.Send(this, stk_Loader, HttpMethod.Get, GetPracticeURL + patientSelected.id, null, GetPracticeAPI);
                // Without patientPracticeInfo nothing is assigned: the details frame stays hidden
                // and the picker stays unselected.
                if (joResponse == null || !joResponse.ContainsKey("patientPracticeInfo"))
                    return;
                JObject info = (JObject)joResponse["patientPracticeInfo"];
                JObject practice = (JObject)info["practice"];
                lblPracticeName.Text = practice["name"].ToString();
                lblPhone.Text = "Phone: " + practice["phone"];
                lblEmergency.Text = "Emergency: " + practice["emergencyNumber"];
                lblAddress.Text = "Address: " + practice["address"];
                // The verified status comes from the Patient passed to the page, not from this
                // reply.
                lblVerified.Text = patientSelected.isVerifiedByPractice?.ToLower() == "true" ? "Verified by your allergist" : "Not yet verified by your allergist";
                framePractice.IsVisible = true;
                // An assigned id missing from the list gives -1, which leaves the picker
                // unselected.
                pkrPractice.SelectedIndex = practiceIds.IndexOf(info["practiceId"].ToString());
                swPalforzia.IsToggled = info["isPalforziaOnlySelection"].ToString().ToLower() == "true";
            }
            catch (Exception ex)
            {
                await ApiRequest.ShowException(this, stk_Loader, ex);
            }
        }
        async void btnSubmit_Clicked(object sender, EventArgs e)
        {
            // -1 means no practice has been chosen.
            if (pkrPractice.SelectedIndex < 0)
            {
                await DisplayAlert(GlobalVariables.ElnoLin, "Please select a practice.", "OK");
                return;
            }
            AssignPracticeAPI();
        }
        /// <summary>
        /// POSTs the chosen practice; on success alerts the server's message and closes.
        /// </summary>
        async void AssignPracticeAPI()
        {
            try
            {
                stk_Loader.IsVisible = true;
                // Passing AssignPracticeAPI as the retry makes the renewed call read the picker
                // and switch again.
                JObject joResponse = await ApiRequest.Send(this, stk_Loader, HttpMethod.Post, AssignPracticeURL + patientSelected.id, new Dictionary<string, string>
                {
                    { "practiceId", practiceIds[pkrPractice.SelectedIndex] },
                    { "isPalforziaOnlySelection", swPalforzia.IsToggled.ToString() }
                }, AssignPracticeAPI);
                if (joResponse == null)
                    return;
                await DisplayAlert(GlobalVariables.ElnoLin, joResponse["message"].ToString(), "OK");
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
