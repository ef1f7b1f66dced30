/*
 * Shows the patient dashboard. The constructor sizes the layout by idiom, platform and screen
 * height, wires tap recognizers to the menu and section handlers, sends a notification
 * acknowledgement without waiting, and can hide the dashboard behind a fingerprint check. Each
 * OnAppearing calls BindPatientsList, passing the notification arguments only while patientid
 * holds a real id. It then calls GetLastDoseProtocol for PatientId1 and awaits a server version
 * check. PatientId1 is the shared selected-patient id, written by list selection, by patient-list
 * modal pops and by openFromNotifi. Every network method builds a new _client with a bearer token
 * read from Preferences.
 */
using Mopups.Services;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using System.Diagnostics;
using System.Net;

namespace ElnoLin;

public partial class PatientDashboard : ContentPage
{
    /// <summary>
    /// The endpoint URLs are joined with GlobalVariables.basicURL when the page is constructed, so
    /// a later change to basicURL does not reach an existing page.
    /// </summary>
    private string ListPatientURL = GlobalVariables.basicURL + "patient/list";
    private string GetLastDoseProtocolURL = GlobalVariables.basicURL + "dose-logging/get-last-logged-dose/";
    private string GetPatientProtocolURL = GlobalVariables.basicURL + "protocol/get-patient-protocols/";
    private string deviceUnRegURL = GlobalVariables.basicURL + "user/remove-device-token";
    private string acknowledgeNotificationUrl = GlobalVariables.basicURL + "user/read-notifactions";
    /// <summary>
    /// The patient list page last opened; its PatientId is read when the modal closes.
    /// </summary>
    string nxtpage = ""; PatientList patientListPage = new PatientList();
    /// <summary>
    /// ddlBtn_Clicked and openFromNotifi read this list; when it is empty the dropdown shows the
    /// add-patient alert instead of opening.
    /// </summary>
    List<Patient> AllPatientList = new List<Patient>();

    /// <summary>
    /// A value of "0" means no patient is chosen yet. OnAppearing passes whatever value is current
    /// to GetLastDoseProtocol.
    /// </summary>
    public String PatientId1 = "0";
    private string dosingTime = "";
    private string observationTime = "";
    /// <summary>
    /// Set once in the constructor and sent as the version and osType query values of the update
    /// check.
    /// </summary>
    string osType = ""; string versionNumber = "";
    bool openauth;
    string type1;
    /// <summary>
    /// Notification arguments. OnAppearing forwards type1 and patientid to BindPatientsList only
    /// while patientid is non-empty, not "0" and free of "null".
    /// </summary>
    string patientid;
    bool isAnyDePatient;
    /// <summary>
    /// Each request method replaces this with a new client, so the Authorization header set
    /// afterwards applies only to that request's instance.
    /// </summary>
    HttpClient _client;
    Stopwatch stopWatch;
    public PatientDashboard(bool openauth, string type1, string patientid)
    {
        
        InitializeComponent();
        // The item template is built with a reference to this page.
        lstView.ItemTemplate = new DataTemplate(new PatientItemTemplate(this).LoadDataTemplate);
        this.openauth = openauth;
        this.type1 = type1;
        this.patientid = patientid;

        nxtpage = "";
        isAnyDePatient = false;

        var sScreenInfo = DeviceDisplay.MainDisplayInfo;
        // Converts pixels to device-independent units. For example, 2400 px at density 3 gives
        // 800, which the phone layout below compares with 800.
        var height = sScreenInfo.Height / sScreenInfo.Density;
        stk_Loader.HeightRequest = height;

        var version = AppInfo.Current.VersionString;
        var build = AppInfo.Current.BuildString;

        // Both branches set the same version label. Only osType differs, and every non-Android
        // platform reports "ios".
        if (DeviceInfo.Platform == DevicePlatform.Android)
        {
            lblversion.Text = $"Version {version} ({build})";
            osType = "android";
            versionNumber = version;
        }
        else
        {
            lblversion.Text = $"Version {version} ({build})";
            osType = "ios";
            versionNumber = version;
        }

        dosingTime = "";
        observationTime = "";
        // Starts the observation display at zero. lstView_ItemSelected resets it the same way on
        // each selection.
        Lbl_ObservTime.Text = "00:00:00";
        lbl_obTimeMsg.Text = "";

        stk_Loader.IsVisible = false;

        if (Preferences.ContainsKey("emailId"))
        {
            if (!string.IsNullOrEmpty(Preferences.Get("emailId", null).ToString()))
            {
                String emailId = Preferences.Get("emailId", null).ToString();
            }
        }



        // On tablets the mid-button columns use star sizes 17/40/40/40/17, so each of the three
        // button columns gets 40/154, about 26% of the width. The Android grid is also wider (800
        // versus 600).
        if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
        {
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                MidbtnGrid.WidthRequest = 800;
            }
            else
            {
                MidbtnGrid.WidthRequest = 600;
            }
            FirstBoxRow.Height = 20;

            RowMidButnsView.Height = new GridLength(55, GridUnitType.Star);
            Col_LeftMidBtns.Width = new GridLength(17, GridUnitType.Star);
            Col_1MidBtns.Width = new GridLength(40, GridUnitType.Star);
            Col_2MidBtns.Width = new GridLength(40, GridUnitType.Star);
            Col_3MidBtns.Width = new GridLength(40, GridUnitType.Star);
            Col_RightMidBtns.Width = new GridLength(17, GridUnitType.Star);
            stkiconFirstList1.WidthRequest = 150;
            stkiconFirstList2.WidthRequest = 150;
            stkiconFirstList3.WidthRequest = 150;
            stkiconSecondList1.WidthRequest = 150;
            stkLayoutNotifSetting.WidthRequest = 150;
            stkLayoutDose.WidthRequest = 150;
            doseHistoryIcon.WidthRequest = 150;

            midcol1.Width = new GridLength(20, GridUnitType.Star);
            midcol2.Width = new GridLength(60, GridUnitType.Star);
            midcol3.Width = new GridLength(20, GridUnitType.Star);
            lbl_obsTime.FontSize = 17; 

            Menucol1.Width= new GridLength(25, GridUnitType.Star);
            Menucol2.Width = new GridLength(75, GridUnitType.Star);
        }
        else
        {

            // Phones shorter than 800 units get smaller fonts and a zero-height FirstBox. The
            // mid-button row takes 20 star parts against 1 for the end row.
            if (height < 800)
            {
                lbl_obsTime.FontSize = 13;
                lblLayoutEmerg.FontSize = 13;
                lblnotifset.FontSize = 13;
                FirstBox.HeightRequest = 0;
                RowMidButnsView.Height = new GridLength(20, GridUnitType.Star);
                RowEndView.Height = new GridLength(1, GridUnitType.Star);
            }
            else
            {
                lblLayoutPateint.FontSize = 13;
                lblLayoutPractice.FontSize = 13;
                lblLayoutEmerg.FontSize = 13;
                lblLayoutProtocol.FontSize = 13;
                lblnotifset.FontSize = 13;

                // Taller iOS phones keep a 30-unit top row and a larger observation-time font.
                // Taller Android phones drop the top row and give the mid buttons 90 star parts.
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    RowEndView.Height = new GridLength(20, GridUnitType.Star);
                    FirstBoxRow.Height = 30;
                    lbl_obsTime.FontSize = 16;
                }
                else
                {
                    FirstBoxRow.Height = 0;
                    RowMidButnsView.Height = new GridLength(90, GridUnitType.Star);
                }
            }

            // Android phones get 15-unit spacer rows whatever their height.
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                RowSpace1.Height = 15;
                RowSpace2.Height = 15;
                RowSpace3.Height = 15;
            }
        }

        AllPatientList = new List<Patient>();
        // 50 is the collapsed dropdown height; ddlBtn_Clicked and lstView_ItemSelected restore the
        // same value.
        RowlistView.Height = 50;

        // Each recognizer maps taps on one or more views to a page handler. Attaching the same
        // recognizer to several views makes taps on any of them run one handler.
        var MenuViewrecognizer = new TapGestureRecognizer();
        MenuViewrecognizer.Tapped += (s, e) =>
        {
            Menu_Clicked();
        };
        MenuBtn.GestureRecognizers.Add(MenuViewrecognizer);

        var crossRecognizer = new TapGestureRecognizer();
        crossRecognizer.Tapped += (s, e) => {
            crossButton_Clicked();
     
        };
        imgcross.GestureRecognizers.Add(crossRecognizer);

        var notifSetrecognizerN = new TapGestureRecognizer();
        notifSetrecognizerN.Tapped += (s, e) =>
        {
            OnNotifSettingClick();
        };
        stkLayoutNotifSetting.GestureRecognizers.Add(notifSetrecognizerN);

        var doseViewrecognizer = new TapGestureRecognizer();
        doseViewrecognizer.Tapped += (s, e) =>
        {
            OnDoseClick();
        };
        stkLayoutDose.GestureRecognizers.Add(doseViewrecognizer);

        // ---------------------------
        // Reaction List
        // ---------------------------
        var ReactionViewrecognizer = new TapGestureRecognizer();
        ReactionViewrecognizer.Tapped += (s, e) =>
        {
            OnReactionClick();
        };

        // ---------------------------
        // Medication Time
        // ---------------------------

        var MedicationTimerecognizer = new TapGestureRecognizer();
        MedicationTimerecognizer.Tapped += (s, e) =>
        {
            OnTimeClick();
        };
        stkLayoutTime.GestureRecognizers.Add(MedicationTimerecognizer);


       

       var gridRecognizer = new TapGestureRecognizer();
        gridRecognizer.Tapped += (s, e) =>
        {
            grid_Clicked();
        };
        // grid_Clicked runs from either grid1 or graybox. graybox is the overlay that Home_Clicked
        // hides together with the menu.
        grid1.GestureRecognizers.Add(gridRecognizer);
        graybox.GestureRecognizers.Add(gridRecognizer);

        var Homerecognizer = new TapGestureRecognizer();
        Homerecognizer.Tapped += (s, e) =>
        {
            Home_Clicked();
        };
        stkHome1.GestureRecognizers.Add(Homerecognizer);


        var Contactrecognizer = new TapGestureRecognizer();
        Contactrecognizer.Tapped += (s, e) =>
        {
            Contact_Clicked();
        };
        stkContact1.GestureRecognizers.Add(Contactrecognizer);

        var ChangePassrecognizer = new TapGestureRecognizer();
        ChangePassrecognizer.Tapped += (s, e) =>
        {
            ChangePass_Clicked();
        };
        stkChangePass1.GestureRecognizers.Add(ChangePassrecognizer);

        var aboutUsrecognizer = new TapGestureRecognizer();
        aboutUsrecognizer.Tapped += (s, e) =>
        {
            AboutUs_Clicked();
        };
        stkAboutUs.GestureRecognizers.Add(aboutUsrecognizer);

        var Logoutrecognizer = new TapGestureRecognizer();
        Logoutrecognizer.Tapped += (s, e) =>
        {
            Logout_Clicked();
        };
        // Logout runs from both the menu row and its box.
        stkLogout1.GestureRecognizers.Add(Logoutrecognizer);
        boxLogout.GestureRecognizers.Add(Logoutrecognizer);

        var Termsrecognizer = new TapGestureRecognizer();
      
        Termsrecognizer.Tapped += (s, e) =>
        {
            Terms_Clicked();
        };
        // The terms icon, label and container share one recognizer, so a tap anywhere on the row
        // opens the terms.
        ImgTerms.GestureRecognizers.Add(Termsrecognizer);
        lblTerms.GestureRecognizers.Add(Termsrecognizer);
        stkTerms.GestureRecognizers.Add(Termsrecognizer);

        var DoseHistoryTapGestureRecognizer = new TapGestureRecognizer();
        imgLayoutDoseHistory.GestureRecognizers.Add(DoseHistoryTapGestureRecognizer);
        lblLayoutDoseHis.GestureRecognizers.Add(DoseHistoryTapGestureRecognizer);
        doseHistoryIcon.GestureRecognizers.Add(DoseHistoryTapGestureRecognizer);


        // acknowledge recorded notifications
        acknowledgeNotifications();
        // When requested, the dashboard stays hidden until the fingerprint flow in
        // AuthButton_Clicked reveals it.
        if (openauth)
            BioMetric_Auth();
    }
    /// <summary>
    /// Runs on every appearance, including returns from other pages, so the list binding, the
    /// last-dose load and the update check all repeat each time.
    /// </summary>
    protected async override void OnAppearing()
    {
        base.OnAppearing();


        // openFromNotifi clears patientid, so after one notification has been handled later
        // appearances take this branch.
        if (String.IsNullOrEmpty(patientid) || patientid == "0" || patientid.Contains("null"))
        {

            BindPatientsList("", "");
        }
        else
        {
            BindPatientsList(type1, patientid);
        }

        GetLastDoseProtocol(PatientId1);

        // The update check is awaited last, so its alert or popup appears after the list binding
        // calls have been made.
        await CheckForVersionUpdatesAsync();
    }
   
    /// <summary>
    /// Requests the update-check endpoint with the app version, OS type and package name. A
    /// successful reply with updateRequired true pushes the VersionCheckAlert popup. The request is
    /// sent only when a stored token exists; without one the method does nothing.
    /// </summary>
    private async Task CheckForVersionUpdatesAsync()
    {
        try
        {
            string versionCheckUrl = GlobalVariables.basicURL + "user/check-update?version=" + versionNumber + "&osType=" + osType + "&appName="+ AppInfo.Current.PackageName;
            // The preference key is itself the encrypted form of "accessToken". The stored value
            // is decrypted to get the bearer token.
            var tokenKey = Cryptography.Encryption("accessToken");
            if (Preferences.ContainsKey(tokenKey))
            {
                _client = new HttpClient();
                // With string.Empty as the only argument, string.Format returns the URL unchanged
                // when it has no {0} placeholder.
                Uri uri = new Uri(string.Format(versionCheckUrl, string.Empty));

                var SecurityToken = Cryptography.Decryption(Preferences.Get(tokenKey, null).ToString());

                HttpResponseMessage response = null;
                _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", SecurityToken);
                response = await _client.GetAsync(uri);

                // The body is deserialized, turned back into text and parsed as a JObject. A body
                // that is not a JSON object throws here and is handled by the catch block.
                var results = Newtonsoft.Json.JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
                Console.WriteLine(results);

                dynamic jsonResponse = Newtonsoft.Json.Linq.JObject.Parse(results.ToString());

                // The body is parsed before the status is checked, so error replies can supply
                // errors, error or message fields.
                if (response.IsSuccessStatusCode)
                {
                    // The cast needs updateRequired to be present and boolean; otherwise it throws
                    // into the catch block.
                    if ((bool)jsonResponse["updateRequired"])
                    {
                        
                        stk_Loader.IsVisible = false;
                        await MopupService.Instance.PushAsync(new VersionCheckAlert(), true);
                    }

                }
                else
                {
                    stk_Loader.IsVisible = false;
                    nxtpage = "";
                    // Every entry in an errors array is shown as its own alert, one after another.
                    // Both branches show the same text and differ only in the button caption.
                    var errorsArray = (Newtonsoft.Json.Linq.JArray)jsonResponse["errors"];
                    if (errorsArray != null)
                    {
                        foreach (var error in errorsArray)
                        {
                            var errorMsg = ((Newtonsoft.Json.Linq.JObject)error)["message"].ToString();
                            if (errorMsg.Contains("Endpoint") || errorMsg.Contains("timed out"))
                            {
                                await DisplayAlert(GlobalVariables.ElnoLin, errorMsg, "Ok");
                            }
                            else
                            {
                                await DisplayAlert(GlobalVariables.ElnoLin, errorMsg, "OK");
                            }
                        }
                    }
                    else
                    {
                        // A 400 reply without an errors array is reported from its "error" field.
                        if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                        {
                            var errmsg = jsonResponse["error"]?.ToString(); ;
                            await DisplayAlert(GlobalVariables.ElnoLin, errmsg, "Ok");
                        }
                        else
                        {

                            var message = jsonResponse["message"]?.ToString();

                            // An "Unauthorized" message triggers refreshTokenApi with the loader
                            // shown around the call, and no alert is shown. Any other message is
                            // displayed.
                            if (message.Contains("Unauthorized"))
                            {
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
            }
        }
        catch (Exception ex)
        {
            var msg = ex.Message;
            // Failures are sorted by exception message text. "resolve host" gets the
            // internet-error text; timeouts, endpoint failures and everything else get
            // GlobalVariables.ErrorMsg.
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

    /// <summary>
    /// Sends the read-notifications request with the stored bearer token. The reply is only written
    /// to the console. Nothing is sent when no token is stored.
    /// </summary>
    async void acknowledgeNotifications()
    {
        try
        {
            var tokenKey = Cryptography.Encryption("accessToken");
            if (Preferences.ContainsKey(tokenKey))
            {
                _client = new HttpClient();
                Uri uri = new Uri(string.Format(acknowledgeNotificationUrl, string.Empty));
                    var SecurityToken = Cryptography.Decryption(Preferences.Get(tokenKey, null).ToString());
                _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", SecurityToken);
                var response = await _client.GetAsync(uri);

                var results = Newtonsoft.Json.JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
                Console.WriteLine(results);
            }
        }
        catch (Exception ex)
        {
            
            var msg = ex.Message;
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

    /// <summary>
    /// Selects the patient named by a notification and opens the section for its type code. Codes 1
    /// and 2 open the practice section, 3 and 4 emergency, 5 and 10 dose, 7 to 9 protocol, and 20
    /// reactions. The codes with empty branches and any unlisted code open nothing.
    /// </summary>
    private void openFromNotifi(string type1, string patientid)
    {
        // The section opens once per notification: later appearances bind without it.
        this.patientid = "";
        PatientId1 = patientid;
        // Copies the id into patientListPage so the list page starts with the same patient.
        patientListPage.PatientId = patientid;
            Patient p = new Patient();
            // With an empty list nothing is selected and ddlBtn keeps its text. If no id matches,
            // the first patient is selected and its name is shown.
            if (AllPatientList.Count > 0)
            {
                p = AllPatientList[0];
                for (int i = 0; i < AllPatientList.Count; i++)
                {
                    Patient p2 = new Patient();
                    p2 = AllPatientList[i];
                    if (p2.id == PatientId1)
                    {
                        p = p2;
                        break;
                    }
                }
                lstView.SelectedItem = p;
                ddlBtn.Text = p.Name.ToString();
            }
        if (type1 == "1")
        {
            OnPracticeClick();
        }
        else if (type1 == "2")
        {
            OnPracticeClick();
        }
        else if (type1 == "3")
        {
            OnEmergClick();
        }
        else if (type1 == "4")
        {
            OnEmergClick();
        }
        else if (type1 == "5")
        {
            OnDoseClick();
        }
        else if (type1 == "6")
        {
        }
        else if (type1 == "7")
        {
            OnProtocolClick();
        }
        else if (type1 == "8")
        {
            OnProtocolClick();
        }
        else if (type1 == "9")
        {
            OnProtocolClick();
        }
        else if (type1 == "10")
        {
            OnDoseClick();
        }
        else if (type1 == "11")
        {
        }
        else if (type1 == "12")
        {
        }
        else if (type1 == "13")
        {
        }
        else if (type1 == "14")
        {
        }
        else if (type1 == "18")
        {
        }
        else if (type1 == "20")
        {
            OnReactionClick();
        }
    }

    /// <summary>
    /// Shows the fingerprint panel and hides the dashboard, then starts authentication by calling
    /// the handler directly. The handler does not use its sender or arguments, so null is passed
    /// for both.
    /// </summary>
    public void BioMetric_Auth()
    {
        fingerprintDroid.IsVisible = true;
        stk_FingerPrint.IsVisible = true;
        stk_Dashboard.IsVisible = false;
        AuthButton_Clicked(null, null);
    }

    private async void AuthButton_Clicked(object sender, EventArgs e)
    {
        var isAvailable = await CrossFingerprint.Current.IsAvailableAsync();
        // With no usable fingerprint support, the dashboard is shown without any check.
        if (!isAvailable)
        {
            fingerprintDroid.IsVisible = false;
            stk_FingerPrint.IsVisible = false;
            stk_Loader.IsVisible = false;
            stk_Dashboard.IsVisible = true;
            return;
        }
        var request1 = new AuthenticationRequestConfiguration("Authentication", "Authenticate access to your personal data");
        var result = await CrossFingerprint.Current.AuthenticateAsync(request1);
        if (result.Authenticated == true)
        {
            fingerprintDroid.IsVisible = false;
            stk_FingerPrint.IsVisible = false;
            stk_Loader.IsVisible = false;
            stk_Dashboard.IsVisible = true;
        }
        else
        {
            // A lockout, reported either by the TooManyAttempts status name or by the message
            // text, shows the reason plus a relaunch hint in lblVerifyStatus. The dashboard stays
            // hidden. Any other failure calls CloseMainWindow on the current process.
            var errorText = result.ErrorMessage.ToString();
            if (result.Status.ToString() == "TooManyAttempts")
            {
                errorText = errorText + " Please relaunch the app to unlock after sometime.";
                lblVerifyStatus.Text = errorText;
            }
            else if (errorText.Contains("Too many attempts"))
            {
                errorText = errorText + " Please relaunch the app to unlock after sometime.";
                lblVerifyStatus.Text = errorText;
            }
            else
            {
                errorText = "Authentication failed. Reason: " + errorText + ". Please relaunch the app to unlock.";
                Process.GetCurrentProcess().CloseMainWindow();
            }

        }

    }

    /// <summary>
    /// Runs for every modal pop while a page opened from here is up. The handler unsubscribes
    /// itself when the last modal closes, and the patient list is rebound on every pop.
    /// </summary>
    private void HandleModalPopping(object sender, ModalPoppingEventArgs e)
    {
        // While a modal is popping it is still on the stack, so a count of 1 means the last modal
        // is closing.
        if (Navigation.ModalStack.Count == 1)
        {
            Application.Current.ModalPopping -= HandleModalPopping;
        }
        // The modal is compared by reference, so only the instance held in patientListPage
        // qualifies.
        if (e.Modal == patientListPage)
        {
            if (!string.IsNullOrEmpty(patientListPage.PatientId))
            {
                PatientId1 = patientListPage.PatientId;
                // After the id is copied into PatientId1, the list page's value is reset to "0".
                patientListPage.PatientId = "0";
            }
        }
        BindPatientsList("", "");
    }
	private void MenuItem_Select(object sender, EventArgs e)
	{
	}

    /// <summary>
    /// Clears the observation timer state, then, for a Patient item, stores its id and name and
    /// sets the status icons from its string flags.
    /// </summary>
    private void lstView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
	{
		var listView = (ListView)sender;

			Lbl_ObservTime.Text = "00:00:00";
			lbl_obTimeMsg.Text = "";
			dosingTime = "";
			observationTime = "";

			if(listView.SelectedItem!=null)
			{
			if (listView.SelectedItem.GetType() == typeof(Patient))
			{
				Patient data = new Patient();
				data = (Patient)listView.SelectedItem;
				PatientId1 = data.id;
				ddlBtn.Text = data.Name.ToString();

                // Each flag becomes "false" when null and is otherwise lowercased, so "True" and
                // "true" compare the same. The icon checks below show uncheck only for the exact
                // value "false".
                var isActive = data.isActive == null ? "false":data.isActive;
                if (!string.IsNullOrEmpty(isActive))
                {
                    isActive = isActive.ToLower();
                }

                var isVerifiedByPractice = data.isVerifiedByPractice == null ? "false" : data.isVerifiedByPractice;

                if (!string.IsNullOrEmpty(isVerifiedByPractice))
                {
                    isVerifiedByPractice = isVerifiedByPractice.ToLower();
                }

                var isEmergencyPlanVerified = data.isEmergencyPlanVerified == null ? "false" : data.isEmergencyPlanVerified;

                if (!string.IsNullOrEmpty(isEmergencyPlanVerified))
                {
                    isEmergencyPlanVerified = isEmergencyPlanVerified.ToLower();
                }

                var isProtocolAssigned = data.isProtocolAssigned == null ? "false" : data.isProtocolAssigned;

                if (!string.IsNullOrEmpty(isProtocolAssigned))
                {
                    isProtocolAssigned = isProtocolAssigned.ToLower();
                }

                var isPalforziaOnlySelection = data.isPalforziaOnlySelection == null ? "false" : data.isPalforziaOnlySelection;

                if (!string.IsNullOrEmpty(isPalforziaOnlySelection))
                {
                    isPalforziaOnlySelection = isPalforziaOnlySelection.ToLower();
                }

                // All three branches load the last dose for the patient and differ only in the
                // verified marker. A patient with the only-selection flag hides it. A check needs
                // all four flags "true"; for example, active, practice and protocol true with
                // emergency false gives uncheck.png.
                if (isPalforziaOnlySelection == "true")
                {
                    chkVerified.IsVisible = false;
                    practiceLblRef.IsVisible = false;
                    GetLastDoseProtocol(data.id);
                }
                else if (isActive == "true" && isVerifiedByPractice == "true" && isEmergencyPlanVerified == "true" && isProtocolAssigned == "true" )
				{
					chkVerified.Source = "check.png";
					chkVerified.IsVisible = true;
					practiceLblRef.IsVisible = true;
					GetLastDoseProtocol(data.id);
				}
				else
				{
					chkVerified.Source = "uncheck.png";
					chkVerified.IsVisible = true;
					practiceLblRef.IsVisible = true;
					GetLastDoseProtocol(data.id);
				}



                if (isActive == "false")
                {
                    chkPatient.Source = "uncheck.png";
                }
                else
                {
                    chkPatient.Source = "check.png";
                }

                // With the only-selection flag set, the practice icon is unchecked whatever the
                // practice-verification flag says.
                if (isPalforziaOnlySelection == "true")
                {
                    chkPractice.Source = "uncheck.png";
                }
                else if (isVerifiedByPractice == "false")
                {
                    chkPractice.Source = "uncheck.png";
                }
                else
                {
                    chkPractice.Source = "check.png";
                }

                if (isEmergencyPlanVerified == "false")
                {
                    chkEmerg.Source = "uncheck.png";
                }
                else
                {
                    chkEmerg.Source = "check.png";
                }

                if (isProtocolAssigned == "false")
                {
                    chkProtocol.Source = "uncheck.png";
                }
                else
                {
                    chkProtocol.Source = "check.png";
                }
            }
            else
			{
				// A selected item that is not a Patient only resets the button text.
				ddlBtn.Text = "Select Patient";
			}

			// Any non-null selection collapses the dropdown back to its 50-unit row.
			lstView.IsVisible = false;
            Scroll_lstView.IsVisible = false;
            btnddlArrow.Source = "drop_down.png";
			RowlistView.Height=50;
			}
	}

	/// <summary>
	/// Toggles the patient dropdown. When opening, the row grows by 50 per patient up to four, so 3
	/// patients give 200. Five or more are capped at 250, the same height as four, and the list
	/// scrolls.
	/// </summary>
	private void ddlBtn_Clicked(object sender, EventArgs e)
	{
		if (AllPatientList.Count > 0)
		{
			if (lstView.IsVisible == true)
			{
				lstView.IsVisible = false;
                RowlistView.Height = 50;
                Scroll_lstView.IsVisible = false;
                btnddlArrow.Source = "drop_down.png";
            }
			else
			{
				lstView.IsVisible = true;

                if (AllPatientList.Count <= 4)
                {
                    RowlistView.Height = 50 + (AllPatientList.Count * 50);
                }
                else
                {
                    RowlistView.Height = 250;
                }
                Scroll_lstView.IsVisible = true;
                btnddlArrow.Source = "drop_down_up.png";


            }
		}
		else
		{
			// The alert is not awaited, so the handler returns while it is still showing.
			DisplayAlert(GlobalVariables.ElnoLin, "Please add a patient.", "OK");
		}
	}

	/// <summary>
	/// Hides the side menu and its overlay. On iOS it also resets FirstBox: taller than 800 units
	/// gives 20, and a screen of exactly 800 gives -10.
	/// </summary>
	private void Home_Clicked()
	{
		ShowMenuView.IsVisible = false;
        graybox.IsVisible = false;
        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            var height = mainDisplayInfo.Height / mainDisplayInfo.Density;
            if (height > 800)
            {
                FirstBox.HeightRequest = 20;
            }
            else
            {
                FirstBox.HeightRequest = -10;
            }

        }
    }

	
}
