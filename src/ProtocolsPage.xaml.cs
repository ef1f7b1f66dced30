/*
 * Shows a patient's desensitization protocols as cards, opens one protocol's details and posts the
 * patient's confirmation of frequency, observation time and dose. Opening a card starts a chain of
 * unawaited async calls: GetFreqList, then GetObTimeList, then GetProtocolDosageList, then
 * OpenDetails. OpenDetails fills either the read-only CustomProtocol panel or the dose-picker
 * panel built by PalforziaProtocolSetList. These steps share state through fields: protocolList,
 * the selected patientProtocol, the two lookup lists, patientDosageList and the radio selection.
 * Every request sends the stored access token as a bearer header, and an Unauthorized reply calls
 * refreshTokenApi, whose success reloads the list.
 */
namespace ElnoLin;

using Microsoft.Maui.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text;
using InputKit.Shared.Controls;
using RadioButton = InputKit.Shared.Controls.RadioButton;

public partial class ProtocolsPage : ContentPage
{
    /// <summary>
    /// A new HttpClient is created for every request and stored here, so this field only holds the
    /// client of the latest call. Each client gets its own bearer header from the stored access
    /// token.
    /// </summary>
    HttpClient _client;
    /// <summary>
    /// Filled by GetPracticeAPI from the practice info in its reply and starts empty.
    /// SetProtocolAPI has a parameter with the same name, which hides this field inside that
    /// method.
    /// </summary>
    private string practiceId = "";
    /// <summary>
    /// URLs ending in a slash get the patient id or protocol id appended where they are used; the
    /// others are requested as they stand.
    /// </summary>
    private string GetPracticeURL = GlobalVariables.basicURL + "patient/get-assigned-practice/";
    string ListProtocolURL = GlobalVariables.basicURL + "protocol/get-patient-protocols/";
    string GetFreqURL = GlobalVariables.basicURL + "protocol/get-dosing-frequencies";
    string GetProtocolDosageURL = GlobalVariables.basicURL + "protocol/get-protocol-dosage/";
    string GetObTimeURL = GlobalVariables.basicURL + "protocol/get-observation-times";
    string SetProtocolURL = GlobalVariables.basicURL + "protocol/set-patient-protocol/";
    //-----------------------------------------------------
    List<PatientProtocol> protocolList = new List<PatientProtocol>();
    /// <summary>
    /// Holds every dose row of the protocol being viewed, as fetched by GetProtocolDosageList.
    /// PalforziaProtocolSetList copies the ticked dose's rows from it, and
    /// PalforziaProtocol_AllDoseList draws all of it.
    /// </summary>
    List<ProtocolDosage> patientDosageList = new List<ProtocolDosage>();
    /// <summary>
    /// The patient passed to the constructor; its id is appended to the practice, list and confirm
    /// URLs.
    /// </summary>
    Patient patient1 = new Patient();
    /// <summary>
    /// Dose number of the protocol's current choice, 0 when there is none. PalforziaProtocolSetList
    /// sets it while drawing selectedDosage, and the full dose list uses it to pre-check and tint
    /// the matching group.
    /// </summary>
    int current_selectedDoseNo = 0;
    //-----------------------------------------------------
    List<OtherItemList> FrequencyList = new List<OtherItemList>();
    /// <summary>
    /// ObTimeList entries carry only a Name such as "15 Minutes" and no id, so lookups against them
    /// compare names with the suffix removed.
    /// </summary>
    List<OtherItemList> ObTimeList = new List<OtherItemList>();
    /// <summary>
    /// Dose number ticked in the full dose list, 0 for none. PalforziaProtocolSetList applies it
    /// and then resets it. Opening the dose list and cancelling it also reset it.
    /// </summary>
    int selectedRadioButton = 0;
    string nxtpage = "";
    //--------------------------------------------------------
    PatientProtocol patientProtocol = new PatientProtocol();
    //--------------------------------------------------------
    public ProtocolsPage(Patient patientSelect)
	{
        InitializeComponent();
        //--------------------------------------------
        patient1 = patientSelect;
        nxtpage = "";
        // MainDisplayInfo reports the height in pixels, and dividing by density gives
        // device-independent units. For example, 2400 px at density 3 gives 800.
        var mainDisplayInfo = DeviceDisplay.Current.MainDisplayInfo;
        var height = mainDisplayInfo.Height / mainDisplayInfo.Density;
        //---------------------------------------------
        selectedRadioButton = 0;
        current_selectedDoseNo = 0;
        // The loader and the dose-list overlay are given the full screen height computed above.
        stk_Loader.HeightRequest = height;
        stk_ProtocolDoseList.HeightRequest = height;
        //----------------------------------
        LblPatientName.Text = "For " + patientSelect.Name;
        // On phones, Android always gets 15 for FirstBox. Other platforms set it to 30 only when
        // the height is under 800 units, so 667 sets it while 844 keeps the layout's value.
        // Tablets keep the layout's value.
        if (DeviceInfo.Idiom != DeviceIdiom.Tablet)
        {
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                FirstBox.HeightRequest = 15;
            }
            else
            {

                if (height < 800)
                {
                    FirstBox.HeightRequest = 30;
                }

            }
        }
        //----------------------------------------------------
        frameProtocolNote.IsVisible = true;
        // The page starts in list mode, with the note frame shown and the detail stack hidden.
        // BackBt_Clicked reads this visibility to choose between closing the page and returning to
        // the list.
        stkProtocolListDetail.IsVisible = false;
        //---------------------------------
        RowListDetail.Height = new GridLength(1, GridUnitType.Star);
        RowList.Height = new GridLength(95, GridUnitType.Star);
        //-------------------------------
        BindProtocolList();
    }
    /// <summary>
    /// Redraws the list view from protocolList without a new request. It restores the list layout
    /// and note, clears stkProtocolList_Value, and adds one card per protocol with a spacer after
    /// each card. The back button also uses it to leave the detail view.
    /// </summary>
    private void loadProtocolList()
    {
        //RowDefination Change
        frameProtocolNote.IsVisible = true;
        stkProtocolListDetail.IsVisible = false;

        // CustomProtocol replaces this note, so the list text is set back each time the list is
        // drawn.
        lblProtocolNote.Text = "Your desensitization protocols are listed below.";
        RowListDetail.Height = new GridLength(1, GridUnitType.Star);
        RowList.Height = new GridLength(95, GridUnitType.Star);
        //------------
        BoxView boxView = new BoxView();
        boxView.HeightRequest = 20;
        // The cards drawn before are removed, so a reload after a token refresh draws each
        // protocol once.
        stkProtocolList_Value.Children.Clear();
        stkProtocolList_Value.Children.Add(boxView);
        //----------------
        for (int c = 0; c < protocolList.Count; c++)
        {
            //-------------------
            PatientProtocol pProtocol = protocolList[c];
            // The 1-based position overwrites the 0-based index that BindProtocolList stored, and
            // CustomProtocol shows it in its header.
            pProtocol.iCount = (c + 1).ToString();
            //-------------
            CustomFrame customFrame = new CustomFrame();
            customFrame.CornerRadius = 5;
            customFrame.BackgroundColor = Colors.White;
            customFrame.Padding = new Thickness(10, 15, 10, 15);
            // Two star columns split the card 3 to 1 between the name and the link. The name cell
            // shows the protocol name with every case-sensitive "Default" replaced by "Peanut", so
            // "Default OIT" would read "Peanut OIT".
            Grid gridRight = new Grid()
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                }
            };
            //-------------------
            Label protocolNameLabel = new Label()
            {
                Text = pProtocol.iCount + ". " + pProtocol.name.Replace("Default", "Peanut"),
                FontSize = 14,
                Padding = new Thickness(0, 0, 10, 0),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                MinimumWidthRequest = 70,
                LineBreakMode = LineBreakMode.WordWrap,

            };
            // Only this right-hand label carries the tap that opens the details; the rest of the
            // card has no gesture.
            Label txtViewDetails = new Label()
            {
                Text = "View details",
                Padding = new Thickness(10, 0, 0, 0),
                FontSize = 12,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromArgb("#ee363e"),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.End
            };
            // Both sides are lowercased because a JSON boolean read through ToString comes out as
            // "False". An inactive protocol shows "Deactivated" in place of the link.
            if (pProtocol.isActive.ToLower() == ("false").ToLower())
            {
                txtViewDetails.Text = "Deactivated";
            }
            //---------------------
            var tap = new TapGestureRecognizer();
            // The lambda captures pProtocol, which is declared inside the loop, so each card opens
            // its own protocol rather than the last one in the list.
            tap.Tapped += (s, e) => ViewDetails_Clicked(pProtocol);
            tap.CommandParameter = c; //send the list item index as parameter
            txtViewDetails.GestureRecognizers.Add(tap);
            //-------------------
            gridRight.Add(protocolNameLabel, 0, 0);
            gridRight.Add(txtViewDetails, 1, 0);
            //------------
            customFrame.Content = gridRight;
            //-------------
            if (pProtocol.isActive.ToLower() == ("false").ToLower())
            {
                customFrame.BackgroundColor = Colors.LightGray;
                customFrame.IsEnabled = false;
            }
            //------------------------
            stkProtocolList_Value.Children.Add(customFrame);
            //-----------
            BoxView boxView_h = new BoxView();
            boxView_h.HeightRequest = 10;
            stkProtocolList_Value.Children.Add(boxView_h);
            //-----------
        }
        //-----------------
    }


    /// <summary>
    /// When the detail view is showing, the button redraws the list; otherwise it pops this page
    /// off the modal stack. BindProtocolList also calls this after an error reply, which closes the
    /// page if the list was showing.
    /// </summary>
    private async void BackBt_Clicked(object sender, EventArgs e)
    {
        if (!stkProtocolListDetail.IsVisible)
        {
            await Application.Current.MainPage.Navigation.PopModalAsync();
        }
        else
        {
            loadProtocolList();
        }
    }

    /// <summary>
    /// Looks up the patient's practice and stores its id in the practiceId field. It then loads the
    /// protocol list whatever the outcome, from both the success path and the catch.
    /// </summary>
    private async void GetPracticeAPI()
    {
        try
        {
            stk_Loader.IsVisible = true;
            _client = new HttpClient();
            //------
            Uri uri = new Uri(string.Format(GetPracticeURL + patient1.id, string.Empty));
            // Preferences.Get returns null when the encrypted key is absent, and calling ToString
            // on that null throws, which sends control to the catch.
            string accessTokenn = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), null).ToString());
            _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue
                                               ("Bearer", accessTokenn);
            var response = await _client.GetAsync(uri);
            var jsonData = await response.Content.ReadAsStringAsync();
            // The body is parsed before the status is checked, so a reply that is not a JSON
            // object throws here and goes to the catch, even for an error status.
            var jsonResultset = JsonConvert.DeserializeObject(jsonData);
            Console.WriteLine(jsonResultset);
            JObject resultsdata = JObject.Parse(jsonResultset.ToString());
            //-----------
            if (response.IsSuccessStatusCode)
            {
                stk_Loader.IsVisible = false;
                //----------------------
                if (resultsdata.ContainsKey("patientPracticeInfo"))
                {
                    JObject patientInfo = (JObject)resultsdata["patientPracticeInfo"];

                    practiceId = patientInfo["practiceId"].ToString();
                }
                else if (resultsdata.ContainsKey("patientPracticeSwitchInfo"))
                {
                    JObject switchInfo = (JObject)resultsdata["patientPracticeSwitchInfo"];

                    practiceId = switchInfo["practiceId"].ToString();
                }
            }
            //---
            BindProtocolList();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            BindProtocolList();
        }
        // BindProtocolList is not awaited and shows the loader before its first await, so this
        // line hides that loader while the list request may still be running.
        stk_Loader.IsVisible = false;
    }
    /// <summary>
    /// Fetches the patient's protocols into a fresh protocolList and draws them with
    /// loadProtocolList. Without a stored token it starts a refresh and draws an empty list. An
    /// error reply shows its messages and then runs the back action. An Unauthorized reply starts a
    /// refresh and returns.
    /// </summary>
    private async void BindProtocolList()
    {
        try
        {
            stk_Loader.IsVisible = true;
            //-----
            protocolList = new List<PatientProtocol>();
            if (Preferences.ContainsKey(Cryptography.Encryption("accessToken")))
            {
                _client = new HttpClient();
                //------
                Uri uri = new Uri(string.Format(ListProtocolURL + patient1.id, string.Empty));
                string accessTokenn = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), null).ToString());
                _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue
                    ("Bearer", accessTokenn);
                var response = await _client.GetAsync(uri);
                var jsonData = await response.Content.ReadAsStringAsync();
                var jsonResultset = JsonConvert.DeserializeObject(jsonData);
                Console.WriteLine(jsonResultset);
                // Parsed before the status check, as in the other requests, so a body that is not
                // a JSON object throws and lands in the catch.
                JObject resultsdata = JObject.Parse(jsonResultset.ToString());

                //-----------
                if (response.IsSuccessStatusCode)
                {
                    // Each entry holds the protocol under "protocol" and the patient's choices for
                    // it beside that: dose number, frequency id, observation minutes, confirmation
                    // flag, and the chosen dose rows under "selectedDosage".
                    JArray patientProtocols = (JArray)resultsdata["patientProtocols"];
                    int j = 0;
                    foreach (JObject entry in patientProtocols)
                    {

                        JObject p_info = (JObject)entry["protocol"];
                        JArray selectedDosageArray = (JArray)entry["selectedDosage"];
                        List<ProtocolDosage> selectedDosageList = new List<ProtocolDosage>();
                        // Every dose row of one protocol gets that protocol's 0-based index j as
                        // iCount, not its own position among the rows.
                        foreach (JObject a in selectedDosageArray)
                        {

                            selectedDosageList.Add(new ProtocolDosage
                            {
                                iCount = j.ToString(),
                                id = a["id"].ToString(),
                                protocolId = a["protocolId"].ToString(),
                                doseNumber = a["doseNumber"].ToString(),
                                doseIdentifier = a["doseIdentifier"].ToString(),
                                doseFormulation = a["doseFormulation"].ToString(),
                                quantity = a["quantity"].ToString(),
                                doseUnit= a["doseUnit"].ToString(),
                                isActive = a["isActive"].ToString(),
                                createdBy = a["createdBy"].ToString(),
                                createdAt = a["createdAt"].ToString(),
                                updatedAt = a["updatedAt"].ToString()
                            });
                        }
                        // Id, name, practice, activity, edit flag and type come from the nested
                        // protocol object. Patient id, dose number, frequency, minutes and
                        // confirmation come from the entry. DoseUnit is also filled from
                        // protocolDoseNumber. OpenDetails later reads this practiceId to pick the
                        // panel.
                        protocolList.Add(new PatientProtocol
                        {
                            iCount = j.ToString(),
                            id = p_info["id"].ToString(),
                            name = p_info["name"].ToString(),
                            practiceId = p_info["practiceId"].ToString(),
                            patientId = entry["patientId"].ToString(),
                            protocolDoseNumber = entry["protocolDoseNumber"].ToString(),
                            isActive = p_info["isActive"].ToString(),
                            Frequency = entry["doseFrequencyId"].ToString(),
                            ObTime = entry["observationTimeInMins"].ToString(),
                            DoseUnit = entry["protocolDoseNumber"].ToString(),
                            createdBy = p_info["createdBy"].ToString(),
                            allowEdit = p_info["allowEdit"].ToString(),
                            type = p_info["type"].ToString(),
                            isConfirmedByPatient = entry["isConfirmedByPatient"].ToString(),
                            selectedDosage = selectedDosageList,

                        });
                        j++;
                    }
                    //-------------
                    loadProtocolList();
                }
                //-------
                else
                {
                    stk_Loader.IsVisible = false;
                    nxtpage = "";
                    // With an errors array there is one alert per message. Without it, the single
                    // message field decides between a refresh and an alert.
                    JArray errors = (JArray)resultsdata["errors"];
                    if (errors != null)
                    {
                        foreach (JObject eachError in errors)
                        {
                            await DisplayAlert(GlobalVariables.ElnoLin, eachError["message"].ToString(), "OK");
                        }
                    }
                    else
                    {
                        var message = resultsdata["message"].ToString();
                        if (message.Contains("Unauthorized"))
                        {
                            stk_Loader.IsVisible = true;
                            // refreshTokenApi is not awaited here. It returns at its first await,
                            // so the loader is hidden on the next line before the refresh
                            // finishes.
                            refreshTokenApi();
                            stk_Loader.IsVisible = false;
                            // The page stays open, as the refresh reloads the list into it.
                            return;
                        }
                        else
                        {
                            await DisplayAlert(GlobalVariables.ElnoLin, message, "OK");
                        }

                    }
                    // Reached after the alerts. With the list showing this pops the page; with the
                    // detail showing it redraws the list, which is empty here.
                    BackBt_Clicked(new object(), new EventArgs());
                }
            }
            else
            {
                // No stored token: refreshTokenApi reads a null token, throws inside its own try,
                // resets the saved values and shows sign-in. The list drawn here is empty because
                // protocolList was reset above.
                nxtpage = "";
                stk_Loader.IsVisible = true;
                refreshTokenApi();
                stk_Loader.IsVisible = false;
                loadProtocolList();
            }
        }
        catch (Exception ex)
        {
            var errorText = ex.Message;
            stk_Loader.IsVisible = false;
            nxtpage = "";
            // The exception text picks the alert. Endpoint or time-out wording gives the general
            // error message, "resolve host" gives the internet message, and anything else is shown
            // as it stands.
            if (errorText.Contains("Endpoint") || errorText.Contains("timed out"))
            {
                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
            }
            else if (errorText.Contains("resolve host"))
            {
                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.InternetErrorMsg, "OK");
            }
            else
            {
                await DisplayAlert(GlobalVariables.ElnoLin, errorText, "OK");
            }
            // protocolList was emptied before the request, so after an exception this draws the
            // list view with no cards.
            loadProtocolList();
        }
        stk_Loader.IsVisible = false;
    }
    /// <summary>
    /// This renews the tokens. On success both tokens are stored encrypted and the protocol list
    /// reloads, whichever request asked for the refresh. On any failure the saved values are reset
    /// and the sign-in page is shown. It returns whether the renewal succeeded.
    /// </summary>
    private async Task<bool> refreshTokenApi()
    {
        //-----
        try
        {
            // The current access token still goes in the header, and the refresh token goes in the
            // JSON body under "refreshToken".
            _client = new HttpClient();
            //------
            Uri uri = new Uri(string.Format(GlobalVariables.basicURL + "user/refresh-access-token", string.Empty));
            string accessTokenn = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), null).ToString());
            _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue
                                               ("Bearer", accessTokenn);
            //---------------
            Dictionary<string, string> body = new Dictionary<string, string>
                {
                    { "refreshToken",Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("refreshToken"), null).ToString())},
                };
            var jsoninput_submit = JsonConvert.SerializeObject(body);
            //---------------
            StringContent content = new StringContent(jsoninput_submit, Encoding.UTF8, "application/json");
            HttpResponseMessage response = await _client.PostAsync(uri, content);
            var jsonData = await response.Content.ReadAsStringAsync();
            var jsonResultset = JsonConvert.DeserializeObject(jsonData);
            JObject resultsdata = JObject.Parse(jsonResultset.ToString());

            //-----------
            if (response.IsSuccessStatusCode)
            {
                // Both the key names and the values go through Cryptography.Encryption, matching
                // how every read in this page looks the keys up.
                Preferences.Set(Cryptography.Encryption("accessToken"), Cryptography.Encryption(resultsdata["accessToken"].ToString()));
                Preferences.Set(Cryptography.Encryption("refreshToken"), Cryptography.Encryption(resultsdata["refreshToken"].ToString()));
                // The protocol list is reloaded after a refresh. A detail request that hit the
                // expiry is not repeated; SetProtocolAPI sends its confirm again itself.
                BindProtocolList();
                return true;
            }
            else
            {
                // A non-success reply and an exception take the same route. Android replaces the
                // whole MainPage with SignIn, while other platforms push SignIn as a modal over
                // the current stack.
                refreshToken previousData = new refreshToken();
                previousData.saveKeyValues_Reset();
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
            //------
            refreshToken previousData = new refreshToken();
            previousData.saveKeyValues_Reset();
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
        // Reached only after a failure route. Callers that await the result, such as
        // SetProtocolAPI, skip their repeat when it is false.
        return false;
    }
    //--------
    private void ViewDetails_Clicked(PatientProtocol pProtocol)
    {
        // The tapped card's protocol becomes the shared patientProtocol that every later step of
        // the detail chain reads and writes. The chain starts with the frequency list.
        patientProtocol = pProtocol;
       GetFreqList();
    }
    /// <summary>
    /// Fills the read-only panel from patientProtocol: header, name, type, frequency text, minutes
    /// and one bullet per chosen dose. The confirm button is shown only while the protocol is
    /// unconfirmed.
    /// </summary>
    private void CustomProtocol()
    {
        stk_Loader.IsVisible = true;
        //----------
        stk_doseList.Children.Clear();
        lblProtocolNote.Text = "Protocol has been assigned by your allergist. Please review and confirm before you begin logging doses.";
        // Uses the 1-based iCount from loadProtocolList, so the second of three protocols reads
        // "Food Allergen Protocol 2 of 3".
        txtFoodallergen1Head.Text = "Food Allergen Protocol " + patientProtocol.iCount + " of " + protocolList.Count.ToString();
        txtFoodName.Text = patientProtocol.name.Replace("Default", "Peanut");

        // Type "1" shows OIT; any other value, including an empty one, shows SLIT.
        if (patientProtocol.type == "1")
        {
            txtProtcolName.Text = "OIT";
        }
        else
        {
            txtProtcolName.Text = "SLIT";
        }

        // The saved frequency id is looked up in FrequencyList. With no match the label keeps its
        // earlier text; with several matches the last one wins.
        foreach (OtherItemList pro1 in FrequencyList)
        {
            if (patientProtocol.Frequency == pro1.id)
            {
                txtFrequency.Text = pro1.Name.ToString();
            }
        }
        // ObTime holds bare minutes, so "30" shows as "30 Minutes".
        txtObTime.Text = patientProtocol.ObTime + " Minutes";
        //-------
        lblNoteClarification.Text = "If this does not look correct, please notify your allergist and request clarification/correction before dosing.";
        //-----
        if (patientProtocol.selectedDosage.Count > 0)
        {
            foreach (ProtocolDosage p in patientProtocol.selectedDosage)
            {
                Label txtDose1 = new Label();
                // Each chosen row becomes one bullet line. Formulation "A", quantity "2" and unit
                // "mg" give "•  A - 2 mg".
                txtDose1.Text = "•  " + p.doseFormulation + " - " + p.quantity + " " + p.doseUnit;
                txtDose1.Padding = new Thickness(10, 5, 0, 5);
                txtDose1.FontSize = 15;
                txtDose1.LineBreakMode = LineBreakMode.WordWrap;
                stk_doseList.Children.Add(txtDose1);
                //-----
                Label lblDoseFormulationtext = new Label()
                {
                    Text = "Dose Formulation",
                    Padding = new Thickness(0, 0, 0, 10),
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                };
                CustomFrame customFrame21 = new CustomFrame();
                customFrame21.Padding = 2;
                customFrame21.CornerRadius = 5;
                customFrame21.HeightRequest = 40;
                customFrame21.BackgroundColor = Colors.White;
                Label lblDoseFormulation = new Label()
                {
                    Text = p.doseFormulation,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                customFrame21.Content = lblDoseFormulation;
                //-----
                Label lblIntakeQuantitytext = new Label()
                {
                    Text = "Intake quantity-Unit",
                    Padding = new Thickness(0, 10, 0, 10),
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                };
                CustomFrame customFrame2 = new CustomFrame();
                customFrame2.Padding = 2;
                customFrame2.CornerRadius = 5;
                customFrame2.HeightRequest = 40;
                customFrame2.BackgroundColor = Colors.White;
                //------
                Label lblIntakeQuantity = new Label()
                {
                    Text = p.quantity + " " + p.doseUnit,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                customFrame2.Content = lblIntakeQuantity;
            }
        }
        else
        {
            //-----
            StackLayout stkCustom = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
            };
            Label noDoseLabel = new Label()
            {
                Text = "No dose selected",
                Padding = new Thickness(0, 5, 0, 5),
                FontSize = 15,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            stkCustom.Children.Add(noDoseLabel);
            stk_doseList.Children.Add(stkCustom);
        }
        //--------------
        if (patientProtocol.isConfirmedByPatient.ToLower() == ("true").ToLower())
        {
            btnConfirmCustom.IsEnabled = false;
            btnConfirmCustom.IsVisible = false;
        }
        else
        {
            btnConfirmCustom.IsEnabled = true;
            btnConfirmCustom.IsVisible = true;
        }
        //----
        stk_Loader.IsVisible = false;
    }
    //----------------------
    private async void GetFreqList()
    {
        // First step of the detail chain. It loads the dosing frequencies and then calls
        // GetObTimeList, both on success and after an error reply's alerts. Only a missing token
        // or an exception ends the chain here.
        stk_Loader.IsVisible = true;
        // Reset before the request, so a failed load leaves the frequency dropdown with no
        // entries, and tapping it then does nothing.
        FrequencyList = new List<OtherItemList>();
        try
        {
            if (Preferences.ContainsKey(Cryptography.Encryption("accessToken")))
            {
                _client = new HttpClient();
                //------
                Uri uri = new Uri(string.Format(GetFreqURL, string.Empty));
                string accessTokenn = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), null).ToString());
                _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue
                                                   ("Bearer", accessTokenn);
                var response = await _client.GetAsync(uri);
                var jsonData = await response.Content.ReadAsStringAsync();
                var jsonResultset = JsonConvert.DeserializeObject(jsonData);
                Console.WriteLine(jsonResultset);
                JObject resultsdata = JObject.Parse(jsonResultset.ToString());

                //-----------
                if (response.IsSuccessStatusCode)
                {
                    // Each frequency keeps its id for matching against patientProtocol.Frequency;
                    // the Name is display text only.
                    JArray dosingFrequencies = (JArray)resultsdata["dosingFrequencies"];
                    int j = 0;
                    FrequencyList = new List<OtherItemList>();
                    foreach (JObject frequency in dosingFrequencies)
                    {
                        FrequencyList.Add(new OtherItemList
                        {
                            iCount = j.ToString(),
                            id = frequency["id"].ToString(),
                            Name = (getNumberTimes(frequency["frequency"].ToString()) + " " + frequency["timeUnit"].ToString()),
                        });
                        j++;
                    }
                    //-------------
                    GetObTimeList();
                }
                //-------
                else
                {
                    JArray errors = (JArray)resultsdata["errors"];
                    if (errors != null)
                    {
                        foreach (JObject eachError in errors)
                        {
                            await DisplayAlert(GlobalVariables.ElnoLin, eachError["message"].ToString(), "OK");
                        }
                    }
                    else
                    {
                        var message = resultsdata["message"].ToString();
                        // The refresh is not awaited. The Unauthorized text is still shown and the
                        // chain carries on with the old token, while a successful refresh redraws
                        // the list view and leaves the details.
                        if (message.Contains("Unauthorized"))
                        {
                            stk_Loader.IsVisible = true;
                            refreshTokenApi();
                            stk_Loader.IsVisible = false;
                            await DisplayAlert(GlobalVariables.ElnoLin, message, "OK");
                        }
                        else
                        {
                            await DisplayAlert(GlobalVariables.ElnoLin, message, "OK");
                        }

                    }

                    // Reached after an error reply's alerts. The chain continues without
                    // frequencies, so the frequency dropdown will be empty.
                    GetObTimeList();
                }
            }
            else
            {
                // No stored token: refreshTokenApi fails on the null token and shows sign-in, then
                // the general error alert follows, and the chain stops.
                stk_Loader.IsVisible = true;
                refreshTokenApi();
                stk_Loader.IsVisible = false;
                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
            }
        }
        catch (Exception ex)
        {
            var errorText = ex.Message;
            stk_Loader.IsVisible = false;
            if (errorText.Contains("Endpoint") || errorText.Contains("timed out"))
            {
                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
            }
            else if (errorText.Contains("resolve host"))
            {
                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.InternetErrorMsg, "OK");
            }
            else
            {
                await DisplayAlert(GlobalVariables.ElnoLin, errorText, "OK");
            }
        }
    }
    /// <summary>
    /// Second step of the chain. It loads the allowed observation times as plain values and then
    /// calls GetProtocolDosageList, both on success and after an error reply's alerts.
    /// </summary>
    private async void GetObTimeList()
    {
        stk_Loader.IsVisible = true;
        ObTimeList = new List<OtherItemList>();
        try
        {
            if (Preferences.ContainsKey(Cryptography.Encryption("accessToken")))
            {
                _client = new HttpClient();
                //------
                Uri uri = new Uri(string.Format(GetObTimeURL, string.Empty));
                string accessTokenn = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), null).ToString());
                _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue
                                                   ("Bearer", accessTokenn);
                var response = await _client.GetAsync(uri);
                var jsonData = await response.Content.ReadAsStringAsync();
                var jsonResultset = JsonConvert.DeserializeObject(jsonData);
                Console.WriteLine(jsonResultset);
                JObject resultsdata = JObject.Parse(jsonResultset.ToString());

                //-----------
                if (response.IsSuccessStatusCode)
                {
                    // The reply holds a bare array under observationTimeInMins. Each value becomes
                    // a Name with " Minutes" appended, so 15 gives "15 Minutes", and no id is set.
                    JArray ObTimeArray = (JArray)resultsdata["observationTimeInMins"];
                    int j = 0;
                    ObTimeList = new List<OtherItemList>();
                    foreach (JToken obTime in ObTimeArray)
                    {

                        ObTimeList.Add(new OtherItemList
                        {
                            iCount = j.ToString(),
                            Name = ((string)obTime + " Minutes"),
                        });
                        j++;
                    }
                    //-------------
                    GetProtocolDosageList();
                }
                //-------
                else
                {
                    JArray errors = (JArray)resultsdata["errors"];
                    if (errors != null)
                    {
                        foreach (JObject eachError in errors)
                        {
                            await DisplayAlert(GlobalVariables.ElnoLin, eachError["message"].ToString(), "OK");
                        }
                    }
                    else
                    {
                        var message = resultsdata["message"].ToString();
                        // As in GetFreqList, the unawaited refresh runs alongside the alert, and
                        // the chain goes on to the dosage request.
                        if (message.Contains("Unauthorized"))
                        {
                            stk_Loader.IsVisible = true;
                            refreshTokenApi();
                            stk_Loader.IsVisible = false;
                            await DisplayAlert(GlobalVariables.ElnoLin, message, "OK");
                        }
                        else
                        {
                            await DisplayAlert(GlobalVariables.ElnoLin, message, "OK");
                        }

                    }
                    // The dosage request still runs after an error reply, leaving the minutes
                    // dropdown empty.
                    GetProtocolDosageList();
                }
            }
            else
            {
                // Without a stored token the chain stops here, after the sign-in route and the
                // general error alert.
                stk_Loader.IsVisible = true;
                refreshTokenApi();
                stk_Loader.IsVisible = false;
                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
            }
        }
        catch (Exception ex)
        {
            var errorText = ex.Message;
            stk_Loader.IsVisible = false;
            if (errorText.Contains("Endpoint") || errorText.Contains("timed out"))
            {
                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
            }
            else if (errorText.Contains("resolve host"))
            {
                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.InternetErrorMsg, "OK");
            }
            else
            {
                await DisplayAlert(GlobalVariables.ElnoLin, errorText, "OK");
            }
        }
    }

    /// <summary>
    /// Switches the grid to detail mode by swapping the row ratios and clearing the list cards. It
    /// then picks the panel by the protocol's practiceId: "1" shows the dose-picker panel filled by
    /// PalforziaProtocolSetList, and any other value shows the note frame with the read-only
    /// CustomProtocol panel.
    /// </summary>
    private void OpenDetails()
    {
        RowListDetail.Height = new GridLength(95, GridUnitType.Star);
        RowList.Height = new GridLength(1, GridUnitType.Star);
        //------
        stkProtocolList_Value.Children.Clear();
        stkProtocolListDetail.IsVisible = true;
        if (patientProtocol.practiceId == "1")
        {
            frameProtocolNote.IsVisible = false;
            stkCustomProtocol.IsVisible = false;
            stkPalforziaProtocol.IsVisible = true;
            PalforziaProtocolSetList();

        }
        else
        {
            frameProtocolNote.IsVisible = true;
            stkCustomProtocol.IsVisible = true;
            stkPalforziaProtocol.IsVisible = false;
            CustomProtocol();
        }
        //--------
        stk_Loader.IsVisible = false;
    }

    /// <summary>
    /// Last fetch before the details. It loads every dose row of patientProtocol into
    /// patientDosageList and calls OpenDetails. Unlike the two earlier steps, an error reply does
    /// not open the details. SetProtocolAPI also calls this to move to the next protocol.
    /// </summary>
    private async void GetProtocolDosageList()
    {
        stk_Loader.IsVisible = true;
        patientDosageList = new List<ProtocolDosage>();
        try
        {
            if (Preferences.ContainsKey(Cryptography.Encryption("accessToken")))
            {
                _client = new HttpClient();
                //------
                Uri uri = new Uri(string.Format(GetProtocolDosageURL + patientProtocol.id, string.Empty));
                string accessTokenn = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), null).ToString());
                _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue
                                                   ("Bearer", accessTokenn);
                var response = await _client.GetAsync(uri);
                var jsonData = await response.Content.ReadAsStringAsync();
                var jsonResultset = JsonConvert.DeserializeObject(jsonData);
                Console.WriteLine(jsonResultset);
                JObject resultsdata = JObject.Parse(jsonResultset.ToString());

                //-----------
                if (response.IsSuccessStatusCode)
                {
                    JObject protocol = (JObject)resultsdata["protocol"];
                    // Dose rows sit under protocol.dosage. Rows sharing a doseNumber form one
                    // dose, and both dose-list methods group them only when they are adjacent.
                    JArray dosageArray = (JArray)protocol["dosage"];
                    patientDosageList = new List<ProtocolDosage>();
                    int j = 0;
                    foreach (JObject d in dosageArray)
                    {
                        patientDosageList.Add(new ProtocolDosage
                        {
                            iCount = j.ToString(),
                            id = d["id"].ToString(),
                            protocolId = d["protocolId"].ToString(),
                            doseNumber = d["doseNumber"].ToString(),
                            doseIdentifier = d["doseIdentifier"].ToString(),
                            doseFormulation = d["doseFormulation"].ToString(),
                            quantity = d["quantity"].ToString(),
                            doseUnit = d["doseUnit"].ToString(),
                            isActive = d["isActive"].ToString(),
                            createdBy = d["createdBy"].ToString(),
                            createdAt = d["createdAt"].ToString(),
                            updatedAt = d["updatedAt"].ToString()
                        });
                    }
                    //------------
                    OpenDetails();
                }
                //-------
                else
                {
                    // An error reply hides the loader and leaves the list, or an earlier detail
                    // view, on screen.
                    stk_Loader.IsVisible = false;
                    JArray errors = (JArray)resultsdata["errors"];
                    if (errors != null)
                    {
                        foreach (JObject eachError in errors)
                        {
                            await DisplayAlert(GlobalVariables.ElnoLin, eachError["message"].ToString(), "OK");
                        }
                        // With an errors array the method returns after the alerts, and the page
                        // stays as it was.
                        return;
                    }
                    else
                    {
                        var message = resultsdata["message"].ToString();
                        // An Unauthorized reply shows no alert. A successful refresh reloads the
                        // list rather than reopening this protocol.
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
            else
            {
                // No stored token: only the refresh runs, and it fails on the null token and shows
                // sign-in.
                stk_Loader.IsVisible = true;
                refreshTokenApi();
                stk_Loader.IsVisible = false;
               
            }
        }
        catch (Exception ex)
        {
            var errorText = ex.Message;
            stk_Loader.IsVisible = false;
            if (errorText.Contains("Endpoint") || errorText.Contains("timed out"))
            {
                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
            }
            else if (errorText.Contains("resolve host"))
            {
                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.InternetErrorMsg, "OK");
            }
            else
            {
                await DisplayAlert(GlobalVariables.ElnoLin, errorText, "OK");
            }

        }
    }
    /// <summary>
    /// Confirms the patient's choices for one protocol by posting them with isConfirmedByPatient
    /// set to "true". The checks run in the order practice, frequency, observation time, dose, and
    /// the first empty value shows its alert and stops. retry allows one repeat after a token
    /// renewal.
    /// </summary>
    private async void SetProtocolAPI(string practiceId, string protocolId, string protocolDoseId, string doseFrequencyId, string observationTimeInMins, bool retry = true)
    {
        // This practiceId is the protocol's own, passed by the confirm buttons, not the page field
        // with the same name.
        if (String.IsNullOrEmpty(practiceId))
        {
            await DisplayAlert(GlobalVariables.ElnoLin, "Please select your preferrence in practice page.", "OK");
            return;
        }
        if (String.IsNullOrEmpty(doseFrequencyId))
        {
            await DisplayAlert(GlobalVariables.ElnoLin, "Please select dose frequency.", "OK");
            return;
        }
        if (String.IsNullOrEmpty(observationTimeInMins))
        {
            await DisplayAlert(GlobalVariables.ElnoLin, "Please select dose observation time.", "OK");
            return;
        }
        // The server's value is a bare number, for example "15"; a display name such as "15
        // Minutes" is sent as "15" too.
        observationTimeInMins = observationTimeInMins.Replace(" Minutes", "");
        if (String.IsNullOrEmpty(protocolDoseId))
        {
            await DisplayAlert(GlobalVariables.ElnoLin, "Please select a dose.", "OK");
            return;
        }
        //----
        string resultmsg = "";
        //-----

        try
        {
            stk_Loader.IsVisible = true;
            _client = new HttpClient();
            //------
            Uri uri = new Uri(string.Format(SetProtocolURL + patient1.id, string.Empty));
            string accessTokenn = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), null).ToString());
            _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue
                                               ("Bearer", accessTokenn);
            //---------------

            Dictionary<string, string> body = new Dictionary<string, string>
                {
                    { "practiceId", practiceId },
                    { "protocolId", protocolId },
                    { "protocolDoseNumber", protocolDoseId },
                    { "doseFrequencyId", doseFrequencyId },
                    { "observationTimeInMins", observationTimeInMins },
                    { "isConfirmedByPatient","true" }
                };
            var jsoninput_submit = JsonConvert.SerializeObject(body);
            //---------------
            StringContent content = new StringContent(jsoninput_submit, Encoding.UTF8, "application/json");
            HttpResponseMessage response = await _client.PostAsync(uri, content);
            var jsonData = await response.Content.ReadAsStringAsync();
            var jsonResultset = JsonConvert.DeserializeObject(jsonData);
            Console.WriteLine(jsonResultset);
            JObject resultsdata = JObject.Parse(jsonResultset.ToString());

            //-----------
            if (response.IsSuccessStatusCode)
            {
                JObject userinfo = (JObject)resultsdata["patientEmergencyPlan"];
                // The server's message is awaited before moving on, so the next step starts once
                // the alert is closed.
                await DisplayAlert(GlobalVariables.ElnoLin, resultsdata["message"].ToString(), "OK");
                stk_Loader.IsVisible = false;

                // After a confirm the page moves on. statusid flags that the current protocol was
                // just passed, and statusid_start is the 1-based position being checked. With
                // three protocols, confirming the second sets the flag at position 2 and opens the
                // third on the next pass. Confirming the third finds position 3 equal to Count and
                // reloads the list.
                int statusid = 0;
                int statusid_start = 1;
                if (protocolList.Count > 0)
                {
                    foreach (PatientProtocol pp in protocolList)
                    {
                        if (statusid > 0)
                        {
                            // Only the dosage is fetched for the next protocol, so FrequencyList
                            // and ObTimeList from the earlier load are reused.
                            patientProtocol = pp;
                            statusid = 0;
                            // Its own dosage list is fetched first; GetProtocolDosageList then calls
                            // OpenDetails.
                            GetProtocolDosageList();
                            break;
                        }
                        // If no protocol in the list matches patientProtocol's id, the loop ends
                        // without reloading or opening anything.
                        if (patientProtocol.id == pp.id)
                        {
                            if (protocolList.Count == statusid_start)
                            {
                                BindProtocolList();
                                break;
                            }
                            else
                            {
                                statusid = 1;
                            }
                        }
                        statusid_start++;
                    }
                }
                else
                {
                    BindProtocolList();
                }
            }
            //---
            else
            {
                stk_Loader.IsVisible = false;
                resultmsg = "Error";
                //------
                JArray errors = (JArray)resultsdata["errors"];
                if (errors != null)
                {
                    foreach (JToken token in errors)
                    {
                        resultmsg = ((JObject)token)["message"].ToString();
                        if (resultmsg.Contains("Endpoint") || resultmsg.Contains("timed out"))
                        {
                            resultmsg = "Endpoint";
                            await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
                        }
                        else
                        {
                            await DisplayAlert(GlobalVariables.ElnoLin, resultmsg, "OK");
                        }
                    }
                }
                else
                {
                    // Without an errors array the message field decides: Unauthorized goes through
                    // a refresh, and anything else is shown as an alert.
                    var message = resultsdata["message"].ToString();
                    resultmsg = message;
                    if (message.Contains("Unauthorized"))
                    {
                        resultmsg = "Unauthorized";
                        stk_Loader.IsVisible = true;
                        // Once the token is renewed, the confirm is sent once more.
                        bool renewed = retry && await refreshTokenApi();
                        stk_Loader.IsVisible = false;
                        if (renewed)
                        {
                            // The repeat passes retry as false, so a second Unauthorized reply
                            // does not refresh again. The successful refresh also reloads the list
                            // alongside this repeat, as neither call is awaited.
                            SetProtocolAPI(practiceId, protocolId, protocolDoseId, doseFrequencyId, observationTimeInMins, false);
                        }
                        //----------

                    }
                    else
                    {
                        stk_Loader.IsVisible = false;
                        await DisplayAlert(GlobalVariables.ElnoLin, resultmsg, "OK");
                    }

                }
            }
        }
        catch (Exception ex)
        {
            // Exceptions get the same three-way text mapping as the other requests.
            resultmsg = ex.Message;
            stk_Loader.IsVisible = false;
            if (resultmsg.Contains("Endpoint") || resultmsg.Contains("timed out"))
            {
                resultmsg = "Endpoint";
                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
            }
            else if (resultmsg.Contains("resolve host"))
            {
                resultmsg = "resolve host";
                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.InternetErrorMsg, "OK");
            }
            else
            {
                await DisplayAlert(GlobalVariables.ElnoLin, resultmsg, "OK");
            }
        }
    }
    //----------
    private static string getname(string Number)
    {
        // Convert.ToInt32 throws on text that is not an integer. A null Number gives 0, which
        // falls to default and returns that null.
        int n = Convert.ToInt32(Number);
        string str = "";
        // Only 1 to 20 and the exact tens up to 90 have words. Any other value comes back as
        // given, so "25" stays "25" and "0" stays "0".
        switch (n)
        {
            case 1: str = "One"; break;
            case 2: str = "Two"; break;
            case 3: str = "Three"; break;
            case 4: str = "Four"; break;
            case 5: str = "Five"; break;
            case 6: str = "Six"; break;
            case 7: str = "Seven"; break;
            case 8: str = "Eight"; break;
            case 9: str = "Nine"; break;
            case 10: str = "Ten"; break;
            case 11: str = "Eleven"; break;
            case 12: str = "Twelve"; break;
            case 13: str = "Thirteen"; break;
            case 14: str = "Fourteen"; break;
            case 15: str = "Fifteen"; break;
            case 16: str = "Sixteen"; break;
            case 17: str = "Seventeen"; break;
            case 18: str = "Eighteen"; break;
            case 19: str = "Nineteen"; break;
            case 20: str = "Twenty"; break;
            case 30: str = "Thirty"; break;
            case 40: str = "Fourty"; break;
            case 50: str = "Fifty"; break;
            case 60: str = "Sixty"; break;
            case 70: str = "Seventy"; break;
            case 80: str = "Eighty"; break;
            case 90: str = "Ninety"; break;
            default: str = Number; break;
        }
        return str;
    }
    private static string getNumberTimes(string Number)
    {
        // 1 and 2 become "Once" and "Twice". Any other integer is returned with "x/" added, so "3"
        // gives "3x/" and "0" gives "0x/".
        int n = Convert.ToInt32(Number);
        string str = "";
        switch (n)
        {
            case 1: str = "Once"; break;
            case 2: str = "Twice"; break;
            default: str = Number + "x/"; break;
        }
        return str;
    }
    /// <summary>
    /// Draws the dose-picker panel. It applies a dose ticked in the full dose list, lists the
    /// chosen dose rows, and builds two tap-to-open dropdowns. The dropdowns write the chosen
    /// frequency id and minutes back into patientProtocol for the confirm buttons.
    /// </summary>
    private void PalforziaProtocolSetList()
    {
        stk_Loader.IsVisible = true;
        //----
        stkQuantityUnit.Children.Clear();
        stkFrequency1.Children.Clear();
        stkObTime1.Children.Clear();

        //-------------

        if (selectedRadioButton != 0)
        {
            // A tick replaces the whole previous choice. For doseNumbers 1,1,2,2,3 and a tick on
            // 2, rows three and four are added, and the 3 on row five ends the loop. A tick that
            // matches no row leaves selectedDosage empty and protocolDoseNumber as it was.
            patientProtocol.selectedDosage.Clear();
            //----
            int matchedno = 0;
            foreach (ProtocolDosage d in patientDosageList)
            {
                // Convert.ToInt16 needs doseNumber to be an integer string within the short range.
                int nowno = Convert.ToInt16(d.doseNumber);
                if (selectedRadioButton == nowno)
                {
                    // protocolDoseNumber takes the ticked number, and the confirm buttons send it
                    // as protocolDoseNumber.
                    patientProtocol.protocolDoseNumber = d.doseNumber;
                    patientProtocol.selectedDosage.Add(d);
                    matchedno = nowno;
                }
                if (matchedno != 0 && matchedno != nowno)
                {
                    matchedno = 0;
                    break;
                }
            }
            // The choice now lives in selectedDosage. Clearing it keeps it from being applied to
            // the next protocol opened.
            selectedRadioButton = 0;
        }
        //------
        if (patientProtocol.selectedDosage.Count > 0)
        {
            foreach (ProtocolDosage p in patientProtocol.selectedDosage)
            {
                //---
                current_selectedDoseNo = Convert.ToInt16(p.doseNumber);
                StackLayout stkCustom = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,

                };
                Label dosageLabel = new Label()
                {
                    Text = "",
                    Padding = new Thickness(10, 5, 0, 5),
                    FontSize = 15,
                    LineBreakMode = LineBreakMode.WordWrap,
                    HorizontalTextAlignment = TextAlignment.Start,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                };
                var text = "•  " + p.doseFormulation + " - " + p.quantity + " " + p.doseUnit;
                // Text longer than 40 characters breaks after the dash, putting quantity and unit
                // on a second line.
                if (text.Length > 40)
                {
                    text = "•  " + p.doseFormulation + " - " + System.Environment.NewLine + " " + p.quantity + " " + p.doseUnit;
                }
                dosageLabel.Text = text;
                stkCustom.Children.Add(dosageLabel);
                stkQuantityUnit.Children.Add(stkCustom);
            }
        }
        else
        {
            //-----
            current_selectedDoseNo = 0;
            StackLayout stkCustom = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
            };
            Label noDoseLabel = new Label()
            {
                Text = "No dose selected",
                Padding = new Thickness(0, 5, 0, 5),
                FontSize = 15,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            stkCustom.Children.Add(noDoseLabel);
            stkQuantityUnit.Children.Add(stkCustom);
        }
        //-----
        //freq_select
        StackLayout stkPicker = new StackLayout();
        stkPicker.Padding = 0;
        //------
        CustomFrame Frame12_freq = new CustomFrame();
        Frame12_freq.CornerRadius = 10;
        Frame12_freq.Padding = 3;
        Frame12_freq.BackgroundColor = Colors.White;
        //Stacklayout --
        StackLayout stklayoutmain_freq = new StackLayout();
        stklayoutmain_freq.Spacing = 0;
        stklayoutmain_freq.Padding = 0;
        stklayoutmain_freq.HorizontalOptions = LayoutOptions.FillAndExpand;
        stklayoutmain_freq.Orientation = StackOrientation.Horizontal;
        stklayoutmain_freq.BackgroundColor = Colors.White;

        //----
        Label ddlBtn_freq = new Label
        {
            TextTransform = TextTransform.None,
            BackgroundColor = Colors.White,
            Padding = new Thickness(5, 0, 0, 0),
            VerticalOptions = LayoutOptions.CenterAndExpand,
            VerticalTextAlignment = TextAlignment.Center,
            HorizontalOptions = LayoutOptions.StartAndExpand,
            Text = "Select",
            TextColor = Colors.Black,
            LineBreakMode = LineBreakMode.WordWrap
        };
        Image imgArrow_freq = new Image()
        {
            Margin = new Thickness(0, 0, 10, 0),
            VerticalOptions = LayoutOptions.CenterAndExpand,
            HorizontalOptions = LayoutOptions.EndAndExpand,
            WidthRequest = 20,
            HeightRequest = 50,
            Aspect = Aspect.AspectFit,
            Source = "drop_down.png"
        };
        //ScrollView
        ScrollView Scroll_lstView_freq = new ScrollView();
        // The scroll view and the list start hidden and open together, so the picker takes one row
        // until it is tapped.
        Scroll_lstView_freq.IsVisible = false;
        Scroll_lstView_freq.HeightRequest = 100;
        //----
        //listView
        CustomFrame frameList_freq = new CustomFrame();
        frameList_freq.CornerRadius = 10;
        frameList_freq.Padding = 5;
        frameList_freq.BackgroundColor = Colors.White;
        ListView listView_freq = new ListView();
        listView_freq.HeightRequest = 100;
        // ItemsSource points at the FrequencyList instance that exists now; a later reassignment
        // of the field does not reach this list view.
        listView_freq.ItemsSource = FrequencyList;
        listView_freq.SelectedItem = new Binding("id");
        listView_freq.IsVisible = false;
        listView_freq.BackgroundColor = Colors.White;
        listView_freq.ItemTemplate = new DataTemplate(() =>
        {
            Label nameLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                Padding = new Thickness(15, 0, 0, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 12,
                TextColor = Colors.Black,
                LineBreakMode = LineBreakMode.WordWrap
            };
            nameLabel.SetBinding(Label.TextProperty, "Name");
            //-------------
            Grid add = new Grid();
            add.Add(nameLabel);
            //-----
            return new ViewCell { View = add };
            //-----
        });
        var selectionGesture = new TapGestureRecognizer();
        // The tap toggles the list only when it has entries. Opening shows the up arrow and gives
        // the frame 150 for two or more items or 100 for one. Closing restores the down arrow and
        // a height of 50.
        selectionGesture.Tapped += (s, e) =>
        {
            if (FrequencyList.Count > 0)
            {
                if (listView_freq.IsVisible == true)
                {
                    listView_freq.IsVisible = false;
                    Scroll_lstView_freq.IsVisible = false;
                    imgArrow_freq.Source = "drop_down.png";
                    frameList_freq.HeightRequest = 50;
                }
                else
                {
                    //----------
                    listView_freq.IsVisible = true;
                    Scroll_lstView_freq.IsVisible = true;
                    imgArrow_freq.Source = "drop_down_up.png";
                    //------
                    if (FrequencyList.Count > 1)
                    {
                        frameList_freq.HeightRequest = 150;
                    }
                    else
                    {
                        frameList_freq.HeightRequest = 100;
                    }

                }
            }



        };
        // The same recognizer goes on the row, the arrow and the label, so a tap on any of them
        // toggles the list.
        stklayoutmain_freq.GestureRecognizers.Add(selectionGesture);
        imgArrow_freq.GestureRecognizers.Add(selectionGesture);
        ddlBtn_freq.GestureRecognizers.Add(selectionGesture);
        stklayoutmain_freq.Children.Add(ddlBtn_freq);
        stklayoutmain_freq.Children.Add(imgArrow_freq);
        Frame12_freq.Content = stklayoutmain_freq;
        stkPicker.Children.Add(Frame12_freq);
        //------
        listView_freq.ItemSelected += (s, e) =>
        {
            // A selected OtherItemList updates the shown text and sets patientProtocol.Frequency
            // to its id. Any other selected object shows "Select One" and leaves the frequency as
            // it was. Either way the list closes.
            ListView lv = (ListView)s;
            if (lv.SelectedItem != null)
            {
                if (lv.SelectedItem.GetType() == typeof(OtherItemList))
                {
                    OtherItemList selected = (OtherItemList)lv.SelectedItem;
                    ddlBtn_freq.Text = selected.Name;
                    patientProtocol.Frequency = selected.id;
                }
                else
                {
                    ddlBtn_freq.Text = "Select One";
                }
                listView_freq.IsVisible = false;
                Scroll_lstView_freq.IsVisible = false;
                imgArrow_freq.Source = "drop_down.png";
                frameList_freq.HeightRequest = 50;

            }
        };
        frameList_freq.Content = listView_freq;
        Scroll_lstView_freq.Content = frameList_freq;
        stkPicker.Children.Add(Scroll_lstView_freq);
        stkFrequency1.Children.Add(stkPicker);
        // Preselects the protocol's saved frequency by id. With no match the text stays "Select"
        // and Frequency is unchanged.
        foreach (OtherItemList key in FrequencyList)
        {
            if (key.id == patientProtocol.Frequency)
            {
                ddlBtn_freq.Text = key.Name;
                listView_freq.SelectedItem = key;
                break;
            }
        }
        //-------------


        //ObTimeList_select
        StackLayout stkPicker1 = new StackLayout();
        stkPicker1.Padding = 0;
        //------
        CustomFrame Frame12 = new CustomFrame();
        Frame12.CornerRadius = 10;
        Frame12.Padding = 3;
        Frame12.BackgroundColor = Colors.White;
        //Stacklayout --
        StackLayout stklayoutmain = new StackLayout();
        stklayoutmain.Spacing = 0;
        stklayoutmain.Padding = 0;
        stklayoutmain.HorizontalOptions = LayoutOptions.FillAndExpand;
        stklayoutmain.Orientation = StackOrientation.Horizontal;
        stklayoutmain.BackgroundColor = Colors.White;

        //----
        Label ddlBtn = new Label
        {
            TextTransform = TextTransform.None,
            BackgroundColor = Colors.White,
            Padding = new Thickness(5, 0, 0, 0),
            VerticalOptions = LayoutOptions.CenterAndExpand,
            VerticalTextAlignment = TextAlignment.Center,
            HorizontalOptions = LayoutOptions.StartAndExpand,
            Text = "Select",
            TextColor = Colors.Black,
            LineBreakMode = LineBreakMode.WordWrap
        };
        Image imgArrow = new Image()
        {
            Margin = new Thickness(0, 0, 10, 0),
            VerticalOptions = LayoutOptions.CenterAndExpand,
            HorizontalOptions = LayoutOptions.EndAndExpand,
            WidthRequest = 20,
            HeightRequest = 50,
            Aspect = Aspect.AspectFit,
            Source = "drop_down.png"
        };
        //ScrollView
        ScrollView Scroll_lstView = new ScrollView();
        Scroll_lstView.IsVisible = false;
        Scroll_lstView.HeightRequest = 100;
        //----
        //listView
        CustomFrame frameList = new CustomFrame();
        frameList.CornerRadius = 10;
        frameList.Padding = 5;
        frameList.BackgroundColor = Colors.White;
        ListView listView = new ListView();
        listView.HeightRequest = 100;
        listView.ItemsSource = ObTimeList;
        listView.SelectedItem = new Binding("id");
        listView.IsVisible = false;
        listView.BackgroundColor = Colors.White;
        listView.ItemTemplate = new DataTemplate(() =>
        {
            Label nameLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                Padding = new Thickness(15, 0, 0, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 12,
                TextColor = Colors.Black,
                LineBreakMode = LineBreakMode.WordWrap
            };
            nameLabel.SetBinding(Label.TextProperty, "Name");
            //-------------
            Grid add = new Grid();
            add.Add(nameLabel);
            //-----
            return new ViewCell { View = add };
            //-----
        });
        var selectionGesture1 = new TapGestureRecognizer();
        selectionGesture1.Tapped += (s, e) =>
        {
            if (ObTimeList.Count > 0)
            {
                if (listView.IsVisible == true)
                {
                    listView.IsVisible = false;
                    Scroll_lstView.IsVisible = false;
                    imgArrow.Source = "drop_down.png";
                    frameList.HeightRequest = 50;
                }
                else
                {
                    //----------
                    listView.IsVisible = true;
                    Scroll_lstView.IsVisible = true;
                    imgArrow.Source = "drop_down_up.png";
                    //------
                    if (ObTimeList.Count > 1)
                    {
                        frameList.HeightRequest = 150;
                    }
                    else
                    {
                        frameList.HeightRequest = 100;
                    }

                }
            }



        };
        stklayoutmain.GestureRecognizers.Add(selectionGesture1);
        imgArrow.GestureRecognizers.Add(selectionGesture1);
        ddlBtn.GestureRecognizers.Add(selectionGesture1);
        stklayoutmain.Children.Add(ddlBtn);
        stklayoutmain.Children.Add(imgArrow);
        Frame12.Content = stklayoutmain;
        stkPicker1.Children.Add(Frame12);
        //------
        listView.ItemSelected += (s, e) =>
        {
            // A selected entry's Name becomes the shown text.
            ListView lv = (ListView)s;
            if (lv.SelectedItem != null)
            {
                if (lv.SelectedItem.GetType() == typeof(OtherItemList))
                {
                    OtherItemList selected = (OtherItemList)lv.SelectedItem;
                    ddlBtn.Text = selected.Name;
                    // ObTime keeps the bare minutes, as the server sends them, without the
                    // display suffix.
                    patientProtocol.ObTime = selected.Name.Replace(" Minutes", "");
                }
                else
                {
                    ddlBtn.Text = "Select One";
                }
                listView.IsVisible = false;
                Scroll_lstView.IsVisible = false;
                imgArrow.Source = "drop_down.png";
                frameList.HeightRequest = 50;
            }
        };
        frameList.Content = listView;
        Scroll_lstView.Content = frameList;
        stkPicker1.Children.Add(Scroll_lstView);
        stkObTime1.Children.Add(stkPicker1);
        // Preselection compares names with " Minutes" removed against ObTime, so "30 Minutes"
        // matches an ObTime of "30".
        foreach (OtherItemList key in ObTimeList)
        {
            if (key.Name.Replace(" Minutes", "") == patientProtocol.ObTime)
            {
                ddlBtn.Text = key.Name;
                listView.SelectedItem = key;
                break;
            }
        }
        stk_Loader.IsVisible = false;
    }
    /// <summary>
    /// Fills the full dose list with one group per run of equal dose numbers. Each group has a
    /// "Dose N" heading, a radio button that records N in selectedRadioButton when checked, and a
    /// white frame listing that dose's rows. The group matching current_selectedDoseNo starts
    /// checked and tinted.
    /// </summary>
    private void PalforziaProtocol_AllDoseList()
    {
        stk_DoseList.Children.Clear();
        // Reset so that closing the list without a tick changes nothing when
        // PalforziaProtocolSetList runs next.
        selectedRadioButton = 0;
        stk_Loader.IsVisible = true;
        //----
        int steps = 0;
        //------
        BoxView boxView_hhh = new BoxView();
        boxView_hhh.HorizontalOptions = LayoutOptions.StartAndExpand;
        boxView_hhh.VerticalOptions = LayoutOptions.StartAndExpand;
        boxView_hhh.HeightRequest = 20;
        stk_DoseList.Children.Add(boxView_hhh);
        //-----
        HorizontalStackLayout stackLayout = new HorizontalStackLayout();
        CustomFrame customFrame = new CustomFrame();
        StackLayout innerStackLayout = new StackLayout();
        //------
        stackLayout.HorizontalOptions = LayoutOptions.StartAndExpand;
        stackLayout.VerticalOptions = LayoutOptions.StartAndExpand;
        stackLayout.Spacing = 0;
        stackLayout.Padding = new Thickness(0, 10, 0, 0);
        //-----
        customFrame.HorizontalOptions = LayoutOptions.CenterAndExpand;
        customFrame.Padding = 0;
        customFrame.WidthRequest = 270;
        customFrame.BackgroundColor = Colors.White;
        customFrame.VerticalOptions = LayoutOptions.StartAndExpand;
        ///-------
        innerStackLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
        innerStackLayout.VerticalOptions = LayoutOptions.StartAndExpand;
        // rowNumber is compared with patientDosageList.Count to detect the last row. It starts at 1
        // so that a list of 3 rows closes on the 3rd.
        int rowNumber = 1;
        RadioButtonGroupView radiogroupingg = new RadioButtonGroupView();
        radiogroupingg.Orientation = StackOrientation.Vertical;
        radiogroupingg.Padding = new Thickness(5);
        // steps holds the dose number of the open group, or 0 when none is open. For doseNumbers
        // 1,1,2: row 1 opens group 1, row 2 adds a label to it, row 3 differs so group 1 closes
        // and group 2 opens, and row 3 as the last row closes group 2 as well.
        foreach (ProtocolDosage a1 in patientDosageList)
        {
            var text = a1.doseFormulation + " - " + a1.quantity + " " + a1.doseUnit;
            if (text.Length > 40)
            {
                text = a1.doseFormulation + " - " + System.Environment.NewLine + " " + a1.quantity + " " + a1.doseUnit;
            }
            // A dose number that reappears after other numbers starts a second group with its own
            // radio button.
            var currentnumb = Convert.ToInt16(a1.doseNumber);
            // Closing a group attaches its frame of labels after the radio button, adds that row
            // to stk_DoseList with a spacer, and starts fresh containers for the next group. The
            // group's heading was already added when it opened, so it sits above.
            if (steps != 0 && steps != currentnumb)
            {
                customFrame.Content = innerStackLayout;
                stackLayout.Children.Add(customFrame);
                stk_DoseList.Children.Add(stackLayout);
                //------
                BoxView boxView_h = new BoxView();
                boxView_h.HorizontalOptions = LayoutOptions.StartAndExpand;
                boxView_h.VerticalOptions = LayoutOptions.StartAndExpand;
                boxView_h.HeightRequest = 20;
                stk_DoseList.Children.Add(boxView_h);
                //-----
                stackLayout = new HorizontalStackLayout();
                customFrame = new CustomFrame();
                innerStackLayout = new StackLayout();
                //------
                stackLayout.HorizontalOptions = LayoutOptions.StartAndExpand;
                stackLayout.VerticalOptions = LayoutOptions.StartAndExpand;
                stackLayout.Spacing = 0;
                stackLayout.Padding = 0;
                //-----
                customFrame.HorizontalOptions = LayoutOptions.CenterAndExpand;
                customFrame.Padding = 0;
                customFrame.WidthRequest = 270;
                customFrame.BackgroundColor = Colors.White;
                customFrame.VerticalOptions = LayoutOptions.StartAndExpand;
                ///-------
                innerStackLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
                innerStackLayout.VerticalOptions = LayoutOptions.StartAndExpand;
                //-------------
                steps = 0;
            }

            if (steps == 0)//first
            {
                steps = currentnumb;
                //--
                Label doseNumberLabel = new Label()
                {
                    Text = "Dose " + currentnumb.ToString(),
                    FontAttributes = FontAttributes.Bold,
                    HeightRequest = 30,
                    FontSize = 15,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                };
                stk_DoseList.Children.Add(doseNumberLabel);
                //-----
                RadioButton rdBullet = new RadioButton();
                rdBullet.TextColor = Color.FromArgb("#358a9f");
                rdBullet.Color = Colors.Gray;
                rdBullet.CircleColor = Colors.Gray;
                rdBullet.HorizontalOptions = LayoutOptions.Start;
                // currentnumb is declared inside the loop, so each button's handler records its
                // own dose number.
                rdBullet.Checked += (s, e) =>
                {
                    if ((s as RadioButton).IsChecked)
                    {
                        selectedRadioButton = currentnumb;
                    }
                };
                rdBullet.HeightRequest = 30;
                rdBullet.HorizontalOptions = LayoutOptions.StartAndExpand;
                rdBullet.VerticalOptions = LayoutOptions.CenterAndExpand;
                // The dose already chosen for the protocol starts checked, and its frame is tinted
                // Wheat below.
                if (current_selectedDoseNo == currentnumb)
                {
                    rdBullet.IsChecked = true;
                }
                stackLayout.Children.Add(rdBullet);
                radiogroupingg.Children.Add(stackLayout);
                Label label = new Label
                {
                    Text = text,
                    Padding = new Thickness(10, 10, 0, 10),
                    FontSize = 15,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                };
                if (current_selectedDoseNo == currentnumb)
                {
                    innerStackLayout.BackgroundColor = Colors.Wheat;
                }
                innerStackLayout.Children.Add(label);
            }
            else if (steps == currentnumb)
            {
                Label label = new Label
                {
                    Text = text,
                    Padding = new Thickness(10, 10, 0, 10),
                    FontSize = 15,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                };
                innerStackLayout.Children.Add(label);
            }
            //--
            if (rowNumber == patientDosageList.Count)
            {
                customFrame.Content = innerStackLayout;
                stackLayout.Children.Add(customFrame);
                stk_DoseList.Children.Add(stackLayout);
                //------
                BoxView boxView_h = new BoxView();
                boxView_h.HorizontalOptions = LayoutOptions.StartAndExpand;
                boxView_h.VerticalOptions = LayoutOptions.StartAndExpand;
                boxView_h.HeightRequest = 20;
                stk_DoseList.Children.Add(boxView_h);
                //------
                BoxView boxView_h1 = new BoxView();
                boxView_h1.HeightRequest = 10;
                stk_DoseList.Children.Add(boxView_h1);
                //-------------
                steps = 0;
            }
            rowNumber++;
        }
        stk_Loader.IsVisible = false;
    }
    private void RdBullet_Checked(object sender, EventArgs e)
    {
        var rdBullet = sender as RadioButton;
        // The dose number comes from the button's Value, and the unboxing cast needs Value to hold
        // an int.
        selectedRadioButton = (int)rdBullet.Value;
    }
    //-----------
    void btnConfirmCustom_Clicked(System.Object sender, System.EventArgs e)
    {
        // Both confirm buttons send the same fields of patientProtocol, so the dropdowns or the
        // dose list must have written the chosen frequency, minutes and dose there first.
        SetProtocolAPI(patientProtocol.practiceId, patientProtocol.id, patientProtocol.protocolDoseNumber, patientProtocol.Frequency, patientProtocol.ObTime);
    }

    void btnConfirmPalforzia_Clicked(System.Object sender, System.EventArgs e)
    {
        SetProtocolAPI(patientProtocol.practiceId, patientProtocol.id, patientProtocol.protocolDoseNumber, patientProtocol.Frequency, patientProtocol.ObTime);
    }

    void btnChangeDose_Clicked(System.Object sender, System.EventArgs e)
    {
        // Shows the full-screen dose list and rebuilds it from patientDosageList.
        stk_ProtocolDoseList.IsVisible = true;
        PalforziaProtocol_AllDoseList();

    }
    void CancelDoseList_Clicked(System.Object sender, System.EventArgs e)
    {
        stk_ProtocolDoseList.IsVisible = false;
        // Cancelling drops any tick, so the redraw keeps the protocol's existing dose.
        selectedRadioButton = 0;
        PalforziaProtocolSetList();
    }
    void btnSelectDoseConfirm_Clicked(System.Object sender, System.EventArgs e)
    {
        stk_ProtocolDoseList.IsVisible = false;
        // The tick kept in selectedRadioButton is applied by PalforziaProtocolSetList, which also
        // redraws the panel.
        stk_DoseList.Children.Clear();
        PalforziaProtocolSetList();
    }

}
