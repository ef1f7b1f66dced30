/*
 * Drives a patient profile page that shows one patient read-only, switches to an editable form,
 * validates the input, and sends the changes to a REST backend as a JSON PATCH. A profile picture
 * goes through three requests in order: a POST asks for an upload URL, a PUT sends the raw image
 * bytes to that URL, and a second POST attaches the uploaded file to the patient. The upload path
 * and file name returned by the first request are kept in Preferences under "uploadPath" and
 * "fileName", and the later steps read them back from there. ChangeApplicationLevelProperties
 * blanks those two keys after a save, after an attach succeeds and when the page is left.
 * btnSave.Text doubles as the mode flag: "Edit" means the read-only view and "Save Changes" means
 * the form is editable. When a response says "Unauthorized", refreshTokenApi is called, and it
 * sends the user to SignIn if the refresh fails.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Security.Cryptography;
using Microsoft.Maui.Controls.Xaml;
using static Microsoft.Maui.ApplicationModel.Permissions;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using RadioButton = InputKit.Shared.Controls.RadioButton;

namespace ElnoLin
{
    public partial class PatientProfileDetail : ContentPage
    {
        public static ImageCropper.Maui.ImageCropper Current { get; set; }
        /// <summary>
        /// Each request method assigns a new HttpClient here before it sends, so this field only
        /// ever holds the client of the most recent request.
        /// </summary>
        HttpClient _client;
        /// <summary>
        /// The patient id is appended to this base in UpdatePatient, giving
        /// ".../patient/update/{id}".
        /// </summary>
        string UpdatePatientURL = GlobalVariables.basicURL + "patient/update/";
        Plugin.Media.Abstractions.IMedia _mediaPicker;
        ImageSource _imageSource;
        Image image;
        /// <summary>
        /// Holds the last stream opened by the Choose Photo preview's ImageSource factory in
        /// btnCameraEdit_Clicked.
        /// </summary>
        Stream stream;
        /// <summary>
        /// First step of the picture upload: a POST here returns the uploadURL, uploadPath and
        /// fileName used by the next two steps.
        /// </summary>
        string imgPatientURL = GlobalVariables.basicURL + "patient/image/get-upload-url";
        /// <summary>
        /// Last step of the picture upload: a POST here links the already uploaded file to
        /// Patient_id.
        /// </summary>
        string AddPatientImgURL = GlobalVariables.basicURL + "patient/image/attach-uploaded-image";
        /// <summary>
        /// Gender code sent to the server. The constructor sets it from the patient, and the radio
        /// button handlers overwrite it with "M", "F" or "T".
        /// </summary>
        string Gender = "M";
        /// <summary>
        /// Raw date of birth from the patient, expected to be Unix time in seconds or milliseconds
        /// as digits.
        /// </summary>
        string DOB = "";
        /// <summary>
        /// Patient id taken from the Patient object (not from the patientid argument). It is used
        /// in the update URL and in the attach body.
        /// </summary>
        string Patient_id = "";
        /// <summary>
        /// HTML snippet assigned to conLbl in the constructor.
        /// </summary>
        string conversionString = "<span>Click <a href='https://www.calculator.net/conversion-calculator.html' target='_blank'>here</a> to convert from English to Metric measurements<span>";
        /// <summary>
        /// Local file path of the image cropped on Android. UploadImageIOS(string, string) reads
        /// its extension to build the MIME type.
        /// </summary>
        string filepath = "";

        /// <summary>
        /// Copies the patient's fields into the controls, adapts vertical spacing on iOS to the
        /// screen height, and ends in read-only mode through changepage("Edit").
        /// </summary>
        public PatientProfileDetail(string patientid, Patient patient1)
        {
            InitializeComponent();

            btnCamera.Source = "camera.png";
            DisplayInfo mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            // Converts physical pixels to device-independent units, for example 2436 px / density
            // 3 = 812. Sizing the loader to this height lets the overlay cover the whole screen.
            double height = mainDisplayInfo.Height / mainDisplayInfo.Density;
            stk_Loader.HeightRequest = height;
            Patient_id = patient1.id;
            image = new Image { Aspect = Aspect.AspectFit };
            LblPatientName.Text = patient1.Name;
            // On iOS, screens under 800 units tall (for example 1334 / 2 = 667) get 5-unit spacer
            // rows and a 10-unit top box. Taller screens only get a 30-unit top box.
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                if(height < 800)
                {
                    BoxFirst.HeightRequest = 10;
                    RowSpacePicTop.Height = 5;
                    RowSpacePicBottom.Height = 5;
                    RowSpaceLstTop.Height = 5;
                    RowSpaceLstBottom.Height = 5;
                    RowSpaceGenderTop.Height = 5;
                    RowSpaceGenderBottom.Height = 5;
                    RowSpaceSaveTop.Height = 5;
                }
                else
                {
                    BoxFirst.HeightRequest = 30;
                }
            }
            txtfrstName.Text = patient1.firstName;
            txtlstName.Text = patient1.lastName;
            txtAKA.Text = patient1.aka;
            conLbl.Text = conversionString;
            DOB = patient1.dob;
            try
            {
                // Convert.ToInt64 throws for null or non-digit text. The catch below then leaves
                // both DOB labels at their XAML defaults.
                long milliseconds = Convert.ToInt64(DOB);
                var dateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                // A 10-digit value is read as seconds and anything else as milliseconds. For
                // example "631152000" (9 digits) would be read as milliseconds, while "1000000000"
                // (10 digits) is read as seconds. Either way the result is converted to local
                // time.
                if (DOB.Length == 10)
                {
                    dateTime = dateTime.AddSeconds(milliseconds);
                    dateTime = DateTimeOffset.FromUnixTimeSeconds(milliseconds).LocalDateTime;
                }
                else
                {
                    dateTime = dateTime.AddMilliseconds(milliseconds);
                    dateTime = DateTimeOffset.FromUnixTimeMilliseconds(milliseconds).LocalDateTime;
                }
                // Both the read-only label and the edit label get the same MM/dd/yyyy text.
                // UpdatePatient later parses txtDOBedit with this exact format.
                txtDOB.Text = dateTime.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                txtDOBedit.Text = dateTime.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            // "M" and "F" select their buttons. Any other value, including null, selects the trans
            // button.
            if (patient1.gender == "M")
                RBMale.IsChecked = true;
            else if (patient1.gender == "F")
                RBFemale.IsChecked = true;
            else
                RBTrans.IsChecked = true;

            // Gender copies the raw value, so a patient with an unexpected code keeps that code in
            // the update unless a radio button is clicked.
            Gender = patient1.gender;

            // An empty or missing image URL falls back to the bundled placeholder. Otherwise the
            // button loads the remote image.
            if (string.IsNullOrEmpty(patient1.imgurl))
                btnCamera.Source = "user.png";
            else
            {
                btnCamera.Source = patient1.imgurl;
            }
            txtHeight.Text = patient1.height;
            txtWeight.Text = patient1.weight;
            // Keeps the DatePicker from offering a future date of birth.
            txtDOB1.MaximumDate = DateTime.Now;
            // The page always opens in read-only mode, and btnSave shows "Edit".
            changepage("Edit");
        }
        /// <summary>
        /// Moves focus to the DatePicker txtDOB1. Its DateSelected handler then fills the DOB
        /// labels.
        /// </summary>
        private void OpenDtPicke_Clicked(System.Object sender, System.EventArgs e)
        {
            txtDOB1.Focus();
        }
        private void txtDOB1_DateSelected(object sender, DateChangedEventArgs e)
        {
            // Writes the picked date in the same MM/dd/yyyy form that UpdatePatient parses.
            txtDOBedit.Text = e.NewDate.Value.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            txtDOBedit.TextColor = Colors.Black;
            // Keeps the read-only label in step with the edit label, so the view mode shows the
            // new date after saving.
            txtDOB.Text = txtDOBedit.Text;
        }
        public void ShowCalendar(object sender, System.EventArgs args)
        {
        }
        /// <summary>
        /// Each radio handler changes Gender only when its own button ends up checked, so an
        /// unchecking event leaves the previous code in place.
        /// </summary>
        private void RBFemale_Clicked(object sender, System.EventArgs e)
        {
            if ((sender as RadioButton).IsChecked)
            {
                Gender = "F";
            }
        }
        private void RBMale_Clicked(object sender, System.EventArgs e)
        {
            if ((sender as RadioButton).IsChecked)
            {
                Gender = "M";
            }
        }
        private void RBTrans_Clicked(object sender, System.EventArgs e)
        {
            if ((sender as RadioButton).IsChecked)
            {
                Gender = "T";
            }
        }
        /// <summary>
        /// One button both enters edit mode and saves. In edit mode the checks run in order: empty
        /// fields, then fields with spaces, then numeric limits. The first failing check shows one
        /// alert and stops before UpdatePatient.
        /// </summary>
        private async void btnSave_Clicked(object sender, System.EventArgs e)
        {
            // "Edit" on the button means the page is read-only, so this click only unlocks the
            // form.
            if (btnSave.Text == "Edit")
            {
                changepage("Save");
            }
            else if ((string.IsNullOrEmpty(txtfrstName.Text) || string.IsNullOrEmpty(txtlstName.Text) || string.IsNullOrEmpty(txtDOBedit.Text) || string.IsNullOrEmpty(txtHeight.Text) || string.IsNullOrEmpty(txtWeight.Text)))
            {
                // The first-name message is the default. The checks below replace it with the
                // first empty field in the order last name, DOB, height, weight.
                string ErrorMessage = "Please enter user First Name";
                // When the first name is filled, the outer condition guarantees that at least one
                // later field is empty, so one of these branches always picks the message.
                if (!string.IsNullOrEmpty(txtfrstName.Text))
                {
                    if (string.IsNullOrEmpty(txtlstName.Text))
                        ErrorMessage = "Please enter user Last Name";
                    else if (string.IsNullOrEmpty(txtDOBedit.Text) || txtDOBedit.Text == "Date of Birth")
                        ErrorMessage = "Please enter user DOB";
                    else if (string.IsNullOrEmpty(txtHeight.Text))
                        ErrorMessage = "Please enter user Height";
                    else if (string.IsNullOrEmpty(txtWeight.Text))
                        ErrorMessage = "Please enter user Weight";
                }

                await DisplayAlert(GlobalVariables.ElnoLin, ErrorMessage, "OK");
            }
            else if (txtfrstName.Text.Contains(" ") || txtlstName.Text.Contains(" ") || txtHeight.Text.Contains(" ") || txtWeight.Text.Contains(" "))
            {
                // These copies with spaces removed are used only for the checks here.
                // UpdatePatient reads the text fields again itself.
                string firstName = txtfrstName.Text.Replace(" ", "");
                string LastName = txtlstName.Text.Replace(" ", "");
                string HeightName = txtHeight.Text.Replace(" ", "");
                string WeightName = txtWeight.Text.Replace(" ", "");
                // A field made only of spaces becomes empty after Replace. For example "   "
                // becomes "", which triggers the matching alert.
                if (string.IsNullOrEmpty(firstName))
                {
                    await DisplayAlert(GlobalVariables.ElnoLin, "'First Name' cannot contain only blank space.", "OK");
                }
                else if (string.IsNullOrEmpty(LastName))
                {
                    await DisplayAlert(GlobalVariables.ElnoLin, "'Last Name' cannot contain only blank space.", "OK");
                }
                else if (string.IsNullOrEmpty(HeightName))
                {
                    await DisplayAlert(GlobalVariables.ElnoLin, "'Height' cannot contain blank space.", "OK");
                }
                else if (string.IsNullOrEmpty(WeightName))
                {
                    await DisplayAlert(GlobalVariables.ElnoLin, "'Weight' cannot contain blank space.", "OK");
                }
                else if (decimal.TryParse(HeightName, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal height) && height > 300)
                {
                    // The limit applies only when the height parses as an invariant-culture
                    // number. For example "350" is rejected, "180" passes, and text that does not
                    // parse skips this check.
                    await DisplayAlert(GlobalVariables.ElnoLin, "'Height' must not be greater than 300 cm.", "OK");
                }
                else if (decimal.TryParse(WeightName, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal weight) && weight > 1000)
                {
                    await DisplayAlert(GlobalVariables.ElnoLin, "'Weight' must not be greater than 1000 kg.", "OK");
                }
                else
                {
                    // Reached only when every field containing a space still has content and is
                    // within the numeric limits.
                    UpdatePatient();
                }
            }
            else if (decimal.TryParse(txtHeight.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal height) && height > 300)
            {
                // Same numeric limits as in the branch above, used for input that contains no
                // spaces. For example "1200" as weight is rejected.
                await DisplayAlert(GlobalVariables.ElnoLin, "'Height' must not be greater than 300 cm.", "OK");
            }
            else if (decimal.TryParse(txtWeight.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal weight) && weight > 1000)
            {
                await DisplayAlert(GlobalVariables.ElnoLin, "'Weight' must not be greater than 1000 kg.", "OK");
            }
            else
            {
                // Starts the PATCH request. UpdatePatient is async void, so this call returns at
                // its first await.
                UpdatePatient();
            }
            // Blanks the stored upload path and file name after every click, including the one
            // that only switches into edit mode.
            ChangeApplicationLevelProperties();
        }
        /// <summary>
        /// "Save" unlocks the name, DOB, gender, height and weight inputs and sets the button to
        /// "Save Changes". Any other value locks them again and sets the button to "Edit", which
        /// other handlers read as the current mode.
        /// </summary>
        private void changepage(string PageName)
        {
            if (PageName == "Save")
            {
                txtWeight.IsEnabled = true;
                txtHeight.IsEnabled = true;
                FrameCalenderDOB.IsVisible = true;
                FramelblDOB.IsVisible = false;
                txtDOBedit.TextColor = Colors.Black;
                FrameCheckGender.IsEnabled = true;
                RBFemale.IsEnabled = true;
                RBMale.IsEnabled = true;
                RBTrans.IsEnabled = true;
                txtfrstName.IsEnabled = true;
                txtlstName.IsEnabled = true;
                txtAKA.IsEnabled = true;
                btnSave.Text = "Save Changes";
            }
            else
            {
                // Read-only mode hides the DatePicker frame and shows the DOB label frame in its
                // place.
                txtWeight.IsEnabled = false;
                txtHeight.IsEnabled = false;
                FrameCalenderDOB.IsVisible = false;
                FramelblDOB.IsVisible = true;
                // Only Android greys the read-only DOB text. Other platforms keep the label's
                // existing color.
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    txtDOB.TextColor = Colors.LightGray;
                }

                FrameCheckGender.IsEnabled = false;
                RBFemale.IsEnabled = false;
                RBMale.IsEnabled = false;
                RBTrans.IsEnabled = false;
                txtfrstName.IsEnabled = false;
                txtlstName.IsEnabled = false;
                txtAKA.IsEnabled = false;
                btnSave.Text = "Edit";
            }
        }
        /// <summary>
        /// Sends the edited profile as a JSON PATCH to the update endpoint with the stored bearer
        /// token, then reports the result in an alert. On success it returns the page to read-only
        /// mode. On failure it shows each server error, tries a token refresh on "Unauthorized", or
        /// maps exception messages to friendlier text.
        /// </summary>
        private async void UpdatePatient()
        {
            try
            {
                stk_Loader.IsVisible = true;

                // A new client is created for each request, so the Authorization header set below
                // belongs to this request only.
                _client = new HttpClient();
                // The format string has no placeholders, so string.Format returns the URL
                // unchanged, for example ".../patient/update/" + "42".
                Uri uri = new Uri(string.Format(UpdatePatientURL + Patient_id, string.Empty));
                // The stored token is read under the key produced by
                // Cryptography.Encryption("accessToken") and passed through
                // Cryptography.Decryption. If the key is missing, Get returns null and ToString
                // throws, and the catch below shows the exception message.
                string Token = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), null).ToString());
                _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                // Parses the date shown in the form. An empty or "Date of Birth" text throws a
                // FormatException whose message contains "valid DateTime", which the catch turns
                // into a DOB prompt.
                DateTimeOffset dateTimeOffset = (DateTimeOffset)DateTime.ParseExact(txtDOBedit.Text, "MM/dd/yyyy", CultureInfo.InvariantCulture);
                // The cast gives the parsed date the local offset, so the server receives local
                // midnight of that day as Unix milliseconds, sent as a string.
                var milliseconds = dateTimeOffset.ToUnixTimeMilliseconds();
                string AKA = txtAKA.Text;
                // An empty AKA is sent as "", and a non-empty one is trimmed at both ends.
                if (string.IsNullOrEmpty(AKA))
                {
                    AKA = "";
                }
                else
                {
                    AKA = AKA.Trim();
                }
                // Every value goes out as a JSON string, including dob, height and weight.
                Dictionary<string, string> newbody = new Dictionary<string, string>
                { {"firstName", txtfrstName.Text },
                   {"lastName", txtlstName.Text },
                   {"aka", AKA },
                   {"gender",Gender },
                   {"dob",milliseconds.ToString() },
                   {"height",txtHeight.Text },
                   {"weight", txtWeight.Text }
                };
                // HttpClient has no PATCH helper here, so the request is built by hand with the
                // "PATCH" method name.
                var request = new HttpRequestMessage(new HttpMethod("PATCH"), uri)
                {
                    Content = new StringContent(JsonConvert.SerializeObject(newbody), Encoding.UTF8, "application/json"),
                };
                var response = await _client.SendAsync(request);
                // If the body is not JSON, Json.NET throws an "Unexpected character" error, and
                // the catch shows it. An empty body makes res null, so res.ToString() throws.
                var res = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
                Console.WriteLine(res);
                // Re-parsing the deserialized value gives a JObject, so "errors" and "message" can
                // be looked up by name. A body that is not a JSON object throws here.
                JObject JObject = JObject.Parse(res.ToString());

                if (response.IsSuccessStatusCode)
                {
                    stk_Loader.IsVisible = false;
                    string message = "Patient information updated successfully";
                    await DisplayAlert(GlobalVariables.ElnoLin, message, "OK");
                    changepage("Edit");
                }
                else
                {
                    stk_Loader.IsVisible = false;
                    // A server "errors" array produces one alert per entry, awaited in turn, each
                    // showing that entry's "message".
                    JArray err = (JArray)JObject["errors"];
                    if (err != null)
                    {
                        foreach (JObject error in err)
                        {
                            await DisplayAlert(GlobalVariables.ElnoLin, error["message"].ToString(), "OK");
                        }
                    }
                    else
                    {
                        // Without an "errors" array the top-level "message" is used. If it is
                        // absent, indexing returns null and ToString throws into the catch.
                        string ErrorMessage = JObject["message"].ToString();
                        // "Unauthorized" starts refreshTokenApi and shows the generic error. The
                        // user has to save again after the refresh.
                        if (ErrorMessage.Contains("Unauthorized"))
                        {
                            stk_Loader.IsVisible = true;
                            refreshTokenApi();
                            await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
                            stk_Loader.IsVisible = false;
                        }
                        else
                        {
                            await DisplayAlert(GlobalVariables.ElnoLin, ErrorMessage, "OK");
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Exceptions are sorted by message text. "Endpoint" gets the generic error
                // message, "valid DateTime" comes from ParseExact, and anything else is shown as
                // is.
                string errorLog = ex.Message;
                stk_Loader.IsVisible = false;
                if(errorLog.Contains("Endpoint"))
                {
                    await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
                }
                else if(errorLog.Contains("valid DateTime"))
                {
                    await DisplayAlert(GlobalVariables.ElnoLin, "Please enter date of birth.", "OK");
                }
                else
                {
                    await DisplayAlert(GlobalVariables.ElnoLin, errorLog, "OK");
                }
                
            }
        }
        /// <summary>
        /// POSTs the stored refresh token, with the current access token as bearer, to the refresh
        /// endpoint. On success it stores both new tokens under their encrypted keys. On a failed
        /// response or any exception it calls saveKeyValues_Reset and opens SignIn.
        /// </summary>
        private async void refreshTokenApi()
        {
            try
            {
                _client = new HttpClient();
                string baseURL = GlobalVariables.basicURL + "user/refresh-access-token";
                var url = new Uri(string.Format(baseURL, string.Empty));
                string Token = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), null).ToString());
                _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                // The body is {"refreshToken": value}, where the value is read from Preferences
                // under Cryptography.Encryption("refreshToken") and passed through
                // Cryptography.Decryption.
                var content = new StringContent(JsonConvert.SerializeObject(new Dictionary<string, string>
                    { { "refreshToken",Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("refreshToken"),null).ToString()) } }), Encoding.UTF8, "application/json");
                var response = await _client.PostAsync(url, content);
                var res = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
                JObject JObject = JObject.Parse(res.ToString());
                if (response.IsSuccessStatusCode)
                {
                    // Both tokens from the response are stored through Cryptography.Encryption,
                    // under keys produced the same way, which matches how the other methods read
                    // them.
                    Preferences.Set(Cryptography.Encryption("accessToken"), Cryptography.Encryption(JObject["accessToken"].ToString()));
                    Preferences.Set(Cryptography.Encryption("refreshToken"), Cryptography.Encryption(JObject["refreshToken"].ToString()));
                }
                else
                {
                    // A rejected refresh resets the saved values through saveKeyValues_Reset
                    // before sending the user to sign in.
                    new refreshToken().saveKeyValues_Reset();
                    // Android replaces the app's root page with SignIn. Other platforms show
                    // SignIn modally on top of the current root page.
                    if (DeviceInfo.Platform == DevicePlatform.Android)
                    {
                        Application.Current.MainPage = new SignIn();
                        stk_Loader.IsVisible = false;
                    }
                    else
                    {
                        await Application.Current.MainPage.Navigation.PushModalAsync(new SignIn());
                        stk_Loader.IsVisible = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions take the same sign-out path as a rejected refresh, including a
                // missing stored token that makes ToString throw.
                Console.WriteLine(ex.Message);
                new refreshToken().saveKeyValues_Reset();
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    Application.Current.MainPage = new SignIn();
                    stk_Loader.IsVisible = false;
                }
                else
                {
                    await Application.Current.MainPage.Navigation.PushModalAsync(new SignIn());
                    stk_Loader.IsVisible = false;
                }
            }
        }
        /// <summary>
        /// Last upload step: POSTs the patient id together with the uploadPath and fileName saved
        /// by the upload-URL request, so the server links the stored file to this patient. Success
        /// clears those saved values.
        /// </summary>
        private async void AddPatientImage()
        {
            try
            {
                stk_Loader.IsVisible = true;

                _client = new HttpClient();
                Uri uri = new Uri(string.Format(AddPatientImgURL, string.Empty));
                string Token = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), null).ToString());
                _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                string upload_path = "";
                string file_name = "";
                // A missing or empty key leaves the value as "". A later Get of a key that exists
                // but holds null would still throw on ToString.
                if (Preferences.ContainsKey("uploadPath") && !string.IsNullOrEmpty(Preferences.Get("uploadPath", null).ToString()))
                    upload_path = Preferences.Get("uploadPath", null).ToString();
                if (Preferences.ContainsKey("fileName") && !string.IsNullOrEmpty(Preferences.Get("fileName", null).ToString()))
                    file_name = Preferences.Get("fileName", null).ToString();
                // The body is {"patientId", "uploadPath", "fileName"}, all strings.
                var content = new StringContent(JsonConvert.SerializeObject(new Dictionary<string, string>
                    { { "patientId",Patient_id },
                      { "uploadPath",upload_path },
                      { "fileName", file_name}
                    }), Encoding.UTF8, "application/json");
                var response = await _client.PostAsync(uri, content);
                var res = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
                Console.WriteLine(res);
                JObject JObject = JObject.Parse(res.ToString());
                if (response.IsSuccessStatusCode)
                {
                    stk_Loader.IsVisible = false;
                    string message = "Patient Image updated successfully";
                    await DisplayAlert(GlobalVariables.ElnoLin, message, "OK");
                    // The saved upload values are blanked only after the attach succeeds, so a
                    // failed attach leaves them in Preferences until the next clear.
                    ChangeApplicationLevelProperties();
                }
                else
                {
                    stk_Loader.IsVisible = false;
                    // Entries whose message contains "Unexpected character" are shown as a picture
                    // upload error. Other entries show their own message.
                    JArray err = (JArray)JObject["errors"];
                    if (err != null)
                    {
                        foreach (JToken error in err.Children())
                        {
                            string ErrorMessage = (error as JObject)["message"].ToString();
                            if (ErrorMessage.Contains("Unexpected character") || ErrorMessage.Contains("Unexpected character"))
                            {
                                await DisplayAlert(GlobalVariables.ElnoLin, "Picture Upload Error: " + GlobalVariables.ErrorMsg, "OK");
                            }
                            else
                            {
                                await DisplayAlert(GlobalVariables.ElnoLin, ErrorMessage, "OK");
                            }
                        }
                    }
                    else
                    {
                        string ErrorMessage = JObject["message"].ToString();
                        // Here an "Unexpected character" message also starts a token refresh, in
                        // the same way as "Unauthorized".
                        if (ErrorMessage.Contains("Unauthorized") || ErrorMessage.Contains("Unexpected character"))
                        {
                            stk_Loader.IsVisible = true;
                            refreshTokenApi();
                            await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
                            stk_Loader.IsVisible = false;
                        }
                        else
                        {
                            await DisplayAlert(GlobalVariables.ElnoLin, ErrorMessage, "OK");
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                string errorLog = ex.Message;
                stk_Loader.IsVisible = false;
                if (errorLog.Contains("Endpoint"))
                {
                    await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
                }
                else
                {
                    await DisplayAlert(GlobalVariables.ElnoLin, errorLog, "OK");
                }
            }
        }
        /// <summary>
        /// First upload step for an image given as a file name and stream: requests an upload URL
        /// for the file's MIME type and name, saves uploadPath and fileName in Preferences, then
        /// hands the URL and stream to UploadImagePath.
        /// </summary>
        private async void UploadImage(string filename,Stream file)
        {
            try
            {
                stk_Loader.IsVisible = true;

                _client = new HttpClient();
                Uri uri = new Uri(string.Format(imgPatientURL, string.Empty));
                string Token = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), null).ToString());
                _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                // The MIME type is built from the extension, for example "photo.jpg" gives ".jpg"
                // and then "image/jpg". A name without an extension gives "image/".
                string fileextension = Path.GetExtension(filename);
                string mimeType = "image/" + fileextension.Replace(".", "");
                var content = new StringContent(JsonConvert.SerializeObject(new Dictionary<string, string>
                    { { "mimeType",mimeType },
                      { "fileName", filename }

                    }), Encoding.UTF8, "application/json");
                var response = await _client.PostAsync(uri, content);
                var res = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
                Console.WriteLine(res);
                JObject JObject = JObject.Parse(res.ToString());

                if (response.IsSuccessStatusCode)
                {
                    stk_Loader.IsVisible = false;
                    // Continues only when the raw text contains "uploadPath". A success response
                    // without it ends the flow with no alert.
                    if (res.ToString().Contains("uploadPath"))
                    {
                        string uploadURL = JObject["uploadURL"].ToString();
                        // These two keys carry the upload result to AddPatientImage.
                        // UploadImagePath also reads "uploadPath" to build the new picture URL.
                        Preferences.Set("uploadPath", JObject["uploadPath"].ToString());
                        Preferences.Set("fileName", JObject["fileName"].ToString());
                        // Runs the PUT as a separate async void call, so this method finishes
                        // before the bytes are sent.
                        UploadImagePath(uploadURL, filename, file);
                    }
                }
                else
                {
                    stk_Loader.IsVisible = false;
                    JArray err = (JArray)JObject["errors"];
                    if (err != null)
                    {
                        foreach (JToken error in err.Children())
                        {
                            string ErrorMessage = (error as JObject)["message"].ToString();
                            if (ErrorMessage.Contains("Unexpected character") || ErrorMessage.Contains("Unexpected character"))
                            {
                                await DisplayAlert(GlobalVariables.ElnoLin, "Picture Upload Error: " + GlobalVariables.ErrorMsg, "OK");
                            }
                            else
                            {
                                await DisplayAlert(GlobalVariables.ElnoLin, ErrorMessage, "OK");
                            }
                        }
                    }
                    else
                    {
                        string ErrorMessage = JObject["message"].ToString();
                        // "Unauthorized" triggers a refresh. Otherwise an "Unexpected character"
                        // message is shown as a picture upload error and any other message is
                        // shown as is.
                        if (ErrorMessage.Contains("Unauthorized"))
                        {
                            stk_Loader.IsVisible = true;
                            refreshTokenApi();
                            await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
                            stk_Loader.IsVisible = false;
                        }
                        else
                        {
                            if (ErrorMessage.Contains("Unexpected character"))
                            {
                                await DisplayAlert(GlobalVariables.ElnoLin, "Picture Upload Error: " + GlobalVariables.ErrorMsg, "OK");
                            }
                            else
                            {
                                await DisplayAlert(GlobalVariables.ElnoLin, ErrorMessage, "OK");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string errorLog = ex.Message;
                stk_Loader.IsVisible = false;
                if (errorLog.Contains("Endpoint"))
                {
                    await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
                }
                else if (errorLog.Contains("Unexpected character"))
                {
                    await DisplayAlert(GlobalVariables.ElnoLin, "Picture Upload Error: " + GlobalVariables.ErrorMsg, "OK");
                }
                else
                {
                    await DisplayAlert(GlobalVariables.ElnoLin, errorLog, "OK");
                }
            }
        }
        /// <summary>
        /// Second upload step: PUTs the stream's bytes to the URL returned by the first step, with
        /// a Content-Type header and no bearer token. On success it shows the stored picture and
        /// calls AddPatientImage.
        /// </summary>
        private async void UploadImagePath(string uploadURL, string filename, Stream AttachedImage)
        {
            try
            {
                stk_Loader.IsVisible = true;
                _client = new HttpClient();
                // A five-minute timeout instead of HttpClient's default 100 seconds, which leaves
                // time for large images on slow links.
                _client.Timeout = new TimeSpan(0, 5, 0);
                Uri uri = new Uri(string.Format(uploadURL, string.Empty));
                // The stream is sent from its current position.
                var content = new StreamContent(AttachedImage);

                string fileextension = Path.GetExtension(filename);
                string mimeType = "image/" + fileextension.Replace(".", "");
                // The Content-Type is built from the file extension in the same way as the first
                // request, so both requests declare the same type.
                content.Headers.Add("Content-Type", mimeType);
                Console.WriteLine(content);
                var response = await _client.PutAsync(uri, content);
                var res = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
                Console.WriteLine(res);
                if (response.IsSuccessStatusCode)
                {
                    // An empty PUT response deserializes to null, so it is parsed only when
                    // present. The parsed object is not used further.
                    if (res != null)
                    {
                        JObject JObject = JObject.Parse(res.ToString());
                    }

                    // The new picture URL is imgBasicURL followed by the uploadPath saved by the
                    // first step.
                    btnCamera.Source = GlobalVariables.imgBasicURL + Preferences.Get("uploadPath", null).ToString();
                    stk_Loader.IsVisible = false;
                    // Attaching runs last because it reads the uploadPath and fileName that the
                    // first step saved.
                    AddPatientImage();
                }
                else
                {
                    stk_Loader.IsVisible = false;
                    // A failed PUT with an empty body falls through to the generic error alert.
                    if (res != null)
                    {
                        JObject JObject = JObject.Parse(res.ToString());
                        JArray err = (JArray)JObject["errors"];
                        if (err != null)
                        {
                            foreach (JToken error in err.Children())
                            {
                                string ErrorMessage = (error as JObject)["message"].ToString();
                                if (ErrorMessage.Contains("Unexpected character") || ErrorMessage.Contains("Unexpected character"))
                                {
                                    await DisplayAlert(GlobalVariables.ElnoLin, "Picture Upload Error: " + GlobalVariables.ErrorMsg, "OK");
                                }
                                else
                                {
                                    await DisplayAlert(GlobalVariables.ElnoLin, ErrorMessage, "OK");
                                }
                            }
                        }
                        else
                        {
                            string ErrorMessage = JObject["message"].ToString();
                            if (ErrorMessage.Contains("Unauthorized") || ErrorMessage.Contains("Unexpected character"))
                            {
                                stk_Loader.IsVisible = true;
                                refreshTokenApi();
                                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
                                stk_Loader.IsVisible = false;
                            }
                            else
                            {
                                await DisplayAlert(GlobalVariables.ElnoLin, ErrorMessage, "OK");
                            }
                        }
                    }
                    else
                        await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
                }
            }
            catch (Exception ex)
            {
                string errorLog = ex.Message;
                Console.WriteLine(errorLog);
                stk_Loader.IsVisible = false;
                // The leading space in " Unexpected character encountered" means only messages
                // with a space before that phrase get the generic error. Other messages are shown
                // as they are.
                if (errorLog.Contains("Endpoint") || errorLog.Contains(" Unexpected character encountered"))
                {
                    await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
                }
                else
                {
                    await DisplayAlert(GlobalVariables.ElnoLin, errorLog, "OK");
                }
            }
        }
        /// <summary>
        /// First upload step for a media-plugin file: same request as UploadImage, but the MIME
        /// type comes from file.Path and the second step receives the MediaFile itself.
        /// </summary>
        private async void UploadImageIOS(string filename, Plugin.Media.Abstractions.MediaFile file)
        {
            try
            {
                stk_Loader.IsVisible = true;

                _client = new HttpClient();
                Uri uri = new Uri(string.Format(imgPatientURL, string.Empty));
                string Token = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), null).ToString());
                _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                // The extension is taken from the file's own path, not from the filename argument.
                // Both come from the same path in btnCameraEdit_Clicked.
                string fileextension = Path.GetExtension(file.Path);
                string mimeType = "image/" + fileextension.Replace(".", "");
                var content = new StringContent(JsonConvert.SerializeObject(new Dictionary<string, string>
                    { { "mimeType",mimeType },
                      { "fileName", filename }

                    }), Encoding.UTF8, "application/json");
                var response = await _client.PostAsync(uri, content);
                var res = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
                Console.WriteLine(res);
                JObject JObject = JObject.Parse(res.ToString());
                if (response.IsSuccessStatusCode)
                {
                    stk_Loader.IsVisible = false;
                    if (res.ToString().Contains("uploadPath"))
                    {
                        string uploadURL = JObject["uploadURL"].ToString();
                        Preferences.Set("uploadPath", JObject["uploadPath"].ToString());
                        Preferences.Set("fileName", JObject["fileName"].ToString());
                        // Passes the MediaFile on, so the PUT step can open its stream.
                        UploadImagePathIOS(uploadURL, file);
                    }
                }
                else
                {
                    stk_Loader.IsVisible = false;
                    JArray err = (JArray)JObject["errors"];
                    if (err != null)
                    {
                        foreach (JToken error in err.Children())
                        {
                            string ErrorMessage = (error as JObject)["message"].ToString();
                            if (ErrorMessage.Contains("Unexpected character") || ErrorMessage.Contains("Unexpected character"))
                            {
                                await DisplayAlert(GlobalVariables.ElnoLin, "Picture Upload Error: " + GlobalVariables.ErrorMsg, "OK");
                            }
                            else
                            {
                                await DisplayAlert(GlobalVariables.ElnoLin, ErrorMessage, "OK");
                            }
                        }
                    }
                    else
                    {
                        string ErrorMessage = JObject["message"].ToString();
                        if (ErrorMessage.Contains("Unauthorized"))
                        {
                            stk_Loader.IsVisible = true;
                            refreshTokenApi();
                            await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
                            stk_Loader.IsVisible = false;
                        }
                        else
                        {
                            if (ErrorMessage.Contains("Unexpected character"))
                            {
                                await DisplayAlert(GlobalVariables.ElnoLin, "Picture Upload Error: " + GlobalVariables.ErrorMsg, "OK");
                            }
                            else
                            {
                                await DisplayAlert(GlobalVariables.ElnoLin, ErrorMessage, "OK");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string errorLog = ex.Message;
                stk_Loader.IsVisible = false;
                if (errorLog.Contains("Endpoint"))
                {
                    await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
                }
                else if (errorLog.Contains("Unexpected character"))
                {
                    await DisplayAlert(GlobalVariables.ElnoLin, "Picture Upload Error: " + GlobalVariables.ErrorMsg, "OK");
                }
                else
                {
                    await DisplayAlert(GlobalVariables.ElnoLin, errorLog, "OK");
                }
            }
        }
        /// <summary>
        /// First upload step for a file path, used by the Android cropper: same request as the
        /// MediaFile overload, but the second step gets the path and opens the file itself.
        /// </summary>
        private async void UploadImageIOS(string filename, string file)
        {
            try
            {
                stk_Loader.IsVisible = true;

                _client = new HttpClient();
                Uri uri = new Uri(string.Format(imgPatientURL, string.Empty));
                string Token = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), null).ToString());
                _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                // The extension comes from the filepath field, which the cropper callback sets to
                // the same path it passes as file.
                string fileextension = Path.GetExtension(filepath);
                string mimeType = "image/" + fileextension.Replace(".", "");
                var content = new StringContent(JsonConvert.SerializeObject(new Dictionary<string, string>
                    { { "mimeType",mimeType },
                      { "fileName", filename }

                    }), Encoding.UTF8, "application/json");
                var response = await _client.PostAsync(uri, content);
                var res = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
                Console.WriteLine(res);
                JObject JObject = JObject.Parse(res.ToString());

                if (response.IsSuccessStatusCode)
                {
                    stk_Loader.IsVisible = false;
                    if (res.ToString().Contains("uploadPath"))
                    {
                        string uploadURL = JObject["uploadURL"].ToString();
                        Preferences.Set("uploadPath", JObject["uploadPath"].ToString());
                        Preferences.Set("fileName", JObject["fileName"].ToString());
                        // Calls the string overload of UploadImagePathIOS, which reads the file
                        // from disk.
                        UploadImagePathIOS(uploadURL, file);
                    }
                }
                else
                {
                    stk_Loader.IsVisible = false;
                    JArray err = (JArray)JObject["errors"];
                    if (err != null)
                    {
                        foreach (JToken error in err.Children())
                        {
                            string ErrorMessage = (error as JObject)["message"].ToString();
                            if (ErrorMessage.Contains("Unexpected character") || ErrorMessage.Contains("Unexpected character"))
                            {
                                await DisplayAlert(GlobalVariables.ElnoLin, "Picture Upload Error: " + GlobalVariables.ErrorMsg, "OK");
                            }
                            else
                            {
                                await DisplayAlert(GlobalVariables.ElnoLin, ErrorMessage, "OK");
                            }
                        }
                    }
                    else
                    {
                        string ErrorMessage = JObject["message"].ToString();
                        if (ErrorMessage.Contains("Unauthorized"))
                        {
                            stk_Loader.IsVisible = true;
                            refreshTokenApi();
                            await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
                            stk_Loader.IsVisible = false;
                        }
                        else
                        {
                            if (ErrorMessage.Contains("Unexpected character"))
                            {
                                await DisplayAlert(GlobalVariables.ElnoLin, "Picture Upload Error: " + GlobalVariables.ErrorMsg, "OK");
                            }
                            else
                            {
                                await DisplayAlert(GlobalVariables.ElnoLin, ErrorMessage, "OK");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string errorLog = ex.Message;
                stk_Loader.IsVisible = false;
                if (errorLog.Contains("Endpoint"))
                {
                    await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
                }
                else if (errorLog.Contains("Unexpected character"))
                {
                    await DisplayAlert(GlobalVariables.ElnoLin, "Picture Upload Error: " + GlobalVariables.ErrorMsg, "OK");
                }
                else
                {
                    await DisplayAlert(GlobalVariables.ElnoLin, errorLog, "OK");
                }
            }
        }
        /// <summary>
        /// PUT step for a MediaFile: streams the file's contents to the upload URL, then updates
        /// the picture and attaches it, in the same way as UploadImagePath.
        /// </summary>
        private async void UploadImagePathIOS(string uploadURL, Plugin.Media.Abstractions.MediaFile AttachedImage)
        {
            try
            {
                stk_Loader.IsVisible = true;
                _client = new HttpClient();
                _client.Timeout = new TimeSpan(0, 5, 0);
                Uri uri = new Uri(string.Format(uploadURL, string.Empty));
                // Position is reset to 0 on the returned stream before another GetStream call
                // supplies the upload body.
                AttachedImage.GetStream().Position = 0;
                var content = new StreamContent(AttachedImage.GetStream());
                string fileextension = Path.GetExtension(AttachedImage.Path);
                string mimeType = "image/" + fileextension.Replace(".", "");
                content.Headers.Add("Content-Type", mimeType);
                Console.WriteLine(content);
                var response = await _client.PutAsync(uri, content);
                var res = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
                Console.WriteLine(res);
                if (response.IsSuccessStatusCode)
                {
                    if (res != null)
                    {
                        JObject JObject = JObject.Parse(res.ToString());
                    }

                    // The button switches from the local preview to the server copy under the
                    // saved uploadPath.
                    btnCamera.Source = GlobalVariables.imgBasicURL + Preferences.Get("uploadPath", null).ToString();
                    stk_Loader.IsVisible = false;
                    AddPatientImage();
                }
                else
                {
                    stk_Loader.IsVisible = false;
                    if (res != null)
                    {
                        JObject JObject = JObject.Parse(res.ToString());
                        JArray err = (JArray)JObject["errors"];
                        if (err != null)
                        {
                            foreach (JToken error in err.Children())
                            {
                                string ErrorMessage = (error as JObject)["message"].ToString();
                                if (ErrorMessage.Contains("Unexpected character") || ErrorMessage.Contains("Unexpected character"))
                                {
                                    await DisplayAlert(GlobalVariables.ElnoLin, "Picture Upload Error: " + GlobalVariables.ErrorMsg, "OK");
                                }
                                else
                                {
                                    await DisplayAlert(GlobalVariables.ElnoLin, ErrorMessage, "OK");
                                }
                            }
                        }
                        else
                        {
                            string ErrorMessage = JObject["message"].ToString();
                            if (ErrorMessage.Contains("Unauthorized") || ErrorMessage.Contains("Unexpected character"))
                            {
                                stk_Loader.IsVisible = true;
                                refreshTokenApi();
                                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
                                stk_Loader.IsVisible = false;
                            }
                            else
                            {
                                await DisplayAlert(GlobalVariables.ElnoLin, ErrorMessage, "OK");
                            }
                        }
                    }
                    else
                        await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
                }
            }
            catch (Exception ex)
            {
                string errorLog = ex.Message;
                Console.WriteLine(errorLog);
                stk_Loader.IsVisible = false;
                if (errorLog.Contains("Endpoint") || errorLog.Contains(" Unexpected character encountered"))
                {
                    await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
                }
                else
                {
                    await DisplayAlert(GlobalVariables.ElnoLin, errorLog, "OK");
                }
            }
        }
        /// <summary>
        /// PUT step for a file path: opens the file read-only and sends it to the upload URL, then
        /// updates the picture and attaches it in the same way as the other PUT steps.
        /// </summary>
        private async void UploadImagePathIOS(string uploadURL, string filename)
        {
            try
            {
                stk_Loader.IsVisible = true;
                _client = new HttpClient();
                _client.Timeout = new TimeSpan(0, 5, 0);
                Uri uri = new Uri(string.Format(uploadURL, string.Empty));
                // The using declaration disposes the content, and with it the FileStream, when the
                // method's scope ends. A missing file throws, and the catch shows the exception's
                // message.
                using var content = new StreamContent(new FileStream(filename, FileMode.Open, FileAccess.Read));
                string fileextension = Path.GetExtension(filename);
                string mimeType = "image/" + fileextension.Replace(".", "");
                content.Headers.Add("Content-Type", mimeType);
                Console.WriteLine(content);
                var response = await _client.PutAsync(uri, content);
                var res = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
                Console.WriteLine(res);
                if (response.IsSuccessStatusCode)
                {
                    if (res != null)
                    {
                        JObject JObject = JObject.Parse(res.ToString());
                    }

                    btnCamera.Source = GlobalVariables.imgBasicURL + Preferences.Get("uploadPath", null).ToString();
                    stk_Loader.IsVisible = false;
                    AddPatientImage();
                }
                else
                {
                    stk_Loader.IsVisible = false;
                    if (res != null)
                    {
                        JObject JObject = JObject.Parse(res.ToString());
                        JArray err = (JArray)JObject["errors"];
                        if (err != null)
                        {
                            foreach (JToken error in err.Children())
                            {
                                string ErrorMessage = (error as JObject)["message"].ToString();
                                if (ErrorMessage.Contains("Unexpected character") || ErrorMessage.Contains("Unexpected character"))
                                {
                                    await DisplayAlert(GlobalVariables.ElnoLin, "Picture Upload Error: " + GlobalVariables.ErrorMsg, "OK");
                                }
                                else
                                {
                                    await DisplayAlert(GlobalVariables.ElnoLin, ErrorMessage, "OK");
                                }
                            }
                        }
                        else
                        {
                            string ErrorMessage = JObject["message"].ToString();
                            if (ErrorMessage.Contains("Unauthorized") || ErrorMessage.Contains("Unexpected character"))
                            {
                                stk_Loader.IsVisible = true;
                                refreshTokenApi();
                                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
                                stk_Loader.IsVisible = false;
                            }
                            else
                            {
                                await DisplayAlert(GlobalVariables.ElnoLin, ErrorMessage, "OK");
                            }
                        }
                    }
                    else
                        await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
                }
            }
            catch (Exception ex)
            {
                string errorLog = ex.Message;
                Console.WriteLine(errorLog);
                stk_Loader.IsVisible = false;
                if (errorLog.Contains("Endpoint") || errorLog.Contains(" Unexpected character encountered"))
                {
                    await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
                }
                else
                {
                    await DisplayAlert(GlobalVariables.ElnoLin, errorLog, "OK");
                }
            }
        }
        /// <summary>
        /// Blanks both upload values shared through Preferences, so a later attach cannot reuse a
        /// previous upload's path or name.
        /// </summary>
        void ChangeApplicationLevelProperties()
        {
            Preferences.Set("uploadPath", "");
            Preferences.Set("fileName", "");
        }
        /// <summary>
        /// Returning true consumes the hardware back press. The page then leaves only through
        /// BackBt_Clicked's own navigation.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // BackBt_Clicked is async void, so this call returns at its first await, before any
            // dialog answer or navigation.
            BackBt_Clicked(new object(), new EventArgs());
            ChangeApplicationLevelProperties();
            return true;
        }
        /// <summary>
        /// In read-only mode it closes the modal page right away. In edit mode it asks whether to
        /// save: "Yes" runs the save handler and stays on the page, "No" discards and closes, and
        /// "Cancel" stays.
        /// </summary>
        private async void BackBt_Clicked(object sender, System.EventArgs e)
        {
            if (btnSave.Text == "Edit")
            {
                ChangeApplicationLevelProperties();
                await Application.Current.MainPage.Navigation.PopModalAsync();
            }
            else
            {
                string action = await DisplayActionSheet("Do you want to save changes?", "Cancel", null, "Yes", "No");

                if (action == "Yes")
                {
                    // Saving from here goes through the same validation, so invalid input shows
                    // its alert and the page stays open in edit mode.
                    btnSave_Clicked(new object(), new EventArgs());
                }
                else if (action != "Cancel")
                {
                    // "No" drops the edits without sending them and closes the page.
                    ChangeApplicationLevelProperties();
                    await Application.Current.MainPage.Navigation.PopModalAsync();

                }
            }

        }
        private void btnCamera_Clicked(object sender, System.EventArgs e)
        {
        }
        /// <summary>
        /// Takes a front-camera photo at medium size and returns an ImageSource. It returns null
        /// after an alert when the camera is unavailable, or when the user cancels.
        /// </summary>
        public async Task<ImageSource> TakePhoto()
        {
            if (!Plugin.Media.CrossMedia.Current.IsCameraAvailable || !Plugin.Media.CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("No Camera", "Sorry! No camera available.", "OK");
                return null;
            }

            // With SaveToAlbum set, the photo is also saved to the device album, in the "FAF"
            // directory.
            var file = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
            {
                Directory = "FAF",
                SaveToAlbum = true,
                PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium,
                DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Front
            });

            if (file == null)
                return null;

            // The factory calls file.GetStream() each time the ImageSource loads, rather than
            // sharing one stream.
            return ImageSource.FromStream(() =>
            {
                return file.GetStream();
            });
        }
        /// <summary>
        /// Picks a library photo at medium size. It returns null after an alert when picking is
        /// unsupported, or when the user cancels.
        /// </summary>
        public async Task<ImageSource> SelectPhoto()
        {
            if (!Plugin.Media.CrossMedia.Current.IsPickPhotoSupported)
            {
                await DisplayAlert("Photos Not Supported", "Sorry! Permission not granted to photos.", "OK");
                return null;
            }
            var file = await Plugin.Media.CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions
            {
                PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium
            });
            if (file == null)
                return null;
            return ImageSource.FromStream(() =>
            {
                return file.GetStream();
            });
        }
        /// <summary>
        /// Copies the rest of the input stream, from its current position, into a byte array in 16
        /// KB chunks. For example a 40 KB stream takes reads of 16, 16 and 8 KB and then a 0 that
        /// ends the loop.
        /// </summary>
        public byte[] GetImageStreamAsBytes(Stream input)
        {
            var buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                // Read returning 0 marks the end of the stream. The input stream is not disposed
                // here.
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }
        public ImageSource AvatarImageSource { get; private set; }

        private void RefreshAsync()
        {
        }
        /// <summary>
        /// Lets the user replace the profile picture. Android uses a square cropper whose result is
        /// uploaded by path. Other platforms offer Take Photo or Choose Photo and upload the
        /// MediaFile. Each of these paths ends in the three-step upload chain.
        /// </summary>
        private async void btnCameraEdit_Clicked(object sender, System.EventArgs e)
        {
            // The button is disabled while the picker runs so a second tap cannot start another
            // pick. Each early return re-enables it.
            BtnEditPic.IsEnabled = false;
            // The media plugin is initialized before its Current instance is read or used.
            await (Plugin.Media.CrossMedia.Current.Initialize());
            _mediaPicker = Plugin.Media.CrossMedia.Current;

            try
            {
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    // AspectRatioX and AspectRatioY of 10 each give a square crop. Show returns
                    // right away, and the Success callback runs later with the cropped file's
                    // path.
                    new ImageCropper.Maui.ImageCropper
                    {
                        PageTitle = "",
                        AspectRatioX = 10,
                        AspectRatioY = 10,
                        CropShape = ImageCropper.Maui.ImageCropper.CropShapeType.Rectangle,
                        SelectSourceTitle = "Photo",
                        TakePhotoTitle = "Take Photo",
                        PhotoLibraryTitle = "Choose Photo",
                        CancelButtonTitle = "Cancel",
                        Success = (imagefile) =>
                        {
                            // The callback is dispatched to the UI thread, because it changes
                            // btnCamera and then starts network calls that update UI elements.
                            Dispatcher.Dispatch(() =>
                            {
                                btnCamera.Source = ImageSource.FromFile(imagefile);
                                filepath = imagefile;
                                // The field is set first because UploadImageIOS(string, string)
                                // reads filepath for the extension.
                                UploadImageIOS(Path.GetFileName(filepath), filepath);
                            });
                        }
                    }.Show(this);
                }
                else
                {
                    // Any answer other than the two photo options, including Cancel, skips both
                    // branches and only re-enables the button.
                    string action = await DisplayActionSheet("Photo", "Cancel", null, "Take Photo", "Choose Photo");

                    if (action == "Take Photo")
                    {
                        if (!Plugin.Media.CrossMedia.Current.IsTakePhotoSupported)
                        {
                            BtnEditPic.IsEnabled = true;
                            await DisplayAlert(GlobalVariables.ElnoLin, "Camera is not supported on this device.", "OK");
                            return;
                        }
                        // Limits the camera photo to 2000 px on its longest side with 50% JPEG
                        // quality, which keeps the upload small.
                        var file = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                        {
                            Directory = "FAF",
                            SaveToAlbum = true,
                            CompressionQuality = 50,
                            CustomPhotoSize = 50,
                            PhotoSize = Plugin.Media.Abstractions.PhotoSize.MaxWidthHeight,
                            MaxWidthHeight = 2000,
                            DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Front
                        });

                        if (file == null)
                        {
                            BtnEditPic.IsEnabled = true;
                            return;
                        }
                        // Starts the upload without waiting for it. The button is re-enabled below
                        // while the upload chain is still running.
                        UploadImageIOS(Path.GetFileName(file.Path), file);
                    }

                    if (action == "Choose Photo")
                    {
                        if (!Plugin.Media.CrossMedia.Current.IsPickPhotoSupported)
                        {
                            BtnEditPic.IsEnabled = true;
                            await DisplayAlert(GlobalVariables.ElnoLin, "Choose Photo is not supported on this device.", "OK");
                            return;
                        }

                        var file = await Plugin.Media.CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions
                        {
                            PhotoSize = Plugin.Media.Abstractions.PhotoSize.MaxWidthHeight
                        });
                        if (file == null)
                        {
                            BtnEditPic.IsEnabled = true;
                            return;
                        }
                        // The upload starts before the preview is set. The preview's factory opens
                        // its own stream through GetStream and stores it in the stream field.
                        UploadImageIOS(Path.GetFileName(file.Path), file);
                        btnCamera.Source = ImageSource.FromStream(() =>
                        {
                            stream = file.GetStream();
                            return stream;
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
            }
            // Re-enabled after every path through the try or catch, including after the Android
            // cropper has only been shown.
            BtnEditPic.IsEnabled = true;
        }
        /// <summary>
        /// Opens the tapped element's CommandParameter as a URI with the system launcher. A missing
        /// parameter makes ToString throw, and a malformed one makes the Uri constructor throw.
        /// </summary>
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await Microsoft.Maui.ApplicationModel.Launcher.OpenAsync(new Uri(((e as TappedEventArgs).Parameter).ToString()));
        }
    }
}
