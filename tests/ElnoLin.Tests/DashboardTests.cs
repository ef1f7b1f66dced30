/*
 * Checks the signed-in part of the app: the dashboard's patient picker, check marks and countdown,
 * the tiles and menu, the fingerprint lock, notifications, the patient list and the profile. Each
 * test signs in over the API first and keeps that token. AddPatient, LogDose and the direct
 * Session calls then shape the server's patients as the same user before the app starts.
 * Assertions read the screen, the page on top, the alerts and the server's patient list. Marks and
 * TapCard pick values out of the listed screen items.
 */
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.Maui.Storage;
using Plugin.Fingerprint;

namespace ElnoLin.Tests;

/// <summary>The dashboard, its fingerprint lock and deep link, the patient list and the patient profile.</summary>
public class DashboardTests : PhoneTest
{
    /// <summary>
    /// The text expected under the countdown once the observation time after the last dose is over.
    /// </summary>
    const string Completed = "Observation Time completed.";
    /// <summary>
    /// Each test sets this from Session.SignIn before using any helper, so the helpers' calls act
    /// as the user the app is signed in as.
    /// </summary>
    string token;

    /// <summary>
    /// Returns the server's id for the new patient. Height 120 and weight 30 are the values
    /// ProfileSaveChecksTheFields expects to stay unchanged after a rejected save.
    /// </summary>
    string AddPatient(string first) =>
        Session.Call(Url, "POST", "patient/add", new { firstName = first, lastName = "Doe", aka = "", dob = "946684800000", gender = "F", height = "120", weight = "30" }, token)["patient"]["id"].ToString();

    /// <summary>
    /// The dose time is sent as Unix milliseconds. A Local DateTime such as
    /// DateTime.Now.AddMinutes(-5) is converted with the machine's offset.
    /// </summary>
    void LogDose(int patient, DateTime at) =>
        Session.Call(Url, "PUT", "dose-logging/log-dose", new { patientId = patient.ToString(), protocolId = "2", protocolDoseNumber = "1", dosingTime = new DateTimeOffset(at).ToUnixTimeMilliseconds().ToString(), manualDoseEntry = "" }, token);

    /// <summary>
    /// Single fails the test if the id is missing from the list or appears twice.
    /// </summary>
    JsonNode Patient(string id) => Session.Call(Url, "GET", "patient/list", null, token)["data"].AsArray().Single(p => p["id"].ToString() == id);

    string Text(string name) => D.Element<Label>(name).Text;

    /// <summary>
    /// Pops one modal page per round through the window's navigation until the dashboard is on top.
    /// </summary>
    void BackToDashboard()
    {
        while (D.Top is not PatientDashboard) D.Run(() => D.Window.Navigation.PopModalAsync());
    }

    // The check marks as the screen shows them: patient, practice, emergency plan, protocol, verified ("-" hidden).
    string Marks()
    {
        // Screen lines look like "#chkPatient (check.png)", which yields "check". A mark not on
        // screen yields "-", so a hidden verified mark ends the result with " -".
        var screen = D.Screen();
        return string.Join(" ", new[] { "chkPatient", "chkPractice", "chkEmerg", "chkProtocol", "chkVerified" }
            .Select(n => Regex.Match(screen, $@"#{n} \((\w+)\.png\)") is { Success: true } m ? m.Groups[1].Value : "-"));
    }

    // Taps a link on the patient's own card of the patient list.
    void TapCard(string patient, string link) => D.Tap(D.Items().SkipWhile(i => i.Text != patient).First(i => i.Text == link).N);

    [Fact]
    public void DashboardListsActivePatientsAndPickingOneShowsItsSetupAndCountdown()
    {
        token = Session.SignIn(Url);
        var sam = Session.ReadyPatient(Url, token);
        AddPatient("Ann");
        // "Old" is added then deactivated, so the picker at 601 must list only the active
        // patients, Sam and then Ann.
        Session.Call(Url, "PATCH", $"patient/toggle-status/{AddPatient("Old")}", new { isActive = "False" }, token);
        LogDose(sam, DateTime.Now.AddMinutes(-5));
        D.Start();
        D.Tap("ddlBtn");
        Assert.Equal(["Sam Doe", "Ann Doe"], D.Items().Where(i => i.E is Cell).Select(i => i.Text));

        D.Pick("lstView", "Ann Doe");
        Assert.Equal("Ann Doe", D.Element<Button>("ddlBtn").Text);
        // Ann has no practice, plan or protocol and no dose, so only the patient mark is checked
        // and the countdown stays at zero.
        Assert.Equal("check uncheck uncheck uncheck uncheck", Marks());
        Assert.Equal("00:00:00", Text("Lbl_ObservTime"));

        D.Tap("ddlBtn");
        D.Pick("lstView", "Sam Doe");
        Assert.Equal("check check check check check", Marks());
        // The sleeps give the countdown time to tick. With a dose five minutes ago, the label must
        // read between 24 and 25 minutes, and two seconds later it must be 1 to 3 seconds lower.
        Thread.Sleep(1200);
        var first = TimeSpan.Parse(Text("Lbl_ObservTime"));
        Thread.Sleep(2000);
        var later = TimeSpan.Parse(Text("Lbl_ObservTime"));
        Assert.InRange(first, TimeSpan.FromMinutes(24), TimeSpan.FromMinutes(25));
        Assert.InRange((first - later).TotalSeconds, 1, 3); // a second a second

        // Opening and closing these tiles, notification settings twice, must not change the
        // patient list that the picker shows at 624.
        foreach (var tile in new[] { "stkiconFirstList1", "stkLayoutNotifSetting", "stkLayoutNotifSetting" })
        {
            D.Tap(tile);
            BackToDashboard();
        }
        D.Tap("ddlBtn");
        Assert.Equal(["Sam Doe", "Ann Doe"], D.Items().Where(i => i.E is Cell).Select(i => i.Text));
        D.Tap("stkiconFirstList1");
        // Choosing Dashboard on Ann's card switches the dashboard's selected patient.
        TapCard("Ann Doe", "Dashboard");
        Assert.Equal("Ann Doe", D.Element<Button>("ddlBtn").Text);
    }

    [Fact]
    public void MenuAndTilesOpenTheirPages()
    {
        token = Session.SignIn(Url);
        // Sam gets a dose two days ago before the app starts.
        LogDose(Session.ReadyPatient(Url, token), DateTime.Now.AddDays(-2));
        D.Start();
        foreach (var (taps, confirm, page) in new (string, string, Type)[]
        {
            ("MenuBtn stkContact1", null, typeof(ContactUs)), ("MenuBtn stkChangePass1", null, typeof(ChangePassword)),
            ("MenuBtn stkAboutUs", null, typeof(AboutUs)), ("MenuBtn stkTerms", null, typeof(TermsCons)),
            ("stkiconFirstList1", null, typeof(PatientList)), ("stkiconFirstList2", null, typeof(PracticeInfo)),
            ("stkiconFirstList3", null, typeof(EmergencyPlan)), ("stkiconSecondList1", null, typeof(ProtocolsPage)),
            ("stkLayoutNotifSetting", null, typeof(NotificationSetting)), ("stkLayoutDose", "OK", typeof(DoseScreen)),
            ("stkLayoutTime", null, typeof(Reaction)), ("Reaction", "OK", typeof(Reaction)), ("doseHistoryIcon", null, typeof(DoseHistory)),
        })
        {
            // The confirm answer is queued before the taps. An entry's taps are separated by
            // spaces, so the menu button is tapped before the menu item.
            if (confirm != null) D.Answer(confirm);
            foreach (var t in taps.Split(' ')) D.Tap(t);
            Assert.IsType(page, D.Top);
            BackToDashboard();
            // After a menu entry, stkHome1 closes the menu, and its absence from the screen proves
            // the menu is shut.
            if (taps.StartsWith("MenuBtn"))
            {
                D.Tap("stkHome1");
                Assert.DoesNotContain("#stkHome1", D.Screen());
            }
        }
        D.Tap("MenuBtn");
        D.Answer("Yes");
        D.Tap("stkLogout1");
        Assert.IsType<SignIn>(D.Top);
        Assert.False(Preferences.ContainsKey(Cryptography.Encryption("accessToken")));

        D.Back(); // signed out, Sign In's back leads to the welcome page, not the old dashboard
        Assert.IsType<MainPage>(D.Top);
        D.Tap("btnSignIn");
        D.Tap("toolbarSignIn"); // its back arrow
        Assert.IsType<MainPage>(D.Top);
        // Going back to the welcome page must leave no modal pages behind.
        Assert.Empty(D.Run(() => D.Window.Navigation.ModalStack));
    }

    [Theory]
    [InlineData(false, "stkiconFirstList2", null, "No Patient found. Please add a new patient.")]
    [InlineData(false, "stkLayoutDose", null, "No Patient found. Please add a new patient.")]
    [InlineData(true, "stkiconFirstList3", null, "Your patient profile has not yet been approved by your allergist. Please contact the office for assistance.")]
    [InlineData(true, "stkLayoutDose", "OK", "You cannot log any doses within the app until your emergency plan, protocol and starting dose have been configured.")]
    [InlineData(true, "Reaction", "OK", "You cannot log any reaction within the app until your emergency plan, protocol and starting dose have been configured.")]
    public void TilesSayWhenThereIsNoPatientOrItIsNotSetUp(bool patient, string tile, string confirm, string message)
    {
        token = Session.SignIn(Url);
        if (patient) AddPatient("Ann");
        D.Start();
        // Where a confirm is given, two alerts come up and the answers are used in queue order.
        // The message alert, answered OK, must be the last one.
        if (confirm != null) D.Answer(confirm);
        D.Answer("OK");
        D.Tap(tile);
        Assert.Equal($"alert \"ElnoLin\" \"{message}\" [OK]", D.LastAlert);
        Assert.IsType<PatientDashboard>(D.Top);
    }

    [Theory]
    [InlineData("", "check uncheck uncheck uncheck uncheck")]
    [InlineData("practice verify", "check check uncheck uncheck uncheck")]
    [InlineData("practice verify plan verifyplan", "check check check uncheck uncheck")]
    [InlineData("practice verify plan verifyplan protocol", "check check check check check")]
    [InlineData("palforzia verify plan", "check uncheck check uncheck -")]
    public void CheckMarksFollowThePatientsFlags(string steps, string marks)
    {
        token = Session.SignIn(Url);
        var id = AddPatient("Ann");
        var practice = "";
        // Each step's API call is run only for its effect, and the switch result is discarded.
        // "practice" and "palforzia" assign practice 2 or 1 and remember it for "plan". The
        // practice-admin calls carry no token. Any other step, here "protocol", assigns the
        // protocol. For example, "practice verify" gives "check check uncheck uncheck uncheck".
        foreach (var step in steps.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            _ = step switch
            {
                "practice" or "palforzia" => Session.Call(Url, "POST", $"patient/assign-practice/{id}", new { practiceId = practice = step == "practice" ? "2" : "1", isPalforziaOnlySelection = (step == "palforzia").ToString() }, token),
                "verify" => Session.Call(Url, "POST", $"/practice-admin/verify-patient/{id}"),
                "plan" => Session.Call(Url, "POST", $"patient/set-emergency-plan/{id}", new { practiceId = practice, emergencyPlan = new[] { new { emergencyPlanId = 1, emergencyPlanDoseId = 2 } }, sendVia = "" }, token),
                "verifyplan" => Session.Call(Url, "POST", $"/practice-admin/verify-emergency-plan/{id}"),
                _ => Session.Call(Url, "POST", $"/practice-admin/assign-protocol/{id}", new { protocolId = 2, protocolDoseNumber = 1, doseFrequencyId = 1, observationTimeInMins = 30 }),
            };
        D.Start();
        Assert.Equal(marks, Marks());
    }

    [Theory]
    [InlineData(30, 12, @"^00:1[78]:\d\d$", "")]
    [InlineData(60, 1, @"^00:5[89]:\d\d$", "")]
    [InlineData(30, 2 * 24 * 60, "^$", Completed)]
    [InlineData(30, null, "^00:00:00$", "")]
    public void CountdownRunsFromTheLastDose(int observation, int? minutesAgo, string shown, string message)
    {
        token = Session.SignIn(Url);
        var sam = Session.ReadyPatient(Url, token);
        // The observation time is set per row. With 30 minutes and a dose 12 minutes ago, the
        // countdown must show 00:17 or 00:18 and some seconds. Two days ago gives an empty label
        // and the Completed message. No dose gives 00:00:00.
        Session.Call(Url, "POST", $"protocol/set-patient-protocol/{sam}", new { practiceId = 2, protocolId = 2, protocolDoseNumber = 1, doseFrequencyId = 1, observationTimeInMins = observation, isConfirmedByPatient = true }, token);
        if (minutesAgo != null) LogDose(sam, DateTime.Now.AddMinutes(-minutesAgo.Value));
        D.Start();
        // Waits long enough for the countdown to update at least once before it is read.
        Thread.Sleep(1200);
        Assert.Matches(shown, Text("Lbl_ObservTime"));
        Assert.Equal(message, Text("lbl_obTimeMsg"));
    }

    [Fact]
    public void StartLocksBehindTheFingerprint()
    {
        token = Session.SignIn(Url);
        Session.ReadyPatient(Url, token);
        // The stub fails only the next touch, so the app starts locked and shows Authenticate
        // instead of the picker. The retry at 740 succeeds and unlocks the app.
        CrossFingerprint.NextTouchFails = true;
        D.Start();
        var screen = D.Screen();
        Assert.Contains("Button \"Authenticate\"", screen);
        Assert.DoesNotContain("#ddlBtn", screen);

        D.Tap("Authenticate");
        Assert.DoesNotContain("Authenticate", D.Screen());
        D.Tap("stkiconFirstList2");
        BackToDashboard();
        // Opening a page and coming back must not bring the lock back.
        Assert.Contains("Button #ddlBtn \"Sam Doe\"", D.Screen());
    }

    [Fact]
    public void NotificationShowsItsTextAndOpensItsPatientsSection()
    {
        token = Session.SignIn(Url);
        Session.ReadyPatient(Url, token);
        var ann = AddPatient("Ann");
        D.Start();
        D.Answer("OK");
        // A notification with type "1" for Ann shows its alert and opens Ann's practice page. The
        // dashboard underneath switches to Ann as well.
        D.Notify("1", ann, "Practice", "Please choose Ann's practice.");
        Assert.Contains("alert \"Practice\" \"Please choose Ann's practice.\" [OK]", D.Alerts);
        Assert.IsType<PracticeInfo>(D.Top);
        Assert.Contains("#lblPatientName \"Ann Doe\"", D.Screen());
        Assert.Equal("Ann Doe", D.Run(() => ((PatientDashboard)D.Window.Page).FindByName<Button>("ddlBtn").Text));

        D.Tap(1); // PracticeInfo's back arrow: the section opened once, the dashboard keeps Ann
        Assert.IsType<PatientDashboard>(D.Top);
        Assert.Equal("Ann Doe", D.Element<Button>("ddlBtn").Text);

        D.Answer("OK"); // a notification whose payload keys come plain
        // showalert is called directly with a dictionary and the raw JSON.
        D.Run(() => D.App.showalert(new() { ["title"] = "Dose", ["description"] = "Time for Ann's dose." }, "{\"messageFrom\":{\"payload\":{\"title\":\"Dose\",\"description\":\"Time for Ann's dose.\"}}}"));
        Assert.Equal("alert \"Dose\" \"Time for Ann's dose.\" [OK]", D.LastAlert);
    }

    [Fact]
    public void PickingAPatientWithoutAStoredTokenLeadsToSignIn()
    {
        token = Session.SignIn(Url);
        Session.ReadyPatient(Url, token);
        AddPatient("Ann");
        D.Start();
        // The stored access token is removed after start, so the next request made while switching
        // patients has no token.
        Preferences.Remove(Cryptography.Encryption("accessToken"));
        D.Tap("ddlBtn");
        D.Pick("lstView", "Ann Doe"); // the last dose's refresh fails without the token
        Assert.IsType<SignIn>(D.Top);
    }

    [Fact]
    public void DoseTileAlertsAFailedRequest()
    {
        token = Session.SignIn(Url);
        Session.ReadyPatient(Url, token);
        D.Start();
        // Stopping the server makes the tile's request fail. Two OKs are queued, and the last
        // alert must carry the connection error.
        Server.StopAsync().Wait();
        D.Answer("OK", "OK");
        D.Tap("stkLayoutDose");
        Assert.Contains("Connection refused", D.LastAlert);
        Assert.IsType<PatientDashboard>(D.Top);
    }

    [Theory]
    [InlineData("2", null, typeof(PracticeInfo))]
    [InlineData("4", null, typeof(EmergencyPlan))]
    [InlineData("10", "OK", typeof(DoseScreen))]
    [InlineData("8", null, typeof(ProtocolsPage))]
    [InlineData("20", "OK", typeof(Reaction))]
    [InlineData("6", null, typeof(PatientDashboard))]
    public void DeepLinkOpensTheSectionItsTypeNames(string type, string confirm, Type page)
    {
        token = Session.SignIn(Url);
        var sam = Session.ReadyPatient(Url, token);
        D.Start();
        D.Answer("OK");
        if (confirm != null) D.Answer(confirm);
        // The type number chooses the section that opens for Sam. Types "10" and "20" show a
        // confirm first, and type "6" stays on the dashboard.
        D.Notify(type, sam.ToString(), "ElnoLin", "News");
        Assert.IsType(page, D.Top);
        if (page == typeof(PatientDashboard)) return;
        D.Back();
        Assert.IsType<PatientDashboard>(D.Top);
    }

    [Fact]
    public void PatientListCardsSelectToggleOpenAndAdd()
    {
        token = Session.SignIn(Url);
        AddPatient("Ann");
        var bob = AddPatient("Bob");
        D.Start();
        D.Tap("stkiconFirstList1");
        Assert.IsType<PatientList>(D.Top);

        // "Yes" answers the deactivate question and "OK" the result alert. The server's isActive
        // flag is then checked.
        D.Answer("Yes", "OK");
        TapCard("Bob Doe", "Deactivate");
        Assert.Equal(["alert \"ElnoLin\" \"Do you want to Deactivate 'Bob Doe' ?\" [Yes] [Cancel]", "alert \"ElnoLin\" \"Patient Deactivated successfully\" [OK]"], D.Alerts.TakeLast(2));
        Assert.False((bool)Patient(bob)["isActive"]);
        D.Answer("Yes", "OK");
        TapCard("Bob Doe", "Reactivate");
        Assert.Equal("alert \"ElnoLin\" \"Patient Activated successfully\" [OK]", D.LastAlert);
        Assert.True((bool)Patient(bob)["isActive"]);

        TapCard("Bob Doe", "Info");
        Assert.IsType<PatientProfileDetail>(D.Top);
        D.Tap("backImage");
        D.Tap("Add New Patient");
        Assert.IsType<AddPateint>(D.Top);
        // The add page is popped through navigation instead of a tap.
        D.Run(() => D.Window.Navigation.PopModalAsync());

        TapCard("Bob Doe", "Dashboard");
        Assert.IsType<PatientDashboard>(D.Top);
        Assert.Equal("Bob Doe", D.Element<Button>("ddlBtn").Text);
    }

    [Fact]
    public void WithoutPatientsThePatientsTileOffersToAddOne()
    {
        token = Session.SignIn(Url);
        D.Start();
        D.Tap("stkiconFirstList1");
        // With no patients, the patients tile opens the add-patient prompt instead of the list.
        Assert.IsType<AddPatientDashboard>(D.Top);
        D.Tap("Add New Patient");
        Assert.IsType<AddPateint>(D.Top);
    }

    [Fact]
    public void ProfileEditsSavesAndChangesThePicture()
    {
        token = Session.SignIn(Url);
        var ann = AddPatient("Ann");
        D.Start();
        D.Tap("stkiconFirstList1");
        D.Tap("Info");
        // The profile opens read-only: its entries are disabled until Edit is tapped.
        Assert.Contains("Entry #txtfrstName \"Ann\" [First Name] (disabled)", D.Screen());

        D.Tap("Edit");
        D.Type("txtfrstName", "Anna Rose");
        D.Type("txtHeight", "125");
        D.Type("txtWeight", "23.5");
        D.Tap("RBMale");
        D.Date("txtDOB1", "2012-05-06");
        D.Answer("OK");
        D.Tap("Save Changes");
        Assert.Equal("alert \"ElnoLin\" \"Patient information updated successfully\" [OK]", D.LastAlert);
        Assert.Contains("Entry #txtfrstName \"Anna Rose\" [First Name] (disabled)", D.Screen());
        var p = Patient(ann);
        Assert.Equal("Anna Rose M 125 23.5", $"{p["firstName"]} {p["gender"]} {p["height"]} {p["weight"]}");
        // The date of birth is stored as Unix milliseconds of local midnight on the chosen date.
        Assert.Equal(new DateTimeOffset(new DateTime(2012, 5, 6)).ToUnixTimeMilliseconds(), (long)p["dob"]);

        var photo = Path.Combine(Dir, "face.png");
        // The server must hand these exact bytes back from the image URL that the profile shows.
        File.WriteAllBytes(photo, [0x89, 0x50, 0x4E, 0x47, 1, 2, 3]);
        D.Photo(photo);
        // "Choose Photo" answers the picture source prompt and "OK" the success alert.
        D.Answer("Choose Photo", "OK");
        D.Tap("Edit Picture");
        Assert.Equal("alert \"ElnoLin\" \"Patient Image updated successfully\" [OK]", D.LastAlert);
        var url = Patient(ann)["image"]["url"].ToString();
        Assert.Contains($"Image #btnCamera ({url})", D.Screen());
        Assert.Equal(File.ReadAllBytes(photo), new HttpClient().GetByteArrayAsync(url).Result);

        D.Tap("Edit");
        D.Answer("No");
        // Leaving edit mode answers "No" to saving. The list must still show the saved name and
        // the new picture's URL.
        D.Tap("backImage");
        Assert.StartsWith("choose \"Do you want to save changes?\"", D.LastAlert);
        Assert.IsType<PatientList>(D.Top);
        Assert.Contains("Anna Rose Doe", D.Screen());
        Assert.True(D.Run(() => D.Top.GetVisualTreeDescendants().OfType<Image>().Any(i => (i.Source as UriImageSource)?.Uri.ToString() == url)));
    }

    [Theory]
    [InlineData("txtfrstName", "", "Please enter user First Name")]
    [InlineData("txtlstName", "", "Please enter user Last Name")]
    [InlineData("txtHeight", "", "Please enter user Height")]
    [InlineData("txtWeight", "", "Please enter user Weight")]
    [InlineData("txtfrstName", "  ", "'First Name' cannot contain only blank space.")]
    [InlineData("txtlstName", " ", "'Last Name' cannot contain only blank space.")]
    [InlineData("txtHeight", "  ", "'Height' cannot contain blank space.")]
    [InlineData("txtWeight", " ", "'Weight' cannot contain blank space.")]
    [InlineData("txtHeight", "30 1", "'Height' must not be greater than 300 cm.")]
    [InlineData("txtWeight", "100 1", "'Weight' must not be greater than 1000 kg.")]
    public void ProfileSaveChecksTheFields(string field, string text, string message)
    {
        token = Session.SignIn(Url);
        var ann = AddPatient("Ann");
        D.Start();
        D.Tap("stkiconFirstList1");
        D.Tap("Info");
        D.Tap("Edit");
        // Each row empties, blanks or overfills one field. Every rejection must keep the page in
        // edit mode and leave the server's name, height and weight as they were.
        D.Type(field, text);
        D.Answer("OK");
        D.Tap("Save Changes");
        Assert.Equal($"alert \"ElnoLin\" \"{message}\" [OK]", D.LastAlert);
        Assert.Equal("Save Changes", D.Element<Button>("btnSave").Text);
        Assert.Equal("Ann 120 30", $"{Patient(ann)["firstName"]} {Patient(ann)["height"]} {Patient(ann)["weight"]}");
    }

    [Fact]
    public void ProfileSaveOfAHeightThatIsNoNumberDoesNotCrash()
    {
        token = Session.SignIn(Url);
        AddPatient("Ann");
        D.Start();
        D.Tap("stkiconFirstList1");
        D.Tap("Info");
        D.Tap("Edit");
        // A height with text in it must not close or break the page.
        D.Type("txtHeight", "120 cm");
        D.Answer("OK");
        D.Tap("Save Changes");
        Assert.IsType<PatientProfileDetail>(D.Top);
    }

    [Fact]
    public void ExpiredTokenOnListAndProfileIsRefreshedNotSignedOut()
    {
        token = Session.SignIn(Url);
        var ann = AddPatient("Ann");
        D.Start();
        D.Tap("stkiconFirstList1");
        // Writing an encrypted "expired" value makes the app's next request come back as
        // unauthorized.
        void Expire() => Preferences.Set(Cryptography.Encryption("accessToken"), Cryptography.Encryption("expired"));
        string Token() => Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), ""));

        Expire();
        D.Answer("Yes");
        TapCard("Ann Doe", "Deactivate"); // 401: the list refreshes the token and reloads
        Assert.IsType<PatientList>(D.Top);
        Assert.Contains("Ann Doe", D.Screen());
        Assert.NotEqual("expired", Token());
        // The window's root page staying the dashboard shows the app was not signed out.
        Assert.IsType<PatientDashboard>(D.Window.Page);

        D.Tap("Info");
        D.Tap("Edit");
        D.Type("txtHeight", "121");
        Expire();
        D.Answer("OK", "OK");
        D.Tap("Save Changes"); // 401: the profile refreshes the token and asks to save again
        D.Tap("Save Changes");
        // The first save gives the generic error and the second one succeeds.
        Assert.Equal(["alert \"ElnoLin\" \"Something went wrong. Please try again.\" [OK]", "alert \"ElnoLin\" \"Patient information updated successfully\" [OK]"], D.Alerts.TakeLast(2));
        // The test's own API calls then use the token that the app refreshed.
        token = Token();
        Assert.Equal("121", Patient(ann)["height"].ToString());
        Assert.IsType<PatientProfileDetail>(D.Top);
        Assert.IsType<PatientDashboard>(D.Window.Page);
    }
}
