/*
 * Drives a patient dashboard page. It loads the signed-in user's patients from a paged API into
 * AllPatientList, fills a dropdown list with them, and sends menu and feature buttons to modal
 * pages for the selected patient. BindPatientsList follows the server's nextPage value by calling
 * itself. The nxtpage field and AllPatientList are shared across those calls, so only the call
 * that sees the last page binds the list and picks a selection. Requests carry a bearer token read
 * from Preferences. An unauthorized response or a missing token leads to refreshTokenApi, which
 * either stores new tokens and reloads, or clears stored values and opens SignIn.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Net.Http.Headers;


namespace ElnoLin;

public partial class PatientDashboard : ContentPage
{
    /// <summary>
    /// Contact_Clicked, Terms_Clicked, ChangePass_Clicked and AboutUs_Clicked each push a new page
    /// modally on the app's main page. They don't await the push, so the handler returns before the
    /// page is shown.
    /// </summary>
    private void Contact_Clicked()
    {
        Application.Current.MainPage.Navigation.PushModalAsync(new ContactUs());
    }
    private void Terms_Clicked()
    {
        Application.Current.MainPage.Navigation.PushModalAsync(new TermsCons(1));
    }
    private void ChangePass_Clicked()
    {
        Application.Current.MainPage.Navigation.PushModalAsync(new ChangePassword());
    }
    private void AboutUs_Clicked()
    {
        Application.Current.MainPage.Navigation.PushModalAsync(new AboutUs());
    }
    /// <summary>
    /// Asks for confirmation first; on Cancel nothing changes. On Yes it starts device
    /// unregistration, resets stored values through refreshToken.saveKeyValues_Reset and pushes
    /// SignIn.
    /// </summary>
    async private void Logout_Clicked()
    {
        bool logoutAnswer = await DisplayAlert(GlobalVariables.ElnoLin, "Are you sure you want to logout?", "Yes", "Cancel");
        if (logoutAnswer)
        {
            stk_Loader.IsVisible = true;
            // Order matters here. unRegisterDeviceAPI runs synchronously up to its first await,
            // the PostAsync call, so it reads the stored access token and builds its request
            // before saveKeyValues_Reset below runs. The network call then finishes on its own,
            // after this method has moved on.
            logoutHit();
            refreshToken token = new refreshToken();
            token.saveKeyValues_Reset();
            // Both platforms push SignIn modally here, unlike the token-refresh failure paths
            // below, which replace MainPage on Android.
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                await Application.Current.MainPage.Navigation.PushModalAsync(new SignIn());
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
    /// Collects the stored user id and device registration id and, when a registration id is found,
    /// starts unRegisterDeviceAPI without awaiting it. Preference keys and values both pass through
    /// Cryptography.Encryption, and values are read back through Cryptography.Decryption.
    /// </summary>
    private void logoutHit()
    {
        string registrationId1 = "";
        string userId = "";
        // With no stored "id" key, userId stays empty and is still sent to the server.
        if (Preferences.ContainsKey(Cryptography.Encryption("id")))
        {
            userId = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("id"), null).ToString());
        }
        if (Preferences.ContainsKey(Cryptography.Encryption("registrationId")))
        {
            registrationId1 = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("registrationId"), string.Empty).ToString());
        }
        else
        {
            // With no stored registration id, GlobalVar.RegId is saved under the encrypted key and
            // then read back, so the same decrypt path gives the value. If that is empty too,
            // registrationId1 stays empty and the alert below is shown instead of a request.
            if (!string.IsNullOrEmpty(GlobalVar.RegId))
            {
                Preferences.Set(Cryptography.Encryption("registrationId"), Cryptography.Encryption(GlobalVar.RegId));
                registrationId1 = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("registrationId"), string.Empty).ToString());
            }

        }
        if (!string.IsNullOrEmpty(registrationId1))
        {
            unRegisterDeviceAPI(registrationId1, userId);
        }
        else
        {
            DisplayAlert(GlobalVariables.ElnoLin, "No device Token found.", "OK");
        }

    }

    /// <summary>
    /// Posts the user id and device token as JSON to deviceUnRegURL with the stored bearer token.
    /// The parsed response is only logged, and the status code only hides the loader, so a failed
    /// unregistration does not stop logout. Thrown exceptions are sorted by message text into
    /// alerts.
    /// </summary>
    async private void unRegisterDeviceAPI(string registrationId, string userId)
    {
        try
        {
            stk_Loader.IsVisible = true;
            // A new HttpClient is created for each call, and the Authorization header is set on it
            // before the request.
            _client = new HttpClient();
            var uriString = String.Format(deviceUnRegURL, String.Empty);
            var uri = new Uri(uriString);
            Dictionary<string, string> myDict = new Dictionary<string, string>();

            myDict.Add("userId", userId);
            myDict.Add("deviceToken", registrationId);
            var myToken = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), null).ToString());
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", myToken);
            var content = new StringContent(JsonConvert.SerializeObject(myDict), System.Text.Encoding.UTF8, "application/json");
            var response = await _client.PostAsync(uri, content);
            // The body is read with .Result after the awaited PostAsync, then deserialized and
            // parsed again into a JObject. A non-JSON body throws here and lands in the catch.
            dynamic data = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
            Console.WriteLine(data);
            var response1 = JObject.Parse(data.ToString()); 
            stk_Loader.IsVisible = false;
            if (!response.IsSuccessStatusCode)
            {
                stk_Loader.IsVisible = false;
            }
        }
        catch (Exception ex)
        {
            var msg = ex.Message;
            stk_Loader.IsVisible = false;
            // Unlike BindPatientsList, an exception message that matches none of the known texts
            // also shows the general ErrorMsg rather than the raw message.
            if (msg.Contains("Endpoint") || msg.Contains("timed out"))
            {
                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
            }
            else if (msg.Contains("resolve host"))
            {
                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.InternetErrorMsg, "OK");
            }
            else
            {
                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
            }
        }
    }
    #region grid_Clicked

    /// <summary>
    /// Acts only while the side menu is hidden: it hides the gray overlay and resets FirstBox to
    /// its closed-menu height. On iOS, the screen height in device-independent units picks that
    /// height. For example, 2532 pixels at density 3 gives 844, which is above 800, so the height
    /// is 20. 1334 pixels at density 2 gives 667, so the height is -10. Other platforms get 10.
    /// </summary>
    private void grid_Clicked()
    {
        if (ShowMenuView.IsVisible == false)
        {
            graybox.IsVisible = false;
            if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
            {
                var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;

                var height = mainDisplayInfo.Height / mainDisplayInfo.Density;
                bool result = height > 800;
                if (result == true)
                {
                    FirstBox.HeightRequest = 20;
                }
                else
                {
                    FirstBox.HeightRequest = -10;
                }
            }
            else
            {
                FirstBox.HeightRequest = 10;
            }
        }
    }
    #endregion
    #region crossButton_Clicked

    /// <summary>
    /// Closes the menu and overlay unconditionally. It restores FirstBox with the same iOS height
    /// rule as grid_Clicked, but leaves FirstBox unchanged on other platforms.
    /// </summary>
    private void crossButton_Clicked()
    {
        ShowMenuView.IsVisible = false;
        graybox.IsVisible = false;
        if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
        {
            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;

            var height = mainDisplayInfo.Height / mainDisplayInfo.Density;
            bool result = height > 800;
            if (result == true)
                FirstBox.HeightRequest = 20;
            else
                FirstBox.HeightRequest = -10;
        }
    }
    #endregion

    #region Menu_Clicked

    /// <summary>
    /// Toggles the side menu. Closing restores the iOS FirstBox height by screen height. Opening
    /// shows the overlay, sets iOS heights by idiom (tablet -35; otherwise -55 with a 25-unit first
    /// menu row) and collapses the patient dropdown to its 50-unit row.
    /// </summary>
    private void Menu_Clicked()
    {
        if (ShowMenuView.IsVisible == true)
        {
            ShowMenuView.IsVisible = false;
            graybox.IsVisible = false;
            if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
            {
                var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;

                var height = mainDisplayInfo.Height / mainDisplayInfo.Density;
                bool result = height > 800;
                if (result == true)
                    FirstBox.HeightRequest = 20;
                else
                    FirstBox.HeightRequest = -10;
            }
        }
        else
        {

            ShowMenuView.IsVisible = true;
            graybox.IsVisible = true;

            if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
            {
                if (DeviceInfo.Current.Idiom == DeviceIdiom.Tablet)
                {
                    FirstBox.HeightRequest = -35;
                }
                else
                {
                    FirstBox.HeightRequest = -55;
                    MenuFirstRow.Height = 25;
                }
            }
            lstView.IsVisible = false;
            Scroll_lstView.IsVisible = false;
            btnddlArrow.Source = "drop_down.png";
            RowlistView.Height = 50;
        }
    }
    #endregion

    #region logoButton_Clicked

    /// <summary>
    /// Starts a full reload of the patient list with no notification type, so the last page selects
    /// a patient in the dropdown.
    /// </summary>
    private void logoButton_Clicked(object sender, EventArgs e)
    {
        BindPatientsList("", "");
    }
    /// <summary>
    /// Loads one page of patients per call and appends active ones to AllPatientList. When the
    /// server reports a next page, it stores that page in nxtpage and calls itself with the same
    /// type1 and patientid. The final block at the end runs only in the call that sees an empty
    /// nxtpage, which is the last page or an error. With an empty type1 it selects a patient;
    /// otherwise openFromNotifi gets the arguments.
    /// </summary>
    async private void BindPatientsList(string type1, string patientid)
    {
        stk_Loader.IsVisible = true;
        // The list is cleared only when nxtpage is empty, which is the start of a fresh load.
        // Recursive page calls keep adding to the same list.
        if (string.IsNullOrEmpty(nxtpage))
        {
            AllPatientList = new List<Patient>();
        }
        try
        {

            string accessStr = Cryptography.Encryption("accessToken");

            if (Preferences.ContainsKey(accessStr))
            {
                _client = new HttpClient();
                string url1 = ListPatientURL;
                // The page number comes from the previous response's nextPage text and is appended
                // as a query parameter.
                if (!string.IsNullOrEmpty(nxtpage))
                {
                    url1 = url1 + "?page=" + nxtpage;
                }
                // String.Format with an empty argument leaves the URL unchanged unless it holds a
                // {0} placeholder, which then becomes empty.
                var uriString = String.Format(url1, String.Empty);
                var uri = new Uri(uriString);
                var myToken = Cryptography.Decryption(Preferences.Get(accessStr, null).ToString());
                _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", myToken);
                var response = await _client.GetAsync(uri);

                dynamic data = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
                Console.WriteLine(data);
                var response1 = JObject.Parse(data.ToString());

                if (response.IsSuccessStatusCode)
                {
                    int total = (int)response1["total"];
                    int limit = (int)response1["limit"];
                    int from = (int)response1["from"];
                    int to = (int)response1["to"];
                    string currentPage = response1["currentPage"].ToString();
                    string nextPage = response1["nextPage"].ToString();

                    // An empty nextPage, or the literal text "null", ends paging by clearing
                    // nxtpage. Any other value becomes the page for the next recursive call.
                    if (string.IsNullOrEmpty(nextPage) || nextPage == "null")
                    {
                        nxtpage = "";
                    }
                    else
                    {
                        nxtpage = nextPage;
                    }
                    JArray? patientsArray1 = (JArray?)response1["data"];
                    // count numbers only the active patients of this page and restarts at 0 on
                    // every page, so PatientId is a position within one page.
                    int count = 0;
                    foreach (var item in patientsArray1)
                    {
                        // Loads started on a modal pop and on appearing overlap in this one list,
                        // so a patient that another load has already added is skipped.
                        if (AllPatientList.Any(p => p.id == ((JObject)item)["id"].ToString()))
                        {
                            continue;
                        }
                        string imageUrl = "";
                        // The image URL is taken only when an "image" key exists and is not JSON
                        // null; otherwise imgurl stays empty.
                        if (((IDictionary<string, JToken?>)item).ContainsKey("image") && ((JObject)item)["image"].Type != JTokenType.Null)
                        {
                            var jImage = JObject.Parse(((JObject)item)["image"].ToString());

                            imageUrl = (jImage["url"].ToString());
                        }
                        // isPalforziaOnlySelection defaults to "false" and is read from the nested
                        // patientPractice object only when that key is present.
                        string isPalforziaOnly = "false";
                        if (((IDictionary<string, JToken?>)item).ContainsKey("patientPractice"))
                        {
                            var jPractice = JObject.Parse(((JObject)item)["patientPractice"].ToString());

                            isPalforziaOnly = (jPractice["isPalforziaOnlySelection"].ToString());
                        }
                        // Lowercasing matters here: a JSON boolean turns into "True" through
                        // Newtonsoft's ToString, so comparing with "true" needs the lowercase
                        // form.
                        string tempActive = ((JObject)item)["isActive"].ToString().ToLower();
                        if (tempActive == "true")
                        {
                            AllPatientList.Add(new Patient
                            {
                                PatientId = count.ToString(),
                                Name = ((JObject)item)["firstName"] + " " + ((JObject)item)["lastName"],
                                id = ((JObject)item)["id"].ToString(),
                                userId = ((JObject)item)["userId"].ToString(),
                                isActive = tempActive,
                                firstName = ((JObject)item)["firstName"].ToString(),
                                lastName = ((JObject)item)["lastName"].ToString(),
                                aka = ((JObject)item)["aka"].ToString(),
                                dob = ((JObject)item)["dob"].ToString(),
                                gender = ((JObject)item)["gender"].ToString(),
                                height = ((JObject)item)["height"].ToString(),
                                weight = ((JObject)item)["weight"].ToString(),
                                createdAt = ((JObject)item)["createdAt"].ToString(),
                                updatedAt = ((JObject)item)["updatedAt"].ToString(),
                                isVerifiedByPractice = ((JObject)item)["isVerifiedByPractice"].ToString(),
                                isPalforziaOnlySelection = isPalforziaOnly,
                                isEmergencyPlanVerified = ((JObject)item)["isEmergencyPlanVerified"].ToString(),
                                imgurl = imageUrl,
                                isProtocolAssigned = ((JObject)item)["isProtocolAssigned"].ToString()
                            });
                            // For example, a page of [inactive, active, active] yields PatientIds
                            // "0" and "1", and the inactive entry sets isAnyDePatient instead of
                            // being added.
                            count++;
                        }
                        else
                        {
                            // isAnyDePatient is never reset in the code shown. It lets
                            // OnPateintListClick open PatientList even when no active patient was
                            // loaded.
                            isAnyDePatient = true;
                        }

                    }

                    stk_Loader.IsVisible = false;
                    // While more pages remain, this call hands over to a recursive call and skips
                    // selection. The later block is skipped as well, because nxtpage is still set.
                    if (!string.IsNullOrEmpty(nxtpage))
                    {
                        if (string.IsNullOrEmpty(type1))
                        {
                            BindPatientsList("", "");
                        }
                        else
                        {
                            BindPatientsList(type1, patientid);
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(type1))
                        {
                            // On the last page with no notification type, the dropdown is reset
                            // and collapsed. The patient whose id equals PatientId1 is selected,
                            // falling back to the first patient.
                            Patient selectedPatient = new Patient();
                            ddlBtn.Text = "Select Patient";
                            lstView.SelectedItem = 0;
                            lstView.IsVisible = false;
                            RowlistView.Height = 50;
                            Scroll_lstView.IsVisible = false;
                            btnddlArrow.Source = "drop_down.png";
                            if (AllPatientList.Count > 0)
                            {
                                selectedPatient = AllPatientList[0];
                                for (int i1 = 0; i1 < AllPatientList.Count; i1++)
                                {
                                    Patient patient = AllPatientList[i1];
                                    if (patient.id == PatientId1)
                                    {
                                        selectedPatient = patient;
                                        break;
                                    }
                                }
                                lstView.SelectedItem = selectedPatient;
                                ddlBtn.Text = selectedPatient.Name.ToString();
                            }
                        }
                        else
                        {
                            openFromNotifi(type1, patientid);
                        }
                    }

                }
                else
                {
                    // A non-success response ends paging. Each entry of an "errors" array gets its
                    // own alert, shown one after another. Without that array, the top-level
                    // "message" is shown or triggers a token refresh.
                    stk_Loader.IsVisible = false;
                    nxtpage = "";
                    JArray? errors = (JArray?)response1["errors"];
                    if (errors != null)
                    {
                        foreach (var error in errors)
                        {
                            string? message = ((JObject)error)["message"].ToString();

                            // Endpoint or timeout errors get the general message, as the other
                            // requests of this page show them.
                            if (message.Contains("Endpoint") || message.Contains("timed out"))
                            {
                                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
                            }
                            else
                            {
                                await DisplayAlert(GlobalVariables.ElnoLin, message, "OK");
                            }
                        }
                    }
                    else
                    {
                        string? message = response1["message"].ToString();
                        if (message.Contains("Unauthorized"))
                        {
                            // refreshTokenApi is async void and returns at its first await, so the
                            // loader is hidden right away rather than when the refresh ends. A
                            // successful refresh calls BindPatientsList again.
                            stk_Loader.IsVisible = true;
                            refreshTokenApi();
                            stk_Loader.IsVisible = false;
                        }
                        else
                        {
                            await DisplayAlert(GlobalVariables.ElnoLin, message, "OK");
                        }
                    }
                }
            }
            else
            {
                // No stored access token: paging is cleared and a refresh is attempted. In
                // refreshTokenApi, reading the missing token throws, so its catch resets stored
                // values and opens SignIn.
                nxtpage = "";
                stk_Loader.IsVisible = true;
                refreshTokenApi();
                stk_Loader.IsVisible = false;
            }
        }
        catch (Exception ex)
        {
            // Clearing nxtpage in the catch makes the final block below bind whatever pages had
            // loaded before the failure.
            var msg = ex.Message;
            stk_Loader.IsVisible = false;
            nxtpage = "";
            // Exceptions are sorted by message text. Endpoint or timeout errors show the general
            // message, host-resolution errors show the internet message, and anything else shows
            // the raw message.
            if (msg.Contains("Endpoint") || msg.Contains("timed out"))
            {
                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
            }
            else if (msg.Contains("resolve host"))
            {
                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.InternetErrorMsg, "OK");
            }
            else
            {
                await DisplayAlert(GlobalVariables.ElnoLin, msg, "OK");
            }
        }

        // Runs only once paging is finished. It replaces BindingContext with a new PatientModel
        // over AllPatientList and sizes the dropdown in 50-unit rows.
        if (string.IsNullOrEmpty(nxtpage))
        {
            PatientModel patientM = new PatientModel();
            patientM.AllPatients = AllPatientList;
            this.BindingContext = patientM;

            if (AllPatientList.Count > 0)
            {
                Scroll_lstView.IsVisible = true;
                // Scroll height follows the count: 1 patient gives 50, 3 give 150, and 5 or more
                // are capped at 300. The list view itself is 50 for one patient and 150 otherwise.
                if (AllPatientList.Count == 1)
                {
                    lstView.HeightRequest = 50;
                    Scroll_lstView.HeightRequest = 50;
                }
                else
                {
                    lstView.HeightRequest = 150;
                    if (AllPatientList.Count <= 4)
                    {
                        Scroll_lstView.HeightRequest = AllPatientList.Count * 50;
                    }
                    else
                    {
                        Scroll_lstView.HeightRequest = 300;
                    }
                }
                Patient selectedPatient = new Patient();
                selectedPatient = AllPatientList[0];
                // A PatientId1 of null or "0" keeps the first patient. Otherwise the patient with
                // a matching id is chosen, and the first patient is kept when none matches.
                if (!(PatientId1 == "0") && (PatientId1 != null))
                {
                    for (int i1 = 0; i1 < AllPatientList.Count; i1++)
                    {
                        Patient patient = new Patient();
                        if (AllPatientList.Count > i1)
                        {
                            patient = AllPatientList[i1];
                            if (patient.id == PatientId1)
                            {
                                selectedPatient = patient;
                                break;
                            }
                        }

                    }

                }
                // With a notification type, the dropdown selection is left unchanged here.
                if (string.IsNullOrEmpty(type1))
                {
                    lstView.SelectedItem = selectedPatient;
                    ddlBtn.Text = selectedPatient.Name.ToString();
                }
            }
            else
            {
                ddlBtn.Text = "Select Patient";
                // With no patients, SelectedItem holds a boxed 0 rather than a Patient. The
                // feature handlers below check the type, so this case shows the no-patient alert.
                lstView.SelectedItem = 0;
            }
            lstView.IsVisible = false;
            RowlistView.Height = 50;
            Scroll_lstView.IsVisible = false;
            btnddlArrow.Source = "drop_down.png";
            stk_Loader.IsVisible = false;
        }
    }



    /// <summary>
    /// Asks refreshToken.refreshTokenResult whether the refresh succeeded. On true it reloads the
    /// patients. On false or any exception, it resets stored values and returns to SignIn: it
    /// replaces MainPage on Android and pushes modally elsewhere.
    /// </summary>
    async private void refreshTokenApiTest()
    {
        try
        {
            refreshToken refreshToken2 = new refreshToken();
            if (refreshToken2.refreshTokenResult())
            {
                BindPatientsList("", "");
            }
            else
            {
                refreshToken token = new refreshToken();
                token.saveKeyValues_Reset();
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
            Console.WriteLine(ex.Message);
            refreshToken token = new refreshToken();
            token.saveKeyValues_Reset();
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
    /// Posts the stored refresh token, with the stored access token as bearer, to the refresh
    /// endpoint. On success it saves the returned access and refresh tokens and reloads the patient
    /// list from the first page. On a non-success status or any exception, stored values are reset
    /// and SignIn is shown.
    /// </summary>
    async private void refreshTokenApi()
    {
        try
        {
            _client = new HttpClient();
            var uriString = String.Format(GlobalVariables.basicURL + "user/refresh-access-token", String.Empty);

            var uri = new Uri(uriString);
            var myToken = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), null).ToString());
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", myToken);
            Dictionary<string, string> myDict = new Dictionary<string, string>();
            myDict.Add("refreshToken", Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("refreshToken"), null).ToString()));
            var content = new StringContent(JsonConvert.SerializeObject(myDict), System.Text.Encoding.UTF8, "application/json");
            var response = await _client.PostAsync(uri, content);
            dynamic data = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
            var response1 = JObject.Parse(data.ToString());
            if (response.IsSuccessStatusCode)
            {
                // Both tokens are replaced together before the reload, so BindPatientsList reads
                // the new access token. A response missing either field throws here and goes to
                // the catch.
                Preferences.Set(Cryptography.Encryption("accessToken"), Cryptography.Encryption(response1["accessToken"].ToString()));
                Preferences.Set(Cryptography.Encryption("refreshToken"), Cryptography.Encryption(response1["refreshToken"].ToString()));
                BindPatientsList("", "");
            }
            else
            {

                refreshToken token = new refreshToken();
                token.saveKeyValues_Reset();
                // On Android, SignIn replaces MainPage, dropping the current page stack. Other
                // platforms push it modally over the current pages.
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
            Console.WriteLine(ex.Message);
            refreshToken token = new refreshToken();
            token.saveKeyValues_Reset();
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
    #endregion


    #region button event click

    /// <summary>
    /// These click handlers take sender and EventArgs and forward to the matching On...Click
    /// method. Those methods hold the checks.
    /// </summary>
    private void PateintButton_Clicked(object sender, EventArgs e)
    {
        OnPateintListClick();
    }
    private void PracticeButton_Clicked(object sender, EventArgs e)
    {
        OnPracticeClick();
    }
    private void EmergButton_Clicked(object sender, EventArgs e)
    {
        OnEmergClick();
    }
    private void ProtocolButton_Clicked(object sender, EventArgs e)
    {
        OnProtocolClick();
    }
    private void NotifSettingButton_Clicked(object sender, EventArgs e)
    {
        OnNotifSettingClick();
    }
    private void DoseButton_Clicked(object sender, EventArgs e)
    {
        OnDoseClick();
    }
    private void TimeButton_Clicked(object sender, EventArgs e)
    {
        OnTimeClick();
    }
    private void ReactionButton_Clicked(object sender, EventArgs e)
    {
        OnReactionClick();
    }
    private void DoseHistoryButton_clicked(object sender, EventArgs e)
    {
        OnDoseHistoryClick();
    }
    #endregion

    #region Onclick


    /// <summary>
    /// Subscribes HandleModalPopping before pushing, so closing the pushed page reaches this page's
    /// handler. PatientList opens when active patients were loaded or an inactive one was seen.
    /// Otherwise AddPatientDashboard opens.
    /// </summary>
    private void OnPateintListClick()
    {
        Application.Current.ModalPopping += HandleModalPopping;
        if (AllPatientList.Count > 0)
        {
            patientListPage = new PatientList();
            Application.Current.MainPage.Navigation.PushModalAsync(patientListPage);
        }
        else if (isAnyDePatient)
        {
            patientListPage = new PatientList();
            Application.Current.MainPage.Navigation.PushModalAsync(patientListPage);
        }
        else
        {
            Application.Current.MainPage.Navigation.PushModalAsync(new AddPatientDashboard());
        }

    }

    /// <summary>
    /// Needs loaded patients and a selected item that is exactly a Patient. Any other case shows
    /// NoPatientErrorMsg. The type check also rejects the boxed 0 that BindPatientsList stores when
    /// the list is empty.
    /// </summary>
    private void OnPracticeClick()
    {
        if (AllPatientList.Count > 0)
        {
            Patient selectedPatient = new Patient();
            if ((lstView.SelectedItem != null))
            {
                if ((lstView.SelectedItem.GetType() == typeof(Patient)))
                {
                    selectedPatient = (Patient)lstView.SelectedItem;
                    Application.Current.MainPage.Navigation.PushModalAsync(new PracticeInfo(selectedPatient));
                }
                else
                {
                    DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.NoPatientErrorMsg, "OK");
                }
            }
            else
            {
                DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.NoPatientErrorMsg, "OK");
            }

        }
        else
        {
            DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.NoPatientErrorMsg, "OK");
        }

    }


    /// <summary>
    /// Uses the same selection checks as OnPracticeClick. It also opens EmergencyPlan only when
    /// isVerifiedByPractice is "True", the text Newtonsoft gives a JSON true; any other value shows
    /// the approval alert.
    /// </summary>
    private void OnEmergClick()
    {
        if (AllPatientList.Count > 0)
        {
            Patient selectedPatient = new Patient();
            if ((lstView.SelectedItem != null))
            {
                if ((lstView.SelectedItem.GetType() == typeof(Patient)))
                {
                    selectedPatient = (Patient)lstView.SelectedItem;
                    if (selectedPatient.isVerifiedByPractice == "True")
                    {
                        Application.Current.MainPage.Navigation.PushModalAsync(new EmergencyPlan(selectedPatient, false));
                    }
                    else
                    {
                        DisplayAlert(GlobalVariables.ElnoLin, "Your patient profile has not yet been approved by your allergist. Please contact the office for assistance.", "OK");
                    }

                }
                else
                {
                    DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.NoPatientErrorMsg, "OK");
                }
            }
            else
            {
                DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.NoPatientErrorMsg, "OK");
            }

        }
        else
        {
            DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.NoPatientErrorMsg, "OK");
        }

    }


    /// <summary>
    /// Uses the same selection checks as OnPracticeClick and opens ProtocolsPage for the selected
    /// patient.
    /// </summary>
    private void OnProtocolClick()
    {
        if (AllPatientList.Count > 0)
        {
            Patient selectedPatient = new Patient();
            if (lstView.SelectedItem != null)
            {
                if ((lstView.SelectedItem.GetType() == typeof(Patient)))
                {
                    selectedPatient = (Patient)lstView.SelectedItem;
                    Application.Current.MainPage.Navigation.PushModalAsync(new ProtocolsPage(selectedPatient));

                }
                else
                {
                    DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.NoPatientErrorMsg, "OK");
                }
            }
            else
            {
                DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.NoPatientErrorMsg, "OK");
            }

        }
        else
        {
            DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.NoPatientErrorMsg, "OK");
        }
    }

    /// <summary>
    /// Needs at least one loaded patient but not a valid selection. When the selected item is not a
    /// Patient, NotificationSetting receives an empty id.
    /// </summary>
    private void OnNotifSettingClick()
    {
        if (AllPatientList.Count > 0)
        {
            string selectedPatientId = "";
            if ((lstView.SelectedItem != null))
            {
                if ((lstView.SelectedItem.GetType() == typeof(Patient)))
                {
                    selectedPatientId = ((Patient)lstView.SelectedItem).id.ToString();
                }
            }
            // Subscribes HandleModalPopping before the push, so that closing NotificationSetting
            // reaches this page.
            Application.Current.ModalPopping += HandleModalPopping;
            Application.Current.MainPage.Navigation.PushModalAsync(new NotificationSetting(selectedPatientId));

        }
        else
        {
            DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.NoPatientErrorMsg, "OK");

        }


    }

    #endregion
}
