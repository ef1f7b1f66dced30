/*
 * Tests adding a patient, choosing and verifying a practice, saving notification settings, and the
 * forced-update popup, checking both the app's screens and what the server stored. Setup bypasses
 * the app: SignedIn creates and logs in an account through the server's HTTP routes and writes the
 * preferences the app reads when it starts. SignedIn must run before AddPatient and Get, because
 * it creates the api client and sets its bearer token. Each test then starts the app, drives its
 * screens, and reads the server back with Get to confirm the result.
 */
using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json.Nodes;
using Dallanex;
using Microsoft.Maui.Storage;

namespace ElnoLin.Tests;

/// <summary>Adding a patient, its practice and notification settings, and the update popup: AddPateint, PracticeInfo,
/// NotificationSetting, VersionCheckAlert.</summary>
public class PatientSetupTests : PhoneTest
{
    /// <summary>
    /// Created in SignedIn with the dev API base address and the logged-in user's bearer token, and
    /// shared by AddPatient, Get and the verify call.
    /// </summary>
    HttpClient api;

    [Fact]
    public void AddPatientFromTheListSavesAndTheListReloads()
    {
        SignedIn();
        AddPatient("Ann", "Lee");
        D.Start();
        D.Tap("stkiconFirstList1");
        D.Tap("Add New Patient");
        Assert.IsType<AddPateint>(D.Top);
        Fill("Bo", "Lee", "2015-03-04", "120", "30");
        D.Tap("Female");
        D.Answer("OK");
        D.Tap("Save");
        Assert.Equal("alert \"ElnoLin\" \"Patient added successfully.\" [OK]", D.LastAlert);
        Assert.IsType<PatientList>(D.Top);
        Assert.Contains("Bo Lee", D.Screen());
        // The new patient is expected at index 1, after the one AddPatient created before the app
        // started.
        var p = Get("patient/list")["data"][1];
        Assert.Equal("F 120 30", $"{p["gender"]} {p["height"]} {p["weight"]}");
        // The picked date is local midnight on 4 March 2015, so its epoch milliseconds depend on
        // the local offset, the same way the app converts it.
        Assert.Equal(new DateTimeOffset(new DateTime(2015, 3, 4)).ToUnixTimeMilliseconds(), (long)p["dob"]);
    }

    [Fact]
    public void AddPatientChecksTheFormAsTheProfileDoes()
    {
        SignedIn();
        AddPatient("Ann", "Lee");
        D.Start();
        D.Tap("stkiconFirstList1");
        D.Tap("Add New Patient");
        // Answers the alert, taps Save, and requires that exact message while the form stays open,
        // so nothing is submitted.
        void Expect(string message)
        {
            D.Answer("OK");
            D.Tap("Save");
            Assert.Equal($"alert \"ElnoLin\" \"{message}\" [OK]", D.LastAlert);
            Assert.IsType<AddPateint>(D.Top);
        }
        Expect("Please enter user First Name");
        D.Type("txtfrstName", "Bo");
        Expect("Please enter user Last Name");
        D.Type("txtlstName", "Lee");
        Expect("Please enter user DOB");
        // A date three days ahead cannot be kept, because the picker holds the date at today or
        // earlier.
        D.Date("txtDOB1", DateTime.Today.AddDays(3).ToString("yyyy-MM-dd"));
        Assert.True(D.Element<DatePicker>("txtDOB1").Date <= DateTime.Today);
        D.Date("txtDOB1", "2016-01-02");
        Expect("Please enter user Height");
        D.Type("txtHeight", "120");
        Expect("Please enter user Weight");
        D.Type("txtWeight", "30");
        foreach (var (field, text, message) in new[]
        {
            ("txtfrstName", "  ", "'First Name' cannot contain only blank space."),
            ("txtlstName", " ", "'Last Name' cannot contain only blank space."),
            ("txtHeight", "12 0", "'Height' cannot contain blank space."),
            ("txtWeight", "3 0", "'Weight' cannot contain blank space."),
            ("txtHeight", "301", "'Height' must not be greater than 300 cm."),
            ("txtWeight", "1001", "'Weight' must not be greater than 1000 kg."),
        })
        {
            // Each bad value is restored after its check, so every later case has only one invalid
            // field.
            var old = D.Element<Entry>(field).Text;
            D.Type(field, text);
            Expect(message);
            D.Type(field, old);
        }
        // The total stays 1, so none of the rejected forms reached the server.
        Assert.Equal(1, (int)Get("patient/list")["total"]);
    }

    [Fact]
    public void PracticeIsChosenShownChangedAndVerified()
    {
        SignedIn();
        var id = AddPatient("Ann", "Lee");
        D.Start();
        D.Tap("stkiconFirstList2");
        Assert.IsType<PracticeInfo>(D.Top);
        // No phone line appears until a practice has been chosen.
        Assert.DoesNotContain("Phone:", D.Screen());
        D.Answer("OK");
        D.Tap("Submit");
        Assert.Equal("alert \"ElnoLin\" \"Please select a practice.\" [OK]", D.LastAlert);

        D.Pick("pkrPractice", "Lakeside Allergy Clinic");
        D.Answer("OK");
        D.Tap("Submit");
        Assert.Contains("Lakeside Allergy Clinic has been chosen", D.LastAlert);
        Assert.IsType<PatientDashboard>(D.Top);

        D.Tap("stkiconFirstList2");
        var screen = D.Screen();
        foreach (var shown in new[] { "\"Lakeside Allergy Clinic\"", "Phone: (800) 555-0199", "Emergency: 18005550199", "Address: 25 Lake Road, Madison, WI 53703", "\"Not yet verified by your allergist\"", "Switch #swPalforzia off" })
            Assert.Contains(shown, screen);

        D.Pick("pkrPractice", "Palforzia Practice");
        D.Tap("swPalforzia");
        D.Answer("OK");
        D.Tap("Submit");
        var info = Get("patient/get-assigned-practice/" + id)["patientPracticeInfo"];
        // Switching practice and turning the switch on must store practice id "1" with the
        // only-selection flag true.
        Assert.Equal(("1", true), (info["practiceId"].ToString(), (bool)info["isPalforziaOnlySelection"]));

        // An absolute URI overrides the client's base address, so the admin route is called
        // outside the dev API path while still sending the bearer header.
        api.PostAsync(Url + "/practice-admin/verify-patient/" + id, null).Result.EnsureSuccessStatusCode();
        D.Tap("stkiconFirstList2");
        // Leaving and reopening the practice screen makes it load again, so the verified status
        // set on the server shows up.
        D.Tap("toolbarPractice");
        D.Tap("stkiconFirstList2");
        Assert.Contains("\"Verified by your allergist\"", D.Screen());
    }

    [Fact]
    public void NotificationSettingsAreLoadedAndSaved()
    {
        SignedIn();
        var id = AddPatient("Ann", "Lee");
        D.Start();
        D.Tap("stkLayoutNotifSetting");
        Assert.IsType<NotificationSetting>(D.Top);
        Assert.Contains("Switch #swDoseReminder off", D.Screen());
        D.Tap("swDoseReminder");
        D.Time("tpFirstDose", "08:30");
        D.Time("tpSecondDose", "14:00");
        D.Time("tpThirdDose", "20:15");
        D.Tap("swMissedDose");
        D.Pick("pkrAlertAfter", "2");
        D.Tap("swObservationTimer");
        D.Answer("OK");
        D.Tap("Save");
        Assert.Equal("alert \"ElnoLin\" \"Notification settings saved.\" [OK]", D.LastAlert);
        Assert.IsType<PatientDashboard>(D.Top);
        var n = Get("user/get-notification-setting/" + id)["notificationSetting"];
        // All seven stored fields are joined into one string, so a single assertion checks them
        // together, times as HH:mm.
        Assert.Equal("true true true 08:30 14:00 20:15 2", $"{n["doseReminder"]} {n["missedDoseAlert"]} {n["observationTimer"]} {n["firstDoseTime"]} {n["secondDoseTime"]} {n["thirdDoseTime"]} {n["alertAfterDosageMissed"]}");

        D.Tap("stkLayoutNotifSetting");
        var screen = D.Screen();
        foreach (var shown in new[] { "Switch #swDoseReminder on", "TimePicker #tpFirstDose 08:30", "TimePicker #tpThirdDose 20:15", "Switch #swMissedDose on", "Picker #pkrAlertAfter \"2\"", "Switch #swObservationTimer on" })
            Assert.Contains(shown, screen);
    }

    [Fact]
    public void OutdatedAppShowsUpdatePopupThatOpensTheStore()
    {
        SignedIn();
        AddPatient("Ann", "Lee");
        D.Start();
        Assert.IsType<PatientDashboard>(D.Top);
        // An installed app older than the seed's minimum version (1.0); the check runs when the dashboard appears again.
        var dashboard = D.Top;
        // Sets the dashboard's private version field by reflection; if the field were renamed,
        // GetField would return null and SetValue would throw.
        D.Run(() => typeof(PatientDashboard).GetField("versionNumber", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dashboard, "0.9"));
        D.Tap("stkLayoutNotifSetting");
        // Returning to the dashboard makes the version check run again, now against the lowered
        // version.
        D.Tap("toolbarNotifSetting");
        Assert.IsType<VersionCheckAlert>(D.Top);
        Assert.Contains("must be installed", D.Screen());
        D.Tap("Update");
        Assert.Contains("opens https://play.google.com/store/apps/details?id=com.elnolin.elnolin", D.Log);
        // After the store is opened the popup remains on top, so the app cannot be used until it
        // is updated.
        Assert.IsType<VersionCheckAlert>(D.Top);
    }

    /// <summary>
    /// Fills the five text and date fields in form order; gender is chosen separately.
    /// </summary>
    void Fill(string first, string last, string dob, string height, string weight)
    {
        D.Type("txtfrstName", first);
        D.Type("txtlstName", last);
        D.Date("txtDOB1", dob);
        D.Type("txtHeight", height);
        D.Type("txtWeight", weight);
    }

    // Setup through the server's routes, then the preferences SignIn writes (and the test's own subscription).
    void SignedIn()
    {
        api = new HttpClient { BaseAddress = new Uri(Url + "/dev/api/v1/") };
        var account = new { firstName = "Pat", lastName = "Parent", emailId = "pat@example.com", password = "Secret#123", confirmPassword = "Secret#123", deviceToken = "", osType = "android" };
        api.PostAsJsonAsync("user/signup", account).Result.EnsureSuccessStatusCode();
        api.PutAsJsonAsync("user/verify-terms-of-use", account).Result.EnsureSuccessStatusCode();
        var login = JsonNode.Parse(api.PostAsJsonAsync("user/login", account).Result.Content.ReadAsStringAsync().Result);
        // Every later api request sends this bearer token.
        api.DefaultRequestHeaders.Authorization = new("Bearer", login["accessToken"].ToString());
        // The app reads these preferences as a signed-in session, with key names and values
        // encrypted the same way the app stores them.
        Preferences.Set("loginStatus", "1");
        Preferences.Set(Cryptography.Encryption("accessToken"), Cryptography.Encryption(login["accessToken"].ToString()));
        Preferences.Set(Cryptography.Encryption("refreshToken"), Cryptography.Encryption(login["refreshToken"].ToString()));
        Preferences.Set(Cryptography.Encryption("id"), Cryptography.Encryption(login["user"]["id"].ToString()));
        // A subscription expiry thirty days ahead in UTC, so the app does not block for an expired
        // subscription.
        Setting.SubExpirationDate = DateTime.UtcNow.AddDays(30).ToString("yyyy-MM-dd HH:mm:ss");
    }

    string AddPatient(string first, string last)
    {
        var r = api.PostAsJsonAsync("patient/add", new { firstName = first, lastName = last, aka = "", gender = "F", dob = "946684800000", height = "120", weight = "30" }).Result;
        // Returns the server-assigned patient id as a string for building route paths.
        return JsonNode.Parse(r.Content.ReadAsStringAsync().Result)["patient"]["id"].ToString();
    }

    /// <summary>
    /// GetStringAsync throws on a non-success status, so a failed read stops the test here instead
    /// of returning partial JSON.
    /// </summary>
    JsonNode Get(string path) => JsonNode.Parse(api.GetStringAsync(path).Result);
}
