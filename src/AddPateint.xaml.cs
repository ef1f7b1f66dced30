/*
 * Collects a new patient's names, alias, gender, date of birth, height and weight, checks them on
 * Save, and POSTs them to patient/add through ApiRequest.Send. The gender radio buttons update the
 * Gender field, which starts as "M". The date picker writes the chosen date into txtDOBedit as
 * MM/dd/yyyy, and AddPatientAPI parses that same text back, so both places must use the same
 * format. Save alerts the first check that fails; AddPatientAPI is called only when every check
 * passes.
 */
using System.Globalization;
using Newtonsoft.Json.Linq;
using RadioButton = InputKit.Shared.Controls.RadioButton;

namespace ElnoLin
{
    public partial class AddPateint : ContentPage
    {
        string AddPatientURL = GlobalVariables.basicURL + "patient/add";
        string Gender = "M";

        public AddPateint()
        {
            InitializeComponent();
            toolbarAddPatient.Margin = Utils.backImgMargine();
            // Dates of birth later than the moment the page opened can't be picked.
            txtDOB1.MaximumDate = DateTime.Now;
            // On tablets the form sits in the middle half of the width, with columns of 25, 50 and
            // 25 stars.
            if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
            {
                midcol1.Width = new GridLength(25, GridUnitType.Star);
                midcol2.Width = new GridLength(50, GridUnitType.Star);
                midcol3.Width = new GridLength(25, GridUnitType.Star);
            }
        }
        private void txtDOB1_DateSelected(object sender, DateChangedEventArgs e)
        {
            // Invariant culture keeps the slashes whatever the device locale is, which ParseExact
            // in AddPatientAPI depends on. Black text marks the field as filled.
            txtDOBedit.Text = e.NewDate.Value.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
            txtDOBedit.TextColor = Colors.Black;
        }
        private void RBFemale_Clicked(object sender, EventArgs e)
        {
            // Only a checked button changes Gender, so a click that leaves the button unchecked
            // keeps the previous value.
            if ((sender as RadioButton).IsChecked)
                Gender = "F";
        }
        private void RBMale_Clicked(object sender, EventArgs e)
        {
            if ((sender as RadioButton).IsChecked)
                Gender = "M";
        }
        private void RBTrans_Clicked(object sender, EventArgs e)
        {
            if ((sender as RadioButton).IsChecked)
                Gender = "T";
        }
        /// <summary>
        /// The checks and messages of PatientProfileDetail, first failing one alerted.
        /// </summary>
        private async void btnSave_Clicked(object sender, EventArgs e)
        {
            string ErrorMessage = "";
            // Empty fields are checked first, then names made only of blanks, then spaces inside
            // height or weight, then upper bounds. A bound applies only when the text parses as an
            // invariant-culture number: for example, height "301" is refused and "300" passes.
            if (string.IsNullOrEmpty(txtfrstName.Text))
                ErrorMessage = "Please enter user First Name";
            else if (string.IsNullOrEmpty(txtlstName.Text))
                ErrorMessage = "Please enter user Last Name";
            else if (txtDOBedit.Text == "Date of Birth")
                ErrorMessage = "Please enter user DOB";
            else if (string.IsNullOrEmpty(txtHeight.Text))
                ErrorMessage = "Please enter user Height";
            else if (string.IsNullOrEmpty(txtWeight.Text))
                ErrorMessage = "Please enter user Weight";
            else if (string.IsNullOrWhiteSpace(txtfrstName.Text))
                ErrorMessage = "'First Name' cannot contain only blank space.";
            else if (string.IsNullOrWhiteSpace(txtlstName.Text))
                ErrorMessage = "'Last Name' cannot contain only blank space.";
            else if (txtHeight.Text.Contains(" "))
                ErrorMessage = "'Height' cannot contain blank space.";
            else if (txtWeight.Text.Contains(" "))
                ErrorMessage = "'Weight' cannot contain blank space.";
            else if (double.TryParse(txtHeight.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double h) && h > 300)
                ErrorMessage = "'Height' must not be greater than 300 cm.";
            else if (double.TryParse(txtWeight.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double w) && w > 1000)
                ErrorMessage = "'Weight' must not be greater than 1000 kg.";

            // An empty message means no check failed.
            if (ErrorMessage != "")
                await DisplayAlert(GlobalVariables.ElnoLin, ErrorMessage, "OK");
            else
                AddPatientAPI();
        }
        /// <summary>
        /// POSTs the new patient; on success alerts the server's message and closes, and the page
        /// underneath reloads its list from its ModalPopping handler.
        /// </summary>
        private async void AddPatientAPI()
        {
            try
            {
                // Send hides the loader once the reply arrives.
                stk_Loader.IsVisible = true;
                // Local midnight of the chosen date in epoch milliseconds, as PatientProfileDetail sends it.
                DateTimeOffset dateTimeOffset = (DateTimeOffset)DateTime.ParseExact(txtDOBedit.Text, "MM/dd/yyyy", CultureInfo.InvariantCulture);
                // Names and alias are trimmed and an empty alias is sent as "". Height and weight
                // go exactly as typed.
                Dictionary<string, string> newbody = new Dictionary<string, string>
                { {"firstName", txtfrstName.Text.Trim() },
                   {"lastName", txtlstName.Text.Trim() },
                   {"aka", string.IsNullOrEmpty(txtAKA.Text) ? "" : txtAKA.Text.Trim() },
                   {"gender", Gender },
                   {"dob", dateTimeOffset.ToUnixTimeMilliseconds().ToString() },
                   {"height", txtHeight.Text },
                   {"weight", txtWeight.Text }
                };
                // On "Unauthorized", Send renews the token and calls AddPatientAPI again, which
                // rebuilds the request from the current fields. Null means Send has already shown
                // any alert.
                JObject joResponse = await ApiRequest.Send(this, stk_Loader, HttpMethod.Post, AddPatientURL, newbody, AddPatientAPI);
                if (joResponse == null)
                    return;
                await DisplayAlert(GlobalVariables.ElnoLin, joResponse["message"].ToString(), "OK");
                // Closes the page only after the user has dismissed the server's message.
                await Application.Current.MainPage.Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                // Any exception, including a DOB text that ParseExact rejects, hides the loader
                // and is alerted.
                await ApiRequest.ShowException(this, stk_Loader, ex);
            }
        }
        private void BackBt_Clicked(object sender, EventArgs e)
        {
            Application.Current.MainPage.Navigation.PopModalAsync();
        }
    }
}
