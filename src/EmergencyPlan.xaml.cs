/*
 * Lets a user choose one dose for each emergency-medication category for a patient, and posts
 * those choices to the server. The constructor calls GetPracticeAPI, which reads the patient's
 * practice id. If the practice-info key is present it loads the saved plan with GetEmergencyAPI
 * first; otherwise it goes straight to BindEmergencyList, which fetches the categories and has
 * EmergencyList build one dropdown per category. Choices live in SetLst, one entry per category
 * id, updated by EmergPlan_ItemSelected, and btnSave_Clicked hands them to SetEmergencyAPI only
 * when there are as many entries as categories. The list, saved-plan and save requests react to an
 * "Unauthorized" message by calling refreshTokenApi. All the async void methods share practiceId,
 * the only-selection flag, AllEmergPlanList and SetLst.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Devices;

namespace ElnoLin;

public partial class EmergencyPlan : ContentPage
{
    /// <summary>
    /// Each request method assigns a new HttpClient here, so the bearer header on it belongs to the
    /// most recent call only.
    /// </summary>
    HttpClient _client;
    /// <summary>
    /// Stays empty until GetPracticeAPI reads it. It is appended to the list and saved-plan URLs,
    /// and both btnSave_Clicked and SetEmergencyAPI refuse to save while it is empty.
    /// </summary>
    string practiceId = "";
    /// <summary>
    /// Holds the server value as text. SetEmergencyAPI lower-cases it and compares it with "true"
    /// to choose which success message to show.
    /// </summary>
    string isPalforziaOnlySelection = "";
    /// <summary>
    /// When true, EmergencyList shows an instruction alert every time it rebuilds the dropdowns,
    /// including rebuilds after a token refresh.
    /// </summary>
    bool OpenPopup;
    /// <summary>
    /// Each URL is the base address plus a route. The save URL gets the patient id appended at call
    /// time.
    /// </summary>
    string SetEmergencyPlanURL = GlobalVariables.basicURL + "patient/set-emergency-plan/";
    /// <summary>
    /// Completed at call time as patient id, then "/", then practiceId.
    /// </summary>
    string GetEmergencyPlanURL = GlobalVariables.basicURL + "patient/get-emergency-plan/";
    /// <summary>
    /// Completed at call time with practiceId, so it ends at the bare route when no practice was
    /// found.
    /// </summary>
    string ListEmergencyPlanURL = GlobalVariables.basicURL + "emergency-plan/list/";
    string GetPracticeURL = GlobalVariables.basicURL + "patient/get-assigned-practice/";
    /// <summary>
    /// Categories from the latest list response, each holding its doses. EmergencyList reads it,
    /// and btnSave_Clicked compares its count with SetLst.
    /// </summary>
    List<EmergencyMedMain> AllEmergPlanList = new List<EmergencyMedMain>();
    /// <summary>
    /// Selected dose per category, keyed by category id. GetEmergencyAPI fills it from the saved
    /// plan and EmergPlan_ItemSelected updates it on taps.
    /// </summary>
    List<EmergencySelected> SetLst = new List<EmergencySelected>();
    Patient patientSelected = new Patient();
    /// <summary>
    /// Sizes the layout for the device, then starts the load chain. The save button starts disabled
    /// until a dose is picked or EmergencyList finds no saved choices.
    /// </summary>
    public EmergencyPlan(Patient patientSelect, bool OpenPopup1)
    {
        InitializeComponent();
        toolbarEmergencyPlan.Margin = Utils.backImgMargine();
        OpenPopup = OpenPopup1;
        stk_Loader.IsVisible = false;
        patientSelected = patientSelect;
        LblPatientName.Text = "For " + patientSelected.Name;
        var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
        // Height in device-independent units is the pixel height divided by density. For example,
        // 2400 px at density 3 gives 800, which is not below 800, so on an iOS phone BoxFirst
        // keeps its XAML height.
        var height = mainDisplayInfo.Height / mainDisplayInfo.Density;
        // The loader overlay is made as tall as the screen so it covers the whole page.
        stk_Loader.HeightRequest = height;
        if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
        {
            stkList.WidthRequest = 600;
        }
        else
        {
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                BoxFirst.HeightRequest = 15;

            }
            else
            {
                if (height < 800)
                {
                    BoxFirst.HeightRequest = 15;
                }
            }
            stkList.WidthRequest = 320;
        }
        btnSave.IsEnabled = false;
        // GetPracticeAPI is async void, so the constructor returns before any data arrives and
        // loading continues in its continuations.
        GetPracticeAPI();
    }
    #region controls     
    #region BindList    
    /// <summary>
    /// Shows the loader and fetches the categories for practiceId. It turns each "data" item and
    /// its "dosage" array into EmergencyMedMain and EmergencyDosage objects. EmergencyList runs
    /// after the success, error and exception paths alike, so the controls always reflect whatever
    /// AllEmergPlanList holds at that point.
    /// </summary>
    async void BindEmergencyList()
    {
        stk_Loader.IsVisible = true;
        // Cleared first so categories from an earlier load are not kept beside the new ones.
        AllEmergPlanList = new List<EmergencyMedMain>();
        try
        {
            // Preference key names are themselves passed through Cryptography.Encryption, so every
            // lookup must encrypt the same literal name.
            bool isDataAvailable = Preferences.ContainsKey(Cryptography.Encryption("accessToken"));
            if (isDataAvailable)
            {
                _client = new HttpClient();
                // string.Format changes the text only if it contains format items. Here the URI is
                // the list route followed directly by practiceId.
                Uri uri = new Uri(string.Format(ListEmergencyPlanURL + practiceId, string.Empty));
                string accessToken = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), null).ToString());

                _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                HttpResponseMessage response = await _client.GetAsync(uri);
                // The body is deserialized, turned back into a string and parsed as a JObject so
                // fields can be read by key. A body that is not JSON throws here and goes to the
                // catch.
                var result = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
                Console.WriteLine(result);
                JObject joResponse = JObject.Parse(result.ToString());
                // The body is parsed before the status check so that the success and error
                // branches read the same JObject.
                if (response.IsSuccessStatusCode)
                {
                    int total = (int)joResponse["total"];
                    int limit = (int)joResponse["limit"];
                    int from = (int)joResponse["from"];
                    int to = (int)joResponse["to"];
                    var currentPage = joResponse["currentPage"].ToString();
                    var nextPage = joResponse["nextPage"].ToString();

                    // Each array item is a category with its own "dosage" array. A missing key
                    // throws, and the catch reports the exception message.
                    JArray resultArray = (JArray)joResponse["data"];
                    Int32 ucount = 0;
                    foreach (JObject category in resultArray)
                    {
                        List<EmergencyDosage> EmergencyDosageList = new List<EmergencyDosage>();
                        JArray dosageArray = (JArray)category["dosage"];
                        // The counter restarts at zero for each category, so a dose's icount is
                        // its position inside its own category; the third dose of any category
                        // gets "2".
                        Int32 inecount = 0;
                        foreach (JObject dose in dosageArray)
                        {
                            EmergencyDosageList.Add(new EmergencyDosage
                            {
                                icount = inecount.ToString(),
                                Name = dose["name"].ToString(),
                                id = dose["id"].ToString(),
                                isActive = dose["isActive"].ToString(),
                                emergencyPlanId = dose["emergencyPlanId"].ToString(),
                                createdAt = dose["createdAt"].ToString(),
                                updatedAt = dose["updatedAt"].ToString(),
                            });
                            inecount++;
                        }
                        // ucount gives each category its position in the response as text,
                        // starting at "0".
                        AllEmergPlanList.Add(new EmergencyMedMain
                        {
                            icount = ucount.ToString(),
                            Name = category["name"].ToString(),
                            id = category["id"].ToString(),
                            isActive = category["isActive"].ToString(),
                            dosage = EmergencyDosageList,
                            createdAt = category["createdAt"].ToString(),
                            updatedAt = category["updatedAt"].ToString(),
                        });
                        ucount++;

                    }
                }
                else
                {
                    // Error bodies carry either an "errors" array, where each item has a
                    // "message", or a single top-level "message".
                    stk_Loader.IsVisible = false;
                    JArray resultArray = (JArray)joResponse["errors"];
                    if (resultArray != null)
                    {
                        foreach (JToken req in resultArray)
                        {
                            var eroormssg = ((JObject)req)["message"].ToString();
                            // When the message mentions an endpoint or a timeout, the generic error
                            // message is shown instead of its raw text.
                            if (eroormssg.Contains("Endpoint") || eroormssg.Contains("timed out"))
                            {
                                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
                            }
                            else
                                await DisplayAlert(GlobalVariables.ElnoLin, eroormssg, "OK");
                        }
                    }
                    else
                    {
                        var req = joResponse["message"].ToString();
                        if (req.Contains("Unauthorized"))
                        {
                            // refreshTokenApi is called without await, so the loader is hidden
                            // again at once. If the refresh succeeds, it calls BindEmergencyList
                            // again by itself.
                            stk_Loader.IsVisible = true;
                            refreshTokenApi();
                            stk_Loader.IsVisible = false;
                        }
                        else
                            await DisplayAlert(GlobalVariables.ElnoLin, req, "OK");
                    }
                }
            }
            else
            {
                // With no stored access token, refreshTokenApi reads a null preference and its
                // ToString throws inside that method's try, so this path ends in the reset and
                // sign-in branch.
                stk_Loader.IsVisible = true;
                refreshTokenApi();
                stk_Loader.IsVisible = false;
            }
        }
        catch (Exception ex)
        {
            // Exceptions are sorted by message text: endpoint or timeout messages show the generic
            // error, host-resolution failures show the connection message, and anything else shows
            // the raw message.
            var eroormssg = ex.Message;
            stk_Loader.IsVisible = false;
            if (eroormssg.Contains("Endpoint") || eroormssg.Contains("timed out"))
            {
                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
            }
            else if (eroormssg.Contains("resolve host"))
            {
                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.InternetErrorMsg, "OK");
            }
            else
                await DisplayAlert(GlobalVariables.ElnoLin, eroormssg, "OK");
        }
        // Reached after every branch above, so the controls are rebuilt even when the request
        // failed.
        EmergencyList();
        stk_Loader.IsVisible = false;
    }
    /// <summary>
    /// Exchanges the stored refresh token for new tokens and saves both encrypted. On success it
    /// reloads the categories. On any failure it resets stored values and shows sign-in. It
    /// returns whether the renewal succeeded.
    /// </summary>
    async Task<bool> refreshTokenApi()
    {
        try
        {
            _client = new HttpClient();
            // The refresh call sends the current access token as the bearer and the refresh token
            // in a JSON body under "refreshToken".
            Uri uri = new Uri(string.Format(GlobalVariables.basicURL + "user/refresh-access-token", string.Empty));
            string accessToken = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), null).ToString());

            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            var content = new StringContent(JsonConvert.SerializeObject(new Dictionary<string, string> { { "refreshToken", Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("refreshToken"), null).ToString()) } }), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await _client.PostAsync(uri, content);
            var result = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
            JObject joResponse = JObject.Parse(result.ToString());
            if (response.IsSuccessStatusCode)
            {
                // Both new tokens are stored encrypted under encrypted key names, the same way
                // every request reads them back.
                Preferences.Set(Cryptography.Encryption("accessToken"), Cryptography.Encryption(joResponse["accessToken"].ToString()));
                Preferences.Set(Cryptography.Encryption("refreshToken"), Cryptography.Encryption(joResponse["refreshToken"].ToString()));

                // BindEmergencyList is async void and not awaited, so true is returned before the
                // categories have reloaded.
                BindEmergencyList();
                return true;
            }
            else
            {
                // Stored values are cleared through the refreshToken helper. On Android SignIn
                // replaces the main page; on other platforms it is pushed modally over the current
                // page.
                refreshToken refreshToken1 = new refreshToken();
                refreshToken1.saveKeyValues_Reset();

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

            // An exception anywhere in the refresh, including a missing stored token, ends the
            // same way as a failed response.
            refreshToken refreshToken1 = new refreshToken();
            refreshToken1.saveKeyValues_Reset();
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
        // Reached only after one of the two failure paths, because success has already returned
        // true.
        return false;
    }
    /// <summary>
    /// For each category this adds a title, a tappable "Select One" field with an arrow, and a
    /// hidden dose list, in place of the controls built before. It also restores any choice
    /// already loaded into SetLst.
    /// </summary>
    private void EmergencyList()
    {
        // Cleared so that a rebuild, for example after a token refresh, does not add a second set
        // of controls.
        stkList.Children.Clear();

        for (int i = 0; i < AllEmergPlanList.Count; i++)
        {
            // category is declared inside the loop body, so each tap and selection handler below
            // captures its own category, not the last one.
            EmergencyMedMain category = AllEmergPlanList[i];

            #region Main
            Label titleLbl = new Label();
            titleLbl.Text = category.Name;
            titleLbl.HeightRequest = 20;
            titleLbl.FontAttributes = FontAttributes.Bold;
            titleLbl.Margin = new Thickness(0, 5, 0, 4);
            // Each category adds, in order, a bold title, a stack holding the bordered "Select
            // One" row and the hidden dose list, and a 10-unit spacer.
            StackLayout MasterGrid = new StackLayout();
            MasterGrid.Padding = 0;
            MasterGrid.HorizontalOptions = LayoutOptions.FillAndExpand;

            CustomFrame OutBorder = new CustomFrame();

            OutBorder.CornerRadius = 10;
            OutBorder.Padding = 3;
            OutBorder.BackgroundColor = Colors.White;

            StackLayout InBorderGrid = new StackLayout();
            InBorderGrid.Spacing = 0;
            InBorderGrid.Padding = 0;

            InBorderGrid.Orientation = StackOrientation.Horizontal;
            InBorderGrid.BackgroundColor = Colors.White;
            #region ddl button
            Label ddlBtn = new Label();
            ddlBtn.TextTransform = TextTransform.None;
            ddlBtn.BackgroundColor = Colors.White;

            ddlBtn.Padding = new Thickness(5, 0, 0, 0);
            ddlBtn.WidthRequest = 255;
            ddlBtn.VerticalOptions = LayoutOptions.CenterAndExpand;
            ddlBtn.VerticalTextAlignment = TextAlignment.Center;
            ddlBtn.HorizontalOptions = LayoutOptions.StartAndExpand;
            ddlBtn.Text = "Select One";
            ddlBtn.TextColor = Colors.Black;
            Image imgArrow = new Image();
            imgArrow.Margin = new Thickness(0, 0, 10, 0);
            imgArrow.VerticalOptions = LayoutOptions.CenterAndExpand;
            imgArrow.HorizontalOptions = LayoutOptions.EndAndExpand;
            imgArrow.WidthRequest = 20;
            imgArrow.HeightRequest = 50;
            imgArrow.Aspect = Aspect.AspectFit;
            imgArrow.Source = "drop_down.png";
            #endregion ddl button

            #region Scroll List
            ScrollView Scroll_lstView = new ScrollView();
            Scroll_lstView.IsVisible = false;
            CustomFrame frameList = new CustomFrame();

            frameList.CornerRadius = 10;
            frameList.Padding = 5;
            frameList.BackgroundColor = Colors.White;


            ListView listView = new ListView();
            listView.HeightRequest = 100;
            // The list binds directly to the category's own dosage list, so its items are
            // EmergencyDosage objects and cells show their Name.
            listView.ItemsSource = category.dosage;
            listView.SelectedItem = new Binding("id");
            listView.IsVisible = false;
            listView.BackgroundColor = Colors.White;
            DataTemplate dataTemplate = new DataTemplate(() =>
            {
                Label lblName = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    Padding = new Thickness(15, 0, 0, 0),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.WordWrap,
                    FontSize = 12,
                    TextColor = Colors.Black,
                };
                lblName.SetBinding(Label.TextProperty, "Name");
                Grid cellGrid = new Grid();
                cellGrid.Children.Add(lblName);
                return new ViewCell { View = cellGrid };
            });
            listView.ItemTemplate = dataTemplate;


            TapGestureRecognizer EmergSlt_Ger = new TapGestureRecognizer();
            // The list toggles only when the category has doses. Opening sets the frame to 150 for
            // two or more doses and 100 for one; closing sets it back to 50.
            EmergSlt_Ger.Tapped += (s, e) =>
            {
                if (category.dosage.Count > 0)
                {
                    if (listView.IsVisible)
                    {
                        listView.IsVisible = false;
                        Scroll_lstView.IsVisible = false;
                        imgArrow.Source = "drop_down.png";
                        frameList.HeightRequest = 50;
                    }
                    else
                    {
                        listView.IsVisible = true;
                        Scroll_lstView.IsVisible = true;
                        imgArrow.Source = "drop_down_up.png";
                        if (category.dosage.Count > 1)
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
            // The same recognizer is attached to the row, the arrow and the label, so a tap on any
            // of them toggles the list.
            InBorderGrid.GestureRecognizers.Add(EmergSlt_Ger);
            imgArrow.GestureRecognizers.Add(EmergSlt_Ger);
            ddlBtn.GestureRecognizers.Add(EmergSlt_Ger);
            InBorderGrid.Children.Add(ddlBtn);
            InBorderGrid.Children.Add(imgArrow);


            OutBorder.Content = InBorderGrid;
            MasterGrid.Children.Add(OutBorder);


            #region listview events
            // A pick records the dose id against this category's id, enables save, shows the dose
            // name in the field, and then closes the list and resets the arrow and frame height.
            listView.ItemSelected += (s, e) =>
            {
                var item = (ListView)s;
                if (item.SelectedItem != null)
                {
                    // A selected item that is not an EmergencyDosage puts the field back to
                    // "Select One" and is not recorded.
                    if (item.SelectedItem.GetType() == typeof(EmergencyDosage))
                    {
                        EmergencyDosage listMedSlt = (EmergencyDosage)item.SelectedItem;
                        EmergPlan_ItemSelected(listMedSlt.id, category.id);
                        btnSave.IsEnabled = true;

                        ddlBtn.Text = listMedSlt.Name;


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
            #endregion
            frameList.Content = listView;
            Scroll_lstView.Content = frameList;
            MasterGrid.Children.Add(Scroll_lstView);
            #endregion

            BoxView space = new BoxView();
            space.HeightRequest = 10;

            stkList.Children.Add(titleLbl);
            stkList.Children.Add(MasterGrid);
            stkList.Children.Add(space);


            // Restores a saved choice by finding the first SetLst entry for this category, then
            // the dose with the same id. The field shows that dose's name and it becomes the
            // list's selected item.
            if (SetLst.Count > 0)
            {
                for (int j = 0; j < SetLst.Count; j++)
                {
                    var setEmerg = SetLst[j];
                    if (setEmerg.emergencyPlanId == category.id)
                    {
                        for (int k = 0; k < category.dosage.Count; k++)
                        {
                            var emergDoage = category.dosage[k];
                            if (emergDoage.id == setEmerg.doseid)
                            {
                                ddlBtn.Text = emergDoage.Name;
                                // Setting SelectedItem raises ItemSelected, which calls
                                // EmergPlan_ItemSelected with the same ids and enables the save
                                // button.
                                listView.SelectedItem = emergDoage;
                                break;
                            }

                        }
                        // Only the first SetLst entry that matches this category is used.
                        break;
                    }
                }
                // Runs after any restore has enabled the button through ItemSelected, so the page
                // opens with save disabled when saved choices exist and enabled when there are
                // none.
                btnSave.IsEnabled = false;
            }
            else
            {
                btnSave.IsEnabled = true;
            }



            #endregion
        }
        // A trailing spacer below the last category: 5 units on Android and 20 elsewhere.
        BoxView lastspace = new BoxView();
        if (DeviceInfo.Platform == DevicePlatform.Android)
        {
            lastspace.HeightRequest = 5;
        }
        else
        {
            lastspace.HeightRequest = 20;
        }
        stkList.Children.Add(lastspace);
        if (OpenPopup == true)
        {
            string msgAlrt = "Please select the emergency medications prescribed for you by your allergist. You may not have a medication from every category, but you must have access to injectable epinephrine.";
            // The alert is not awaited, so it appears over the freshly built list without blocking
            // the method.
            DisplayAlert(GlobalVariables.ElnoLin, msgAlrt, "OK");
        }
    }
    #endregion BindList

    #region Get Emergency Plan
    /// <summary>
    /// Loads the patient's saved plan for practiceId and appends each pair to SetLst. It then
    /// reloads the categories so that EmergencyList can show the saved choices.
    /// </summary>
    async void GetEmergencyAPI()
    {
        try
        {
            stk_Loader.IsVisible = true;
            _client = new HttpClient();
            Uri uri = new Uri(string.Format(GetEmergencyPlanURL + patientSelected.id + "/" + practiceId, string.Empty));
            string accessToken = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), null).ToString());
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            HttpResponseMessage response = await _client.GetAsync(uri);
            var result = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
            Console.WriteLine(result);
            JObject joResponse = JObject.Parse(result.ToString());
            if (response.IsSuccessStatusCode)
            {
                // Each saved item's "emergencyPlanId" and "emergencyPlanDoseId" become the
                // category id and dose id that EmergencyList matches against.
                JArray resultArray = (JArray)joResponse["patientEmergencyPlans"];
                Int32 ucount = 0;
                foreach (JObject req in resultArray)
                {

                    SetLst.Add(new EmergencySelected
                    {
                        emergencyPlanId = req["emergencyPlanId"].ToString(),
                        doseid = req["emergencyPlanDoseId"].ToString(),
                    });
                    ucount++;

                }
                stk_Loader.IsVisible = false;
                AllEmergPlanList = new List<EmergencyMedMain>();
                BindEmergencyList();
            }
            else
            {
                stk_Loader.IsVisible = false;
                JArray resultArray = (JArray)joResponse["errors"];
                if (resultArray != null)
                {
                    foreach (JObject req in resultArray)
                    {
                        await DisplayAlert(GlobalVariables.ElnoLin, req["message"].ToString(), "OK");

                    }
                }
                else
                {
                    var req = joResponse["message"].ToString();
                    if (req.Contains("Unauthorized"))
                    {
                        stk_Loader.IsVisible = true;
                        // The refresh is not awaited, and the generic error alert is shown
                        // whatever its outcome.
                        refreshTokenApi();
                        await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
                        stk_Loader.IsVisible = false;
                    }
                    else
                        await DisplayAlert(GlobalVariables.ElnoLin, req, "OK");
                }
            }

        }
        catch (Exception ex)
        {
            var eroormssg = ex.Message;
            stk_Loader.IsVisible = false;
            // Only messages that mention an endpoint get the generic error here; any other
            // exception text is shown as it is.
            if (eroormssg.Contains("Endpoint"))
            {
                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
            }
            else
                await DisplayAlert(GlobalVariables.ElnoLin, eroormssg, "OK");
        }
    }
    #endregion Get Emergency Plan

    #region Get Preferred Practice
    /// <summary>
    /// Reads the practice assigned to the patient and chooses how loading continues. Every path,
    /// including failure and exception, ends by building the category list in some form.
    /// </summary>
    async void GetPracticeAPI()
    {
        try
        {
            stk_Loader.IsVisible = true;
            _client = new HttpClient();
            Uri uri = new Uri(string.Format(GetPracticeURL + patientSelected.id, string.Empty));
            string accessToken = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), null).ToString());

            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            HttpResponseMessage response = await _client.GetAsync(uri);
            var result = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
            Console.WriteLine(result);
            JObject joResponse = JObject.Parse(result.ToString());
            if (response.IsSuccessStatusCode)
            {
                stk_Loader.IsVisible = false;
                // Practice-info sets practiceId and the flag, then loads saved choices before the
                // categories. Switch-info sets the same fields but loads only the categories, so
                // no saved choices are restored. With neither key, the categories load with
                // practiceId still empty.
                if (joResponse.ContainsKey("patientPracticeInfo"))
                {
                    JObject c = (JObject)joResponse["patientPracticeInfo"];
                    practiceId = c["practiceId"].ToString();
                    isPalforziaOnlySelection = c["isPalforziaOnlySelection"].ToString();
                    GetEmergencyAPI();
                }
                else if (joResponse.ContainsKey("patientPracticeSwitchInfo"))
                {
                    JObject c = (JObject)joResponse["patientPracticeSwitchInfo"];
                    practiceId = c["practiceId"].ToString();
                    isPalforziaOnlySelection = c["isPalforziaOnlySelection"].ToString();
                    AllEmergPlanList = new List<EmergencyMedMain>();
                    BindEmergencyList();
                }
                else
                {
                    AllEmergPlanList = new List<EmergencyMedMain>();
                    BindEmergencyList();

                }
            }
            else
            {
                // A failed response still loads the list, using whatever practiceId holds, which
                // is empty on a first load.
                AllEmergPlanList = new List<EmergencyMedMain>();
                BindEmergencyList();
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            AllEmergPlanList = new List<EmergencyMedMain>();
            BindEmergencyList();
        }
        stk_Loader.IsVisible = false;
    }
    #endregion  Get Preferred Practice


    #region EmergPlan_ItemSelected
    /// <summary>
    /// Inserts or updates a choice by category id. Every existing entry for that category gets the
    /// new dose; otherwise a new entry is appended. For example, [{A,d1}] with d2 picked in A
    /// becomes [{A,d2}], and picking e1 in B then gives [{A,d2},{B,e1}].
    /// </summary>
    void EmergPlan_ItemSelected(string doseid, string emergencyPlanId)
    {
        stk_Loader.IsVisible = true;
        Boolean isdouble = false;
        for (int k = 0; k < SetLst.Count; k++)
        {
            if (SetLst[k].emergencyPlanId == emergencyPlanId)
            {
                isdouble = true;
                SetLst[k].doseid = doseid;
            }
        }
        if (!isdouble)
        {
            SetLst.Add(new EmergencySelected
            {
                doseid = doseid,
                emergencyPlanId = emergencyPlanId,
            });
        }
        stk_Loader.IsVisible = false;
    }
    #endregion EmergPlan_ItemSelected
    #endregion

    #region event

    void MenuItem_Select(object sender, EventArgs e)
    {
    }
    /// <summary>
    /// Sends the hardware back button through the same save prompt. Returning true stops the
    /// default navigation.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        BackBt_Clicked(new object(), new EventArgs());
        return true;
    }
    /// <summary>
    /// The prompt appears only when save is enabled and choices exist. "Yes" saves, and the save
    /// navigates on success; "Cancel" stays on the page; any other answer leaves without saving.
    /// </summary>
    async void BackBt_Clicked(object sender, EventArgs e)
    {
        if (btnSave.IsEnabled == true)
        {
            if (SetLst.Count > 0)
            {

                var action = await DisplayActionSheet("Do you want to save changes?", "Cancel", null, "Yes", "No");

                if (action == "Yes")
                {
                    btnSave_Clicked(new object(), new EventArgs());

                }
                else if (action == "Cancel")
                {

                }
                else
                {
                    BackBt();
                }
            }
            else
            {
                BackBt();
            }
        }
        else
        {
            BackBt();
        }

    }
    /// <summary>
    /// Pops back to the PatientDashboard in the navigation stack through NavigationHelper.
    /// </summary>
    async void BackBt()
    {
        if (DeviceInfo.Platform == DevicePlatform.Android)
        {
            await NavigationHelper.PopToSpecificPage<PatientDashboard>(Application.Current.MainPage.Navigation);

        }
        else
        {
            await NavigationHelper.PopToSpecificPage<PatientDashboard>(Application.Current.MainPage.Navigation);
        }
    }

    /// <summary>
    /// Sends the choices only when practiceId is set and SetLst has exactly as many entries as
    /// there are categories. The check compares counts, not ids.
    /// </summary>
    async void btnSave_Clicked(object sender, EventArgs e)
    {

        if (string.IsNullOrEmpty(practiceId))
        {
            await DisplayAlert(GlobalVariables.ElnoLin, "Please select a Practice first.", "OK");
            return;
        }
        string eId = "";
        string dId = "";
        if (SetLst.Count > 0)
        {
            if (SetLst.Count == AllEmergPlanList.Count)
            {
                List<Dictionary<string, string>> emgList = new List<Dictionary<string, string>>();
                // Each entry becomes a dictionary with "emergencyPlanId" and
                // "emergencyPlanDoseId", in SetLst order. The request goes out once, when the last
                // entry is added; with three entries, i=0 and i=1 only add, and i=2 adds and sends
                // all three.
                for (int i = 0; i < SetLst.Count; i++)
                {
                    int ucount = i + 1;
                    if (SetLst.Count == ucount)
                    {
                        var setEmerg = SetLst[i];
                        eId = setEmerg.emergencyPlanId;
                        dId = setEmerg.doseid;
                        var dict = new Dictionary<string, string>();
                        dict["emergencyPlanId"] = eId;
                        dict["emergencyPlanDoseId"] = dId;
                        emgList.Add(dict);
                        SetEmergencyAPI(practiceId, emgList);
                    }
                    else
                    {
                        var setEmerg = SetLst[i];
                        eId = setEmerg.emergencyPlanId;
                        dId = setEmerg.doseid;
                        var dict = new Dictionary<string, string>();
                        dict["emergencyPlanId"] = eId;
                        dict["emergencyPlanDoseId"] = dId;
                        emgList.Add(dict);
                    }
                }
            }
            else
            {
                await DisplayAlert(GlobalVariables.ElnoLin, "Please select a choice for each category, even if only to choose 'NONE'.", "OK");
            }
        }
        else
        {
            await DisplayAlert(GlobalVariables.ElnoLin, "Please select a choice for each category, even if only to choose 'NONE'.", "OK");
        }
    }
    #region Save Emergency Plan Api
    /// <summary>
    /// Posts practiceId, the list of category and dose pairs, and a "sendVia" value of "mobile" to
    /// the save URL for the patient. On success it shows a message chosen by the flag and opens a
    /// new PatientDashboard modally. retry limits token renewal to one extra attempt.
    /// </summary>
    async void SetEmergencyAPI(string practiceId, List<Dictionary<string, string>> emgList, bool retry = true)
    {
        if (string.IsNullOrEmpty(practiceId))
        {
            await DisplayAlert(GlobalVariables.ElnoLin, "Please select your preferrence in practice page.", "OK");
            return;
        }
        string str = "";
        try
        {
            stk_Loader.IsVisible = true;
            _client = new HttpClient();
            Uri uri = new Uri(string.Format(SetEmergencyPlanURL + patientSelected.id, string.Empty));
            string accessToken = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), null).ToString());
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            var content = new StringContent(JsonConvert.SerializeObject(new Dictionary<string, object> { { "practiceId", practiceId }, { "emergencyPlan", emgList }, { "sendVia", "mobile" } }), Encoding.UTF8, "application/json");


            HttpResponseMessage response = await _client.PostAsync(uri, content);
            var result = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
            Console.WriteLine(result);
            JObject joResponse = JObject.Parse(result.ToString());
            if (response.IsSuccessStatusCode)
            {
                var c = (JObject)joResponse["patientEmergencyPlan"];

                var message = joResponse["message"].ToString();
                stk_Loader.IsVisible = false;
                // When the flag is "true" the plan counts as saved; otherwise the message says it
                // was sent to the allergist for approval.
                if (isPalforziaOnlySelection.ToLower() == "true")
                {
                    var message1 = "Your emergency plan has been saved successfully.";
                    await DisplayAlert(GlobalVariables.ElnoLin, message1, "OK");
                }
                else
                {
                    var msg = "The selected emergency plan has been sent to your allergist for approval. You will receive a notification upon review.";
                    await DisplayAlert(GlobalVariables.ElnoLin, msg, "OK");
                }
                PatientDashboard patientDashboard = new PatientDashboard(false,"0","0");
                patientDashboard.PatientId1 = patientSelected.id;
                // On Android the dashboard gets the patient id as its third constructor argument.
                // Elsewhere it gets "0" and the id is set through PatientId1.
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    await Application.Current.MainPage.Navigation.PushModalAsync(new PatientDashboard(false,"0",patientSelected.id));
                }
                else
                {
                    await this.Navigation.PushModalAsync(patientDashboard);
                }
                // Returns so the error handling below runs only for a failed status.
                return;
            }
            else
            {
                stk_Loader.IsVisible = false;
            }
            // This error handling runs after a failure. Alerts come from "errors" if present,
            // otherwise from "message", unless the message says Unauthorized.
            str = "Error";
            JArray resultArray = (JArray)joResponse["errors"];
            if (resultArray != null)
            {
                foreach (JObject req in resultArray)
                {
                    str = req["message"].ToString();

                    if (str.Contains("Endpoint") || str.Contains("timed out"))
                    {
                        str = "Endpoint";
                        await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
                    }
                    else
                        await DisplayAlert(GlobalVariables.ElnoLin, str, "OK");

                }
            }
            else
            {
                str = joResponse["message"].ToString();

                if (str.Contains("Unauthorized"))
                {
                    stk_Loader.IsVisible = true;
                    str = "Unauthorized";
                    // An unauthorized save starts a token refresh, and a successful refresh
                    // reloads the categories. The save is then sent once more.
                    bool renewed = retry && await refreshTokenApi();
                    stk_Loader.IsVisible = false;
                    if (renewed)
                    {
                        // The retry passes false, so if this second attempt is also unauthorized
                        // it neither refreshes again nor shows an alert.
                        SetEmergencyAPI(practiceId, emgList, false);
                    }
                }
                else
                {
                    stk_Loader.IsVisible = false;
                    await DisplayAlert(GlobalVariables.ElnoLin, str, "OK");
                }

            }



        }
        catch (Exception ex)
        {
            str = ex.Message;
            stk_Loader.IsVisible = false;
            // Same message-text sorting as in BindEmergencyList: endpoint or timeout, then host
            // resolution, then the raw message.
            if (str.Contains("Endpoint") || str.Contains("timed out"))
            {
                str = "Endpoint";
                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
            }
            else if (str.Contains("resolve host"))
            {
                str = "resolve host";
                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.InternetErrorMsg, "OK");
            }
            else
                await DisplayAlert(GlobalVariables.ElnoLin, str, "OK");
        }
    }

    /// <summary>
    /// Unsubscribes itself before popping, so the ModalPopping event raised by its own pop does not
    /// run it again.
    /// </summary>
    private void HandleModalPoppingEme(object sender, ModalPoppingEventArgs e)
    {
        Application.Current.ModalPopping -= HandleModalPoppingEme;
        Application.Current.MainPage.Navigation.PopModalAsync();
    }
    #endregion Save Emergency Plan Api


    #endregion

    #region Poco
    /// <summary>
    /// One category from the list response. icount is its position in the response, and dosage
    /// holds its doses in response order.
    /// </summary>
    public class EmergencyMedMain
    {
        public string icount { get; set; }
        public string id { get; set; }
        public string Name { get; set; }
        public string isActive { get; set; }
        public List<EmergencyDosage> dosage { get; set; }
        public string createdAt { get; set; }
        public string updatedAt { get; set; }
    }
    /// <summary>
    /// One dose in a category. emergencyPlanId comes from the server, id is matched against saved
    /// choices, and Name is what the list cells and the field display.
    /// </summary>
    public class EmergencyDosage
    {
        public string icount { get; set; }
        public string id { get; set; }
        public string emergencyPlanId { get; set; }
        public string Title { get; set; }
        public string Name { get; set; }
        public string Amount { get; set; }
        public string typeGrm { get; set; }
        public string MainMed { get; set; }
        public string isActive { get; set; }
        public string createdAt { get; set; }
        public string updatedAt { get; set; }
    }
    /// <summary>
    /// Pairs a list of doses with a single chosen dose.
    /// </summary>
    public class EmergencyMedModel
    {
        public List<EmergencyDosage> AllEmergencyDosages { get; set; }
        public EmergencyDosage SelectedEmergencyDosage { get; set; }
    }
    /// <summary>
    /// One chosen dose for one category, with both ids kept as strings and compared with ==.
    /// </summary>
    public class EmergencySelected
    {
        public string doseid { get; set; }
        public string emergencyPlanId { get; set; }

    }
    #endregion
}
