/*
 * Runs a pre-dose checklist for one patient. It fetches the patient's assigned practice, then that
 * practice's dosing conditions with their rules, and shows them as tappable check rows beside
 * three fixed readiness statements. Loading is a chain started from the constructor:
 * GetPracticeAPI sets practiceId, then BindDosePreQuest fills the fixed list and calls
 * BindDoseRule, which needs practiceId for its URL. Each row's checked state is held twice, in the
 * row image's file name and in the isCheck field of the matching list entry, and the tap handlers
 * keep both in step. The bottom buttons read the checked conditions, save them to shared state,
 * and then either warn the user or open the dose log.
 */
using System.Net.Http.Headers;
using System.Text;
using Mopups.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ElnoLin.StateManagement;

namespace ElnoLin;

public partial class PreDoseQuestions : ContentPage
{
    /// <summary>
    /// Replaced by a new client before each request, so each call carries the bearer token read
    /// just before it.
    /// </summary>
    HttpClient _client;
    /// <summary>
    /// Dosing conditions from the server, one per check row. BindDoseRule rebuilds this list, and
    /// the row tap handlers replace entries at their iCount index.
    /// </summary>
    List<PreDoseModel> preDoseModel_BadHealth = new List<PreDoseModel>();
    /// <summary>
    /// The three fixed readiness statements. All of them must be checked before the dark button and
    /// border are shown.
    /// </summary>
    List<PreDoseModel> preDoseModel_GoodHealth = new List<PreDoseModel>();
    Patient patientSelected = new Patient();
    string nxtpage = "";
    string practiceId = "";
    /// <summary>
    /// The patient id is appended to this URL. The response gives the practice id that
    /// ListDoseRuleURL needs.
    /// </summary>
    string GetPracticeURL = GlobalVariables.basicURL+"patient/get-assigned-practice/";
    /// <summary>
    /// The practice id is appended here. If the practice lookup failed, practiceId is empty and
    /// nothing is appended.
    /// </summary>
    string ListDoseRuleURL = GlobalVariables.basicURL + "dosing-rule/get-dosing-condition-rule-list/";

    public PreDoseQuestions(Patient patientSelect)
	{
		InitializeComponent();
		
        toolbarPredoseQues.Margin = Utils.backImgMargine();
        
        patientSelected = patientSelect;
        lbl.Text = "For " + patientSelect.Name;
        var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
        // The raw display size is in pixels, so dividing by density gives device-independent
        // units. For example, a 2400 px tall screen at density 3.0 makes the loader 800 high,
        // which covers the page.
        stk_Loader.HeightRequest = mainDisplayInfo.Height / mainDisplayInfo.Density;

        if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
        {
            // Star widths of 25/50/25 give the middle column half of the width on tablets, for
            // example 400 of 800 units.
            midcol1.Width = new GridLength(25, GridUnitType.Star);
            midcol2.Width = new GridLength(50, GridUnitType.Star);
            midcol3.Width = new GridLength(25, GridUnitType.Star);
         
        }

        preDoseModel_BadHealth.Clear();
        preDoseModel_GoodHealth.Clear();
        // Not awaited, so the constructor returns at once. Loading continues in the background and
        // ends with the rule list being drawn.
        GetPracticeAPI();
    }

    private async void GetPracticeAPI()
    {
        // Reset so that a failed lookup leaves an empty id rather than one from an earlier call.
        practiceId = "";
        try
        {
            stk_Loader.IsVisible = true;
            _client = new HttpClient();
            // string.Format has no placeholders to fill here, so the concatenated URL passes
            // through as is.
            var uri = new Uri(string.Format(GetPracticeURL + patientSelected.id, string.Empty));

            // Both the preference key and its value are stored encrypted. If no token is saved,
            // Get returns null and ToString throws, which lands in the catch below.
            string encrypt = Preferences.Get(Cryptography.Encryption("accessToken"),null).ToString();
            string myToken = Cryptography.Decryption(encrypt);

            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", myToken);
            var response = await _client.GetAsync(uri);


            // The body is parsed twice: once by JsonConvert, then by JObject.Parse on its string
            // form. A body that is not a JSON object makes JObject.Parse throw into the catch.
            var getPracticeobj = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
            Console.WriteLine(getPracticeobj);

            var json = JObject.Parse(getPracticeobj.ToString());
            if (response.IsSuccessStatusCode)
            {
                stk_Loader.IsVisible = false;

                // Without patientPracticeInfo in the reply, the practice id stays empty.
                if (json.ContainsKey("patientPracticeInfo"))
                {
                    JObject patientPracticeInfo = (JObject)json["patientPracticeInfo"];
                    practiceId = patientPracticeInfo["practiceId"].ToString();
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
        stk_Loader.IsVisible = false;

        // Runs whether or not the lookup succeeded, so the checklist is always drawn, even with no
        // practice id.
        BindDosePreQuest();
    }

    /// <summary>
    /// Exchanges the saved refresh token for a new access/refresh pair. Any non-success reply or
    /// exception clears the saved keys through saveKeyValues_Reset and sends the user to SignIn. On
    /// Android this replaces the main page; elsewhere SignIn is pushed as a modal.
    /// </summary>
    private async Task refreshTokenApi()
    {
        try
        {

            _client = new HttpClient();
            var uri = new Uri(string.Format(GlobalVariables.basicURL + "user/refresh-access-token", string.Empty));
            // The current access token still goes in the Authorization header, while the refresh
            // token travels in the JSON body.
            string encrypt = Preferences.Get(Cryptography.Encryption("accessToken"), null).ToString();
            string mytoken = Cryptography.Decryption(encrypt);
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", mytoken);

            var body = new Dictionary<string, string>()
            {
                { "refreshToken", Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("refreshToken"),null).ToString() )}

            };
            var contents = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

            var response = await _client.PostAsync(uri, contents);
            var getAccessTokenobj = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);

            var json = JObject.Parse(getAccessTokenobj.ToString());

            if (response.IsSuccessStatusCode)
            {
                // Both tokens are replaced, each with its key and value encrypted the same way
                // they are read back.
                Preferences.Set(Cryptography.Encryption("accessToken"), Cryptography.Encryption(json["accessToken"].ToString()));
                Preferences.Set(Cryptography.Encryption("refreshToken"), Cryptography.Encryption(json["refreshToken"].ToString()));
            }
            else
            {
                refreshToken reft = new refreshToken();
                reft.saveKeyValues_Reset();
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
            refreshToken reft = new refreshToken();
            reft.saveKeyValues_Reset();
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
    /// Fills the fixed list with ids 1 to 3 and an iCount equal to each entry's index. It then
    /// draws that list and starts loading the server-driven conditions.
    /// </summary>
    private void BindDosePreQuest()
	{
        string[] arr = { "I have eaten a healthy snack.", "I am well-rested and relaxed.", "I have my emergency medication." };

        preDoseModel_GoodHealth.Clear();
        for (int i = 0; i < arr.Length; i++)
        {
            preDoseModel_GoodHealth.Add(new PreDoseModel
            {
                iCount = i,
                id = i + 1,
                title = arr[i],
                isCheck = "uncheck.png",
            });
        }
        loadpreDose_GoodHealth();
        BindDoseRule();
    }

    /// <summary>
    /// Loads the practice's dosing conditions into check rows. A non-success reply shows each
    /// server error in its own alert. An Unauthorized message refreshes the token and calls this
    /// method again, and a missing access token only starts a refresh. Exceptions are mapped to the
    /// general, internet or raw message.
    /// </summary>
    private async void BindDoseRule()
    {
        // Cleared first so that a failed load leaves no rows from an earlier call in the list.
        preDoseModel_BadHealth.Clear();
        stk_Loader.IsVisible = true;
        try
        {
            var perf = Cryptography.Encryption("accessToken");
            if (Preferences.ContainsKey(perf))
            {
                _client = new HttpClient();
                var uri = new Uri(string.Format(ListDoseRuleURL + practiceId, string.Empty));

                string encrypt = Preferences.Get(perf, null).ToString();
                string myToken = Cryptography.Decryption(encrypt);

                _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", myToken);
                var response = await _client.GetAsync(uri);


                var getDoseRuleobj = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
                Console.WriteLine(getDoseRuleobj);

                if (response.IsSuccessStatusCode)
                {
                    // The success body is read as an array whose entries each hold a
                    // dosingCondition object and a selectedRules object.
                    JArray jarray = JArray.Parse(getDoseRuleobj.ToString());
                    int ccCount = 0;
                    preDoseModel_BadHealth = new List<PreDoseModel>();

                    foreach (JObject root in jarray)
                    {
                        JObject dosingCondition = (JObject)root["dosingCondition"];
                        JObject selectedRules = (JObject)root["selectedRules"];
                        // Each condition carries its selected rule's number and description, and
                        // CanIdose_Clicked decides the outcome from these.
                        preDoseModel_BadHealth.Add(new PreDoseModel
                        {
                            iCount = ccCount,
                            isCheck = "uncheck.png",
                            id = Convert.ToInt32(dosingCondition["id"]),
                            title = dosingCondition["conditionName"].ToString(),
                            ruleid = Convert.ToInt32(selectedRules["id"]),
                            ruleNumber = selectedRules["ruleNumber"].ToString(),
                            ruledescription = selectedRules["description"].ToString()
                        });
                        ccCount++;
                    }

                    // Display order for known conditions. Titles are compared exactly, including
                    // any trailing space.
                    var sortArry = new List<string>() { "Fever >/= 38 Degrees Celsius (100.4 Degrees Fahrenheit)",
                    "Active Asthma Symptoms",
                    "Vomiting and/or Diarrhea",
                    "Dental/Orthodontic Treatment (such as tooth extraction) or Other Mouth Injury",
                    "Starting Antibiotics for Respiratory Illness (e.g. chest infection), Tonsillitis, or Other Significant Infection ",
                    "Starting Antibiotics for Minor Infection (e.g. skin, nail, tooth, or eye infection) and Patient is Otherwise Well",
                    "Vaccination, but Otherwise Well",
                    "Upper Respiratory Infection (Cold) without Persistent Cough and Generally Well",
                    "Upper Respiratory Infection (Cold) with Persistent Cough or Generally Unwell "};


                    // IndexOf gives -1 for a title not in sortArry, so such titles come first.
                    // OrderBy is stable, so those titles keep server order among themselves.
                    // Example: server order [Vaccination, X, Active Asthma] becomes [X, Active
                    // Asthma, Vaccination].
                    preDoseModel_BadHealth = preDoseModel_BadHealth.OrderBy(o => sortArry.IndexOf(o.title)).ToList();
                    // iCount is reset to the new position because the tap handlers use it as the
                    // list index for RemoveAt and Insert.
                    for (int k = 0; k < preDoseModel_BadHealth.Count; k++)
                    {
                        preDoseModel_BadHealth[k].iCount = k;
                    }

                    loadpreDose_BadHealth();
                    stk_Loader.IsVisible = false;
                }
                else
                {
                    stk_Loader.IsVisible = false;
                    nxtpage = "";
                    // An error body is read as an object holding either an errors array or a
                    // single message.
                    var jsn = JObject.Parse(getDoseRuleobj.ToString());
                    JArray errArry = (JArray)jsn["errors"];
                    if (errArry != null)
                    {
                        foreach (JObject aa in errArry)
                        {
                            var str = aa["message"].ToString();
                            if (str.Contains("Endpoint") || str.Contains("timed out"))
                            {
                                // Endpoint or timeout errors get the general error message.
                                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
                            }
                            else
                            {
                                await DisplayAlert(GlobalVariables.ElnoLin, str, "OK");
                            }
                        }
                    }
                    else
                    {
                        var errorMessage = jsn["message"].ToString();
                        if (errorMessage.Contains("Unauthorized"))
                        {
                            stk_Loader.IsVisible = true;
                            // The loader stays until the refresh is done; then the rules are
                            // requested again with the renewed token.
                            await refreshTokenApi();
                            stk_Loader.IsVisible = false;
                            BindDoseRule();

                        }
                        else
                        {
                            stk_Loader.IsVisible = false;
                            await DisplayAlert(GlobalVariables.ElnoLin, errorMessage, "OK");
                        }
                    }
                }
            }
            else
            {
                // Reached when no access token is saved. A refresh is started, and if it fails the
                // user is sent to SignIn.
                nxtpage = "";
                stk_Loader.IsVisible = true;
                refreshTokenApi();
                stk_Loader.IsVisible = false;
            }
        }
        catch (Exception ex)
        {
            var exceptionMessage = ex.Message;
            stk_Loader.IsVisible = false;
            nxtpage = "";
            // Matched on message text. "Endpoint" or "timed out" gives the general error text,
            // "resolve host" gives the no-internet text, and anything else is shown raw.
            if (exceptionMessage.Contains("Endpoint") || exceptionMessage.Contains("timed out"))
            {
                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
            }
            else if (exceptionMessage.Contains("resolve host"))
            {
                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.InternetErrorMsg, "OK");
            }
            else
            {
                await DisplayAlert(GlobalVariables.ElnoLin, exceptionMessage, "OK");
            }
        }

        // The loader is hidden on every path, including after an alert or a retry.
        stk_Loader.IsVisible = false;
    }

    /// <summary>
    /// Draws one row per dosing condition: a 15-high spacer, then a check image beside a white bold
    /// label, both sharing one tap recognizer.
    /// </summary>
    private void loadpreDose_BadHealth()
    {
        PreDoseStack_BadHealth.Children.Clear();

        foreach (var item in preDoseModel_BadHealth)
        {
            BoxView bx = new BoxView();
            bx.HeightRequest = 15;
            PreDoseStack_BadHealth.Children.Add(bx);
            var stk = new StackLayout();
            stk.Orientation = StackOrientation.Horizontal;
            stk.HorizontalOptions = LayoutOptions.StartAndExpand;
            stk.Padding = new Thickness(6, 1, 3, 2);
            var lb = new Label();
            var bt = new Button();
            var checkImage = new Image();
            // Rows always start unchecked, matching the isCheck value set when the list was built.
            checkImage.Source = "uncheck.png";
            checkImage.HeightRequest = 20;
            checkImage.WidthRequest = 20;
            checkImage.HorizontalOptions = LayoutOptions.Start;
            lb.Text = item.title;
            lb.LineBreakMode = LineBreakMode.WordWrap;
            lb.VerticalOptions = LayoutOptions.FillAndExpand;
            lb.HorizontalOptions = LayoutOptions.FillAndExpand;
            lb.VerticalTextAlignment = TextAlignment.Start;
            lb.HorizontalTextAlignment = TextAlignment.Start;
            lb.TextColor = Colors.White;
            lb.FontAttributes = FontAttributes.Bold;
            lb.Padding = new Thickness(10, 2, 10, 2);
            stk.Children.Add(checkImage);
            stk.Children.Add(lb);
            PreDoseStack_BadHealth.Children.Add(stk);

            var tapGestureRecognizer = new TapGestureRecognizer();
            // The handler captures this loop's item and checkImage, so each row toggles only its
            // own entry.
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                Console.WriteLine("getVal=" + item.id);
                Image image;
                // The sender is either the image or the label. A label tap toggles the row's
                // image.
                if (s.GetType() == typeof(Image))
                {
                    image = (Image)s;
                }
                else
                {
                    image = checkImage;
                }

                // The image's file name gives the current state. A string Source becomes a
                // FileImageSource, so the cast holds for the values set here.
                if (((Microsoft.Maui.Controls.FileImageSource)image.Source).File == "check.png")
                {

                    image.Source = "uncheck.png";
                    // The entry at iCount is swapped for a copy with the new isCheck, which relies
                    // on iCount matching the entry's position as set after sorting. The captured
                    // item keeps its old isCheck, so the state is read from the image, not from
                    // item.
                    preDoseModel_BadHealth.RemoveAt(item.iCount);
                    preDoseModel_BadHealth.Insert(item.iCount, new PreDoseModel
                    {
                        iCount = item.iCount,
                        id = item.id,
                        title = item.title,
                        ruleid = item.ruleid,
                        ruleNumber = item.ruleNumber,
                        ruledescription = item.ruledescription,
                        isCheck = "uncheck.png",
                    });
                }
                else
                {

                    image.Source = "check.png";
                    preDoseModel_BadHealth.RemoveAt(item.iCount);
                    preDoseModel_BadHealth.Insert(item.iCount, new PreDoseModel
                    {
                        iCount = item.iCount,
                        id = item.id,
                        title = item.title,
                        ruleid = item.ruleid,
                        ruleNumber = item.ruleNumber,
                        ruledescription = item.ruledescription,
                        isCheck = "check.png",
                    });
                }

                try
                {
                    // Only logs the count. Condition rows change no button state.
                    var checkedBadHealth = preDoseModel_BadHealth.Where(ss => ss.isCheck == "check.png");
                    Console.WriteLine("checkedBadHealth=" + checkedBadHealth.Count());
                }
                catch (Exception ex) { }

            };
            checkImage.GestureRecognizers.Add(tapGestureRecognizer);
            lb.GestureRecognizers.Add(tapGestureRecognizer);
        }

    }

    /// <summary>
    /// Follows the same row pattern as the condition rows, but with smaller dark text and a 10-high
    /// spacer. Here each tap also updates the button pair.
    /// </summary>
    private void loadpreDose_GoodHealth()
    {
        PreDoseStack_GoodHealth.Children.Clear();

        foreach (var item in preDoseModel_GoodHealth)
        {
            BoxView bx = new BoxView();
            bx.HeightRequest = 10;
            PreDoseStack_GoodHealth.Children.Add(bx);
            var stk = new StackLayout();
            stk.Orientation = StackOrientation.Horizontal;
            stk.HorizontalOptions = LayoutOptions.StartAndExpand;
            stk.VerticalOptions = LayoutOptions.FillAndExpand;
            stk.Padding = new Thickness(6, 2, 3, 2);
            var lb = new Label();
            var bt = new Button();
            var checkImage = new Image();
            checkImage.Source = "uncheck.png";
            checkImage.HeightRequest = 20;
            checkImage.WidthRequest = 20;
            checkImage.HorizontalOptions = LayoutOptions.Start;
            checkImage.VerticalOptions = LayoutOptions.Start;
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                Image image;
                if (s.GetType() == typeof(Image))
                {
                    image = (Image)s;
                }
                else
                {
                    image = checkImage;
                }

                if (((Microsoft.Maui.Controls.FileImageSource)image.Source).File == "check.png")
                {

                    image.Source = "uncheck.png";
                    // iCount equals the index set in BindDosePreQuest, so the entry is replaced in
                    // place.
                    preDoseModel_GoodHealth.RemoveAt(item.iCount);
                    preDoseModel_GoodHealth.Insert(item.iCount, new PreDoseModel
                    {
                        iCount = item.iCount,
                        id = item.id,
                        title = item.title,
                        isCheck = "uncheck.png",
                    });
                }
                else
                {

                    image.Source = "check.png";
                    preDoseModel_GoodHealth.RemoveAt(item.iCount);
                    preDoseModel_GoodHealth.Insert(item.iCount, new PreDoseModel
                    {
                        iCount = item.iCount,
                        id = item.id,
                        title = item.title,
                        isCheck = "check.png",
                    });
                }
                try
                {
                    var checkedGoodHealth = preDoseModel_GoodHealth.Where(ss => ss.isCheck == "check.png");
                    Console.WriteLine("checkedGoodHealth=" + checkedGoodHealth.Count());

                    // With three statements, only a count of 3 checked shows the dark button and
                    // border; 0 to 2 show the light pair. Exactly one pair is visible after each
                    // tap.
                    if (preDoseModel_GoodHealth.Count ==  checkedGoodHealth.Count())
                    {
                        btnIAMGoodDark.IsVisible = true;
                        border1.IsVisible = true;
                        btnIAMGoodLight.IsVisible = false;
                        border2.IsVisible = false;
                    }
                    else
                    {
                        btnIAMGoodLight.IsVisible = true;
                        border2.IsVisible = true;
                        btnIAMGoodDark.IsVisible = false;
                        border1.IsVisible = false;

                    }
                }
                catch (Exception ex) { }

            };
            checkImage.GestureRecognizers.Add(tapGestureRecognizer);

            lb.Text = item.title;
            lb.TextColor = Color.FromArgb("#3b3c3d");
            lb.FontSize = 13;
            lb.FontAttributes = FontAttributes.Bold;
            lb.LineBreakMode = LineBreakMode.WordWrap;
            lb.VerticalOptions = LayoutOptions.StartAndExpand;
            lb.HorizontalOptions = LayoutOptions.FillAndExpand;
            lb.VerticalTextAlignment = TextAlignment.Start;
            lb.HorizontalTextAlignment = TextAlignment.Start;
            lb.Padding = new Thickness(10, 5, 10, 0);
            lb.GestureRecognizers.Add(tapGestureRecognizer);
            stk.Children.Add(checkImage);
            stk.Children.Add(lb);
            PreDoseStack_GoodHealth.Children.Add(stk);

        }

    }
    void BackBt_Clicked(System.Object sender, System.EventArgs e)
    {
        // Not awaited. It closes this modal page.
        Application.Current.MainPage.Navigation.PopModalAsync();
    }
    /// <summary>
    /// Builds the outcome from the checked illness conditions. Each checked item overwrites the
    /// message and button label, so when several are checked the last one in list order decides
    /// them, except that a condition whose rule forbids dosing (any rule but 1 or 2) is not
    /// overwritten by a later allowing one. isallowed stays true only while every checked item
    /// carries rule number 1 or 2.
    /// </summary>
    async void CanIdose_Clicked(System.Object sender, System.EventArgs e)
    {

        // Default text, used when no checked item sets a message. It ends with the phrase that is
        // stripped from rule descriptions.
        string message = "It may not be safe for you to dose today. Dosing while ill, or after certain procedures, can increase your risk of experiencing an allergic reaction. Reach out to your allergist's office for guidance before proceeding. I have checked with my allergist";
        string buttonText = "OK";
        // Stays true when nothing is checked, so the default warning is followed by the dose log.
        bool isallowed = true;
        foreach (var item in preDoseModel_BadHealth)
        {
            // Example with checked rules 1, 3, 2 in list order. Rule 1 enters and sets the
            // message. Rule 3 enters because isallowed is still true, sets its own message and
            // clears isallowed. Rule 2 is skipped, since isallowed is false and it is an allowing
            // rule. Result: rule 3's message with OK, then the page closes.
            if (item.isCheck == "check.png" && (isallowed || (item.ruleNumber != "1" && item.ruleNumber != "2")))
            {
                // The allergist phrase is removed from the description; only rule 6 shows it, as
                // the button text.
                message = item.ruledescription.Replace("I have checked with my allergist","");

                if (item.ruleNumber == "6")
                {
                    buttonText = "I have checked with my allergist";
                }
                else
                {
                    buttonText = "OK";
                }

                if (item.ruleNumber != "1" && item.ruleNumber != "2")
                {
                    isallowed = false;
                }
            }
        }


        // The rule 6 case opens a custom popup and does no navigation here.
        if (buttonText == "I have checked with my allergist")
        {
            await MopupService.Instance.PushAsync(new CustomeAlertBox("Alert", message, buttonText, "",null),true);
        }
        else
        {
            await DisplayAlert("Alert", message, "OK");
            // After the alert, the dose log opens only if every checked rule is 1 or 2; otherwise
            // the page is closed and the patient returns to the previous screen.
            if (isallowed)
            {
                await Application.Current.MainPage.Navigation.PushModalAsync(new DoseLog(patientSelected));
            }
            else
            {
                await Application.Current.MainPage.Navigation.PopModalAsync();
            }
        }
       
    }
   /// <summary>
   /// Saves the checked conditions to PreDoseQuestionsState. It then runs the CanIdose check when
   /// any condition is checked, or opens the dose log directly when none are.
   /// </summary>
   async void IAmGoodBtn_Clicked(object sender, EventArgs e)
    {
        // A deferred query, so it is evaluated again at each use, each time against the current
        // list.
        var checkedBadHealth = preDoseModel_BadHealth.Where(ss => ss.isCheck == "check.png");
        Console.WriteLine("checkedBadHealth=" + checkedBadHealth.Count());

        List<PreDoseQuestionModel> preDoseQuestionModel = new List<PreDoseQuestionModel>();
        foreach (var item in checkedBadHealth)
        {
            preDoseQuestionModel.Add(new PreDoseQuestionModel
            {

                conditionId = item.id,
                title = item.title,
                ruleId = item.ruleid,
                ruleNumber = item.ruleNumber,
                ruledescription = item.ruledescription

            });
        }
        // Saved before branching, so the state holds the checked list, possibly empty, on both
        // paths.
        PreDoseQuestionsState.Instance.SetPreDoseQuestions(preDoseQuestionModel);

                if (checkedBadHealth.Count() > 0)
                {
                    // Not awaited. CanIdose_Clicked shows its alert and navigates on its own.
                    CanIdose_Clicked(new object(), new EventArgs());
                }
                else
                {
                    await Application.Current.MainPage.Navigation.PushModalAsync(new DoseLog(patientSelected));
                }
        
    }
}
