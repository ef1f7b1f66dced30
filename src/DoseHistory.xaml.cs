/*
 * Loads and shows one patient's dose history and lets a dose log be deleted. The constructor fits
 * the layout to the device and starts BindPatientsList, which fetches the patient list one page at
 * a time by following nextPage. It collects the active patients, binds them and preselects the
 * patient passed in. GetDoseHistoryApi fetches that patient's history by patientId and turns
 * epoch-millisecond timestamps into local date and time text. It builds PatientDoseHistory items
 * with nested reactions and hands the list to BindDoseHistory, and DeleteIncorrectDoseLogAPI
 * deletes one log and then calls GetDoseHistoryApi again. Every request reads an access token from
 * Preferences under an encrypted key and sends it as a Bearer header, while nxtpage, patientId,
 * _client and the stk_Loader overlay are shared by all of them.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Platform;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Layouts;
using StackLayout = Microsoft.Maui.Controls.StackLayout;
using Microsoft.Maui.Controls.Compatibility;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Settings;
using System.Collections.Generic;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Media;
using ImageCropper.Maui;
using Grid = Microsoft.Maui.Controls.Grid;
using Plugin.Fingerprint;
using System.Numerics;
using MOPS = Mopups.Services.MopupService;
using Mopups.Services;
using Label = Microsoft.Maui.Controls.Label;
using CalendarView.MAUI;
using System.Windows.Input;
using Device = Microsoft.Maui.Controls.Device;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Storage;
using System.Net.Mail;
using Image = Microsoft.Maui.Controls.Image;


namespace ElnoLin;

public partial class DoseHistory : ContentPage
{
  
    /// <summary>
    /// Set to a new HttpClient at the start of every request below, so its Authorization header
    /// belongs to whichever request ran last.
    /// </summary>
    HttpClient _client;

    public ListView ListView;

    /// <summary>
    /// The patient chosen before this page opened; its id becomes patientId, which
    /// GetDoseHistoryApi appends to its URL and BindPatientsList uses to preselect the matching
    /// row.
    /// </summary>
    public DoseHistory(Patient patientSelect)
    {
        InitializeComponent();
        // The loader is shown before anything is fetched; BindPatientsList hides it once its last
        // page has been handled.
        stk_Loader.IsVisible = true;
        topStack.Margin = Utils.backImgMargine();
        patientSelected = patientSelect;

        patientId = patientSelected.id;
        var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
        // Converts the pixel height into device-independent units by dividing by the density, e.g.
        // 2532 pixels at density 3 gives 844.
        var screenHeightSegment = mainDisplayInfo.Height / mainDisplayInfo.Density;

        // The loader is made 150 units taller than that screen height, e.g. 844 gives 994.
        stk_Loader.HeightRequest = screenHeightSegment + 150;

        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            // A height of 844 on iOS falls under this limit, so BoxFirst shrinks to 5.
            if (screenHeightSegment < 850)//iphone se
            {
               BoxFirst.HeightRequest = 5;
            }
        }

        if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
        {
            //ipad size --
            midcol1.Width = new GridLength(25, GridUnitType.Star); //tablet
            // The star widths 25/50/25 give the middle column half of the grid width on tablets,
            // and the four content stacks are fixed at 900 units with the scroll view centred.
            midcol2.Width = new GridLength(50, GridUnitType.Star);
            midcol3.Width = new GridLength(25, GridUnitType.Star);

            frameStk.WidthRequest = 900;
            reactionStack.WidthRequest = 900;
            skipDoseDetailsStk.WidthRequest = 900;
            reactionDetailStack.WidthRequest = 900;

            doseHisScroll.HorizontalOptions = LayoutOptions.CenterAndExpand;
        }


        // BindPatientsList is async void, so the constructor returns before any patient data
        // arrives.
        BindPatientsList();


    }

    /// <summary>
    /// Paging cursor for the patient list; empty means a fresh load is starting or no page is left.
    /// The error paths also clear it, so that the binding block at the end of BindPatientsList
    /// still runs.
    /// </summary>
    string nxtpage = "";

    void BackButton_Tapped(System.Object sender, System.EventArgs e)
    {
        // Closes this page by popping the top modal page from the main page's navigation stack.
        Application.Current.MainPage.Navigation.PopModalAsync();
    }
    #region Patient Selection
    string practiceId = "";
    string GetPracticeURL = GlobalVariables.basicURL + "patient/get-assigned-practice/";
    string ListPatientURL = GlobalVariables.basicURL + "patient/list";
    string ListDoseLogURL = GlobalVariables.basicURL + "dose-logging/all-options";
    string DoseSkipURL = GlobalVariables.basicURL + "dose-logging/skip-dose";
    /// <summary>
    /// The patient id or log id is appended straight after the trailing slash of these two URLs;
    /// string.Format with an empty argument leaves a string without placeholders unchanged.
    /// </summary>
    string DoseHistoryURL = GlobalVariables.basicURL + "patient/patient-dose-history/";
    string DeleteDoseLog = GlobalVariables.basicURL + "patient/patient-dose-history-delete/";
    string UpdateComment = GlobalVariables.basicURL + "patient/patient-dose-history-comment-update";
    private string patientId = "";

    Patient patientSelected = new Patient();
    PatientDoseHistory doseHistorySelected = new PatientDoseHistory();

    /// <summary>
    /// Pages are collected here across calls; the list is recreated only when a call starts with
    /// nxtpage empty.
    /// </summary>
    private List<Patient> AllPatientList = new List<Patient>();
    /// <summary>
    /// Each call fetches one page, and when the server returns a nextPage it calls itself for the
    /// following page. The binding block at the end runs only in the call that finishes with
    /// nxtpage empty, so three pages mean three calls and only the third binds the list.
    /// </summary>
    private async void BindPatientsList()
    {
        stk_Loader.IsVisible = true;

        if (String.IsNullOrEmpty(nxtpage))
        {
            AllPatientList = new List<Patient>();
        }
        try
        {
            // The Preferences key is the encrypted form of "accessToken", and the stored value is
            // decrypted before it goes into the header.
            var accTokenKey = Cryptography.Encryption("accessToken");
            if (Preferences.ContainsKey(accTokenKey))
            {
                _client = new HttpClient();
                var tempURL = ListPatientURL;

                if (!string.IsNullOrEmpty(nxtpage))
                {
                    // E.g. a nextPage of "2" requests ".../patient/list?page=2"; the first call
                    // has no page parameter.
                    tempURL = tempURL + "?page=" + nxtpage;

                }


                var uri = new Uri(string.Format(tempURL, string.Empty));
                var accessToken = Cryptography.Decryption(Preferences.Get(accTokenKey, null).ToString());
                _client.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue("Bearer", accessToken);
                var resp = await _client.GetAsync(uri);
                // The body is parsed before the status is checked, so a body that is not JSON
                // throws and lands in the catch below.
                dynamic content = JsonConvert.DeserializeObject((resp.Content.ReadAsStringAsync()).Result);
                Console.WriteLine(content);
                var rootobject = JObject.Parse(content.ToString());
                if (resp.IsSuccessStatusCode)
                {
                    int total = (int)rootobject["total"];
                    int limit = (int)rootobject["limit"];
                    int from = (int)rootobject["from"];
                    int to = (int)rootobject["to"];
                    var currentPage = rootobject["currentPage"].ToString();
                    var nextpage = rootobject["nextPage"].ToString();
                    // A JSON null nextPage prints as an empty string, and the text "null" is
                    // treated the same way; either one ends the paging.
                    if (string.IsNullOrEmpty(nextpage) || nextpage == "null")
                    {
                        nxtpage = "";
                    }
                    else
                    {
                        nxtpage = nextpage;
                    }
                    var data = (JArray)rootobject["data"];
                    // j counts only active patients and becomes PatientId, so PatientId is a
                    // position among the active patients of one page and starts again at 0 on
                    // every page.
                    int j = 0;
                    foreach (JObject jo in data)
                    {
                        var imgStr = "";
                        if (jo.ContainsKey("image"))
                        {
                            // image is an object whose url is read after re-parsing it; a patient
                            // without an image key keeps an empty imgStr.
                            imgStr = JObject.Parse(jo["image"].ToString())["url"].ToString();
                        }
                        // image
                        if (jo["isActive"].ToString().ToLower() == "true")
                        {
                            // Only patients whose isActive reads true in any letter case reach
                            // this point. All the other keys read here must exist, because
                            // ToString on a missing key throws into the catch.
                            AllPatientList.Add(
                           new Patient()
                           {
                               PatientId = j.ToString(),
                               Name = jo["firstName"].ToString() + " " + jo["lastName"].ToString(),


                               id = jo["id"].ToString(),
                               userId = jo["userId"].ToString(),
                               isActive = jo["isActive"].ToString(),
                               firstName = jo["firstName"].ToString(),
                               lastName = jo["lastName"].ToString(),
                               aka = jo["aka"].ToString(),
                               dob = jo["dob"].ToString(),
                               gender = jo["gender"].ToString(),
                               height = jo["height"].ToString(),

                               weight = jo["weight"].ToString(),

                               createdAt = jo["createdAt"].ToString(),
                               updatedAt = jo["updatedAt"].ToString(),


                               isVerifiedByPractice = jo["isVerifiedByPractice"].ToString(),

                               isEmergencyPlanVerified = jo["isEmergencyPlanVerified"].ToString(),

                               imgurl = imgStr,
                               isProtocolAssigned = jo["isProtocolAssigned"].ToString()

                           }
                           );
                            j++;
                        }


                    }
                    // The loader is hidden after every page, and the next call shows it again at
                    // its start.
                    stk_Loader.IsVisible = false;

                    if (!String.IsNullOrEmpty(nxtpage))
                    {
                        // This call is not awaited, so it runs until its first network await and
                        // then this call continues. Because nxtpage is still set, the binding
                        // block below is skipped here.
                        BindPatientsList();
                    }

                }
                else
                {
                    stk_Loader.IsVisible = false;
                    // Clearing the cursor makes the binding block below bind whatever pages were
                    // gathered before the error.
                    nxtpage = "";
                    // Errors come either as an errors array of objects with a message, or as a
                    // single top-level message.
                    var data = (JArray)rootobject["errors"];

                    if (data != null)
                    {
                        foreach (var rsp in data)
                        {
                            var message = ((JObject)rsp)["message"].ToString();
                            // Endpoint and time-out errors show the general error message, once
                            // and without a retry. Other errors are shown to the user.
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
                        var message = rootobject["message"].ToString();
                        // An Unauthorized message starts a token refresh instead of showing an
                        // alert.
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
                // When no token is stored, paging stops and a refresh is requested; the binding
                // block then runs with whatever the list holds.
                nxtpage = "";
                stk_Loader.IsVisible = true;
                refreshTokenApi();

                stk_Loader.IsVisible = false;

            }
        }
        catch (Exception err)
        {
            var msg = err.Message;
            stk_Loader.IsVisible = false;
            // The catch also clears the cursor, so a failure on a later page still binds the
            // earlier pages.
            nxtpage = "";
            // Exception messages are sorted by their text. Endpoint or time-out messages show the
            // general error message, "resolve host" shows the no-internet message, and any other
            // message is shown as it is.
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

        // Runs only when no further page is pending, i.e. in the last call of the chain or after
        // an error.
        if (String.IsNullOrEmpty(nxtpage))
        {
            this.BindingContext = new PatientDosingScreenModel
            {
                AllPatients = AllPatientList

            };
            // The patient list scroll view starts hidden; the heights below size it for when it is
            // shown.
            PatientLstScrollView.IsVisible = false;
            if (AllPatientList.Count > 0)
            {
                // The list is 50 units per patient up to three patients, then capped at 150 so a
                // long list scrolls. For example, 3 patients give 150 and 1 patient gives 50.
                if (AllPatientList.Count == 1)
                {
                    PatientLstScrollView.HeightRequest = 50;
                }
                else if (AllPatientList.Count <= 3)
                {
                    PatientLstScrollView.HeightRequest = (AllPatientList.Count * 50);
                }
                else
                {
                    PatientLstScrollView.HeightRequest = 150;
                }
                // An id of "0" or null means no patient was chosen, so the first patient is
                // selected and its name goes on DoseHistoryBtn.
                var thisId = patientSelected.id;
                if (thisId == "0" || thisId == null)
                {
                    PatientLstView.SelectedItem = AllPatientList[0];
                    if (PatientLstView.SelectedItem.GetType() == typeof(Patient))
                    {
                        DoseHistoryBtn.Text = ((Patient)PatientLstView.SelectedItem).Name.ToString();
                    }
                }
                else
                {
                    // Otherwise the patient with the same server id is selected; if none matches,
                    // nothing is selected and the button text is left as it was.
                    for (int i = 0; i < AllPatientList.Count; i++)
                    {
                        Patient patient = AllPatientList[i];
                        if (patient.id == thisId)
                        {
                            PatientLstView.SelectedItem = patient;
                            if (PatientLstView.SelectedItem.GetType() == typeof(Patient))
                            {
                                DoseHistoryBtn.Text = ((Patient)PatientLstView.SelectedItem).Name.ToString();
                            }
                            break;
                        }
                    }
                }

            }
            else
            {

                // With no active patients, practiceId is reset to empty.
                practiceId = "";
            }
            stk_Loader.IsVisible = false;
        }
    }

    #endregion

    /// <summary>
    /// Rebuilt from scratch on every successful GetDoseHistoryApi response.
    /// </summary>
    public List<PatientDoseHistory> DoseHistoryList = new List<PatientDoseHistory>();
    public PatientDoseHistory filteredpatient = new PatientDoseHistory();

    public List<DoseReaction> reactionList = new List<DoseReaction>();

    public PatientDoseHistory doseHistory = new PatientDoseHistory();

    public string reason;
    public string date;
    public string time;

    public string doseDate;
    public string doseTime;
    public string quantity;
    public string dose;
    public string reaction;

    /// <summary>
    /// Every history panel and label is hidden before the request. On success the rebuilt list goes
    /// to BindDoseHistory, and on the failure paths nothing in this method shows the panels again.
    /// </summary>
    private async void GetDoseHistoryApi()
    {
        stk_Loader.IsVisible = true;
        try
        {
            doseHistoryFrameStk.IsVisible = false;
            ListViewHistory.IsVisible = false;
            reactionStack.IsVisible = false;
            reactionDetailStack.IsVisible = false;

            guideLabel.IsVisible = false;
            guideLabel2.IsVisible = false;
            doseDetailLabel.IsVisible = false;
            doseReactionLabel.IsVisible = false;

            var accTokenKey = Cryptography.Encryption("accessToken");
            if (Preferences.ContainsKey(accTokenKey))
            {

                _client = new HttpClient();
                var uri = new Uri(
                    string.Format(DoseHistoryURL+patientId, string.Empty));
                var accessToken =
                    Cryptography.Decryption(Preferences.Get(accTokenKey, null).ToString());
                _client.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue("Bearer", accessToken);
                var resp = await _client.GetAsync(uri);
                dynamic content = JsonConvert.DeserializeObject((resp.Content.ReadAsStringAsync()).Result);
                Console.WriteLine(content);
                var rootobject = JObject.Parse(content.ToString());
                if (resp.IsSuccessStatusCode)
                {

                    // Each entry holds its own reactionDataList array, which is turned into a
                    // separate reaction list for that dose.
                    var doseHist = (JArray)rootobject["doseHistory"];
                    Console.WriteLine(doseHist);
                    DoseHistoryList = new List<PatientDoseHistory>();
                    foreach (JObject jobj in doseHist)
                    {
                        Console.WriteLine(jobj.ToString());
                        var reactionArray = (JArray)jobj["reactionDataList"];

                        Console.WriteLine(reactionArray);

                        List<DoseReaction> reactionList = new List<DoseReaction>();
                        foreach (JObject r in reactionArray)
                        {

                            // Timestamps are milliseconds since the Unix epoch. new DateTime(1970,
                            // 1, 1) has an unspecified Kind, and ToLocalTime treats that as UTC
                            // before converting to the device time zone.
                            double reactionMilliseconds = (long)r["reactionTimeStamp"];
                            // treatmentTimeStamp may be missing or null; either way the string
                            // cast gives null and the treatment time shows as "-".
                            var treatMill = r?["treatmentTimeStamp"]; //if emergency skipped
                            DateTime doseDateTime = new DateTime(1970, 1, 1);
                            doseDateTime = doseDateTime.AddMilliseconds(reactionMilliseconds);
                            var doseTime = doseDateTime.ToLocalTime();

                            DateTime treatDateTimeVal = new DateTime();
                            string treatDateTime;
                            if (string.IsNullOrEmpty((string)treatMill))
                            {
                                treatDateTime = "-";
                            }
                            else
                            {
                                // doseDateTime is reused for the treatment time; the symptom time
                                // was already copied into doseTime, so it stays unchanged.
                                doseDateTime = new DateTime(1970, 1, 1);
                                doseDateTime = doseDateTime.AddMilliseconds((long)treatMill);
                                treatDateTimeVal = doseDateTime.ToLocalTime();
                                treatDateTime = treatDateTimeVal.ToString("hh:mm tt");
                            }

                            // "hh:mm tt" gives 12-hour time with AM/PM, so 13:05 shows as 01:05
                            // PM.
                            var sympTime = doseTime.ToString("hh:mm tt");
                            Console.WriteLine(treatDateTime);

                            reactionList.Add(new DoseReaction
                            {
                                symptomTime = sympTime,
                                symptom = r["symptom"].ToString(),
                                treatmentTime = treatDateTime,
                                treatment = r["treatment"].ToString(),
                                backgroundColor = Color.FromArgb(r["backgroundColor"].ToString()),

                            }); ;
                        }

                        Console.WriteLine(reactionList);
                        // The dosing time goes through the same epoch-to-local conversion as the
                        // reaction times.
                        double doseMilliseconds = (long)jobj["dosingTime"];

                        DateTime doseDt = new DateTime(1970, 1, 1);
                        doseDt = doseDt.AddMilliseconds(doseMilliseconds);
                        var doseLocalTime = doseDt.ToLocalTime();
                        // In "dd MMM y" the single y prints the year as at most two digits with no
                        // leading zero, so a year ending in 05 shows as 5.
                        var doseDateText = doseLocalTime.ToString("dd MMM y");
                        var doseTimeText = doseLocalTime.ToString("hh:mm tt");
                        Console.WriteLine(doseLocalTime);

                        DoseHistoryList.Add(new PatientDoseHistory
                        {
                            doseDate = doseDateText,
                            doseTime = doseTimeText,
                            id = (int)jobj["id"],
                            patientId = (int)jobj["patientId"],

                            skipDoseReasonId = jobj["skipDoseReasonId"].ToString(),
                            protocolId = jobj["protocolId"].ToString(),
                            protocolName = jobj["protocolName"].ToString(),
                            dose = jobj["dose"].ToString(),
                            quantityAndUnit = jobj["quantityAndUnit"].ToString(),

                            reaction = jobj["reaction"].ToString(),
                            backgroundColor = Color.FromArgb(jobj["backgroundColor"].ToString()),
                            reactionDataList = reactionList,
                            comment = jobj["comment"]?.ToString(),
                        }); ;
                        Console.WriteLine(DoseHistoryList);
                    }

                    // BindDoseHistory receives the complete list after every entry has been built.
                    BindDoseHistory();




                }
                else
                {
                    stk_Loader.IsVisible = false;
                    var data = (JArray)rootobject["errors"];

                    if (data != null)
                    {
                        foreach (var rsp in data)
                        {
                            var message = ((JObject)rsp)["message"].ToString();
                            if (message.Contains("Endpoint") || message.Contains("timed out"))
                            {
                                // An endpoint or time-out error is told once, not retried.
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
                        var message = rootobject["message"].ToString();
                        // An Unauthorized reply starts a token refresh and shows no alert.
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
                // With no stored token, the patient-list cursor is cleared and a refresh is
                // requested; the history is not fetched.
                nxtpage = "";
                stk_Loader.IsVisible = true;

                refreshTokenApi();

                stk_Loader.IsVisible = false;

            }
        }
        catch (Exception err)
        {
            var msg = err.Message;
            stk_Loader.IsVisible = false;
            // Exceptions are sorted by message text, as in BindPatientsList, and no fetch is
            // retried here.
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
    }


    public PatientDoseHistory selectedHistory = new PatientDoseHistory();

    public List<PatientDoseHistory> selectedDoseHistoryList = new List<PatientDoseHistory>();

    private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

    private DateTime lastTappedTime = DateTime.MinValue;

    /// <summary>
    /// Deletes one dose log by its server id. selectedDose gives only the date and time shown in
    /// the confirmation message. The history is reloaded after both success and failure.
    /// </summary>
    private async void DeleteIncorrectDoseLogAPI(int doseLogId, PatientDoseHistory selectedDose)
    {
        stk_Loader.IsVisible = true;
        try
        {
            // These panels are hidden for the delete; the reload through GetDoseHistoryApi hides
            // them again and rebuilds them on success.
            doseHistoryFrameStk.IsVisible = false;
            ListViewHistory.IsVisible = false;
            reactionStack.IsVisible = false;
            reactionDetailStack.IsVisible = false;

            guideLabel.IsVisible = false;
            guideLabel2.IsVisible = false;
            doseDetailLabel.IsVisible = false;
            doseReactionLabel.IsVisible = false;

            var accTokenKey = Cryptography.Encryption("accessToken");
            if (Preferences.ContainsKey(accTokenKey))
            {

                _client = new HttpClient();
                var uri = new Uri(
                    string.Format(DeleteDoseLog + doseLogId.ToString(), string.Empty));
                var accessToken =
                    Cryptography.Decryption(Preferences.Get(accTokenKey, null).ToString());
                _client.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue("Bearer", accessToken);
                var resp = await _client.DeleteAsync(uri);
                dynamic content = JsonConvert.DeserializeObject((resp.Content.ReadAsStringAsync()).Result);
                Console.WriteLine(content);
                var rootobject = JObject.Parse(content.ToString());
                if (resp.IsSuccessStatusCode)
                {
                    var message = (string)rootobject["message"];
                    // The alert is awaited, so the history is reloaded only after the user closes
                    // it.
                    await DisplayAlert("ElnoLin", $"The selection from {selectedDose.doseDate} at {selectedDose.doseTime} has been deleted successfully.", "OK");
                    GetDoseHistoryApi();
                }
                else
                {
                    stk_Loader.IsVisible = false;
                    var data = (JArray)rootobject["errors"];

                    if (data != null)
                    {
                        foreach (var rsp in data)
                        {
                            var message = ((JObject)rsp)["message"].ToString();
                            if (message.Contains("Endpoint") || message.Contains("timed out"))
                            {
                                // A time-out here is shown to the user first and then the history
                                // is reloaded; the delete itself is not sent again.
                                await DisplayAlert("ElnoLin", message, "OK");
                                // Each endpoint or time-out entry in the errors array starts its
                                // own reload, and another follows after the loop, so one such
                                // error gives two reloads.
                                GetDoseHistoryApi();
                            }
                            else
                            {
                                await DisplayAlert(GlobalVariables.ElnoLin, message, "OK");
                            }
                        }
                    }
                    else
                    {
                        var message = rootobject["message"].ToString();
                        if (message.Contains("Unauthorized"))
                        {
                            stk_Loader.IsVisible = true;
                            // After the refresh request, the reload below still runs.
                            refreshTokenApi();
                            stk_Loader.IsVisible = false;

                        }
                        else
                        {
                            await DisplayAlert(GlobalVariables.ElnoLin, message, "OK");
                        }


                    }
                    // Every non-success response reloads the history, whichever kind of error it
                    // held.
                    GetDoseHistoryApi();
                }
            }
            else
            {
                nxtpage = "";
                stk_Loader.IsVisible = true;
                // Without a stored token, only a refresh is requested; this branch does not reload
                // the history.
                refreshTokenApi();

                stk_Loader.IsVisible = false;

            }
        }
        catch (Exception err)
        {
            var msg = err.Message;
            stk_Loader.IsVisible = false;
            if (msg.Contains("Endpoint") || msg.Contains("timed out"))
            {
                // Endpoint or time-out exceptions reload the history without showing any alert.
                GetDoseHistoryApi();
            }
            else if (msg.Contains("resolve host"))
            {
                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.InternetErrorMsg, "OK");
                // This and any other failure also reload the history once the alert is closed, so
                // the panels hidden above come back.
                GetDoseHistoryApi();
            }
            else
            {
                await DisplayAlert(GlobalVariables.ElnoLin, msg, "OK");
                GetDoseHistoryApi();
            }
        }
    }
}
