/*
 * Drives the dosing flow from the dashboard through the dose screen, the pre-dose questions and
 * the dose log, then checks what the server stored through the patient's dose history.
 * StartAtDashboard must run first in every test, because it fills token and patient, which History
 * and the direct log-dose call depend on. The Open helpers nest: OpenDoseLog runs
 * OpenPreDoseQuestions, which runs OpenDoseScreen, so each one starts from the dashboard and ends
 * one screen deeper. Ms turns local clock times into the Unix milliseconds the history reports, so
 * expected times can be compared exactly.
 */
using System.Text.Json.Nodes;
using Microsoft.Maui.Storage;

namespace ElnoLin.Tests;

/// <summary>Dosing: log or skip (DoseScreen), the pre-dose questions, logging a dose (DoseLog).</summary>
public class DoseLogTests : PhoneTest
{
    /// <summary>
    /// The confirm button stays hidden until all three of these are tapped;
    /// PreDoseRuleDecidesWhetherToDose checks that it is still absent before each of the three
    /// taps.
    /// </summary>
    static readonly string[] Readiness = ["I have eaten a healthy snack.", "I am well-rested and relaxed.", "I have my emergency medication."];
    /// <summary>
    /// The alert shown when a chosen dosing time lies after the current time, whether the time
    /// picker or the log button rejects it.
    /// </summary>
    const string FutureTime = "alert \"ElnoLin\" \"DateTime cannot be more than current DateTime.\" [OK]";
    /// <summary>
    /// Both are set by StartAtDashboard; token is reassigned after an in-app renewal so later
    /// History calls use the renewed token.
    /// </summary>
    string token;
    int patient;

    /// <summary>A signed-in user whose patient is ready for dosing (practice 2, Peanut OIT at dose 1), on the dashboard.</summary>
    void StartAtDashboard()
    {
        token = Session.SignIn(Url);
        patient = Session.ReadyPatient(Url, token);
        D.Start();
        Assert.IsType<PatientDashboard>(D.Top);
    }

    void OpenDoseScreen()
    {
        D.Answer("OK"); // "You are about to log a dose for Sam Doe. ..."
        D.Tap("Dose");
        Assert.IsType<DoseScreen>(D.Top);
    }

    void OpenPreDoseQuestions()
    {
        OpenDoseScreen();
        D.Tap("Log Dose");
        D.Tap("Next");
        Assert.IsType<PreDoseQuestions>(D.Top);
    }

    void OpenDoseLog()
    {
        OpenPreDoseQuestions();
        foreach (var item in Readiness) D.Tap(item);
        D.Tap("btnIAMGoodDark");
        Assert.IsType<DoseLog>(D.Top);
    }

    /// <summary>
    /// Reads the stored doses for the current patient with the current token; tests call Single or
    /// Count on it, so the exact number of entries is part of each check.
    /// </summary>
    JsonArray History() => (JsonArray)Session.Call(Url, "GET", $"patient/patient-dose-history/{patient}", null, token)["doseHistory"];

    /// <summary>
    /// The DateTimeOffset constructor uses the local offset, so
    /// Ms(DateTime.Today.AddHours(23).AddMinutes(59)) is tonight's 23:59 local time in epoch
    /// milliseconds.
    /// </summary>
    static long Ms(DateTime local) => new DateTimeOffset(local).ToUnixTimeMilliseconds();

    [Fact]
    public void SkipReasonIsLoggedForTheConfirmedProtocol()
    {
        StartAtDashboard();
        OpenDoseScreen();
        var screen = D.Screen();
        Assert.Contains("For Sam Doe", screen);
        foreach (var option in new[] { "Log Dose", "Sick", "Forgot", "Dosing Refusal" }) Assert.Contains($"\"{option}\"", screen);

        // Next with no option picked must raise the selection alert and leave the screen open,
        // before a skip reason is chosen.
        D.Answer("OK");
        D.Tap("Next");
        Assert.Equal("alert \"ElnoLin\" \"Please select an option.\" [OK]", D.LastAlert);

        D.Tap("Sick");
        D.Answer("Yes", "OK");
        D.Tap("Next");
        Assert.Equal("alert \"ElnoLin\" \"The skipped dose was logged.\" [OK]", D.LastAlert);
        Assert.IsType<PatientDashboard>(D.Top);
        // Single fails unless the skip produced exactly one history entry, recorded against the
        // same protocol the ready patient is on.
        var log = History().Single();
        Assert.Equal("Skip Dose", (string)log["dose"]);
        Assert.Equal(2, (int)log["skipDoseReasonId"]);
        Assert.Equal(2, (int)log["protocolId"]);
    }

    [Theory]
    [InlineData(null, null, typeof(DoseLog))]
    [InlineData("Upper Respiratory Infection (Cold) without Persistent Cough and Generally Well", "Give the full dose.", typeof(DoseLog))]
    [InlineData("Vomiting and/or Diarrhea", "Give half the dose and watch closely afterwards.", typeof(DoseLog))]
    [InlineData("Active Asthma Symptoms", null, typeof(CustomeAlertBox))]
    [InlineData("Fever >/= 38 Degrees Celsius (100.4 Degrees Fahrenheit)|Vomiting and/or Diarrhea", null, typeof(CustomeAlertBox))] // a later allowing rule does not lift a forbidding one
    public void PreDoseRuleDecidesWhetherToDose(string condition, string message, Type next)
    {
        StartAtDashboard();
        OpenPreDoseQuestions();
        Assert.Contains("\"Fever >/= 38 Degrees Celsius (100.4 Degrees Fahrenheit)\"", D.Screen());
        foreach (var item in Readiness)
        {
            Assert.DoesNotContain("#btnIAMGoodDark", D.Screen());
            D.Tap(item);
        }
        // A '|' in the condition taps several conditions in order; null taps none, which must lead
        // straight to the dose log with no alert.
        if (condition != null) foreach (var c in condition.Split('|')) D.Tap(c);
        if (message != null) D.Answer("OK");
        D.Tap("btnIAMGoodDark");

        Assert.IsType(next, D.Top);
        // Allowing rules show their advice under the title "Alert", not the app's name as the
        // other alerts do.
        if (message != null) Assert.Equal($"alert \"Alert\" \"{message}\" [OK]", D.LastAlert);
        if (next == typeof(CustomeAlertBox))
        {
            // A forbidding rule opens the stop box; confirming a check with the allergist returns
            // to the dose screen, not the log.
            Assert.Contains("Skip the dose and call the clinic.", D.Screen());
            D.Tap("I have checked with my allergist");
            Assert.IsType<DoseScreen>(D.Top);
        }
    }

    [Fact]
    public void PreDoseQuestionsTellATimeOutOnce()
    {
        StartAtDashboard();
        TimeOut("dosing-rule/get-dosing-condition-rule-list/");
        OpenDoseScreen();
        D.Tap("Log Dose");
        D.Answer("OK");
        D.Tap("Next");
        // Comparing the tuple checks in one step that exactly one timeout occurred and that
        // exactly one generic error alert was the last one shown.
        Assert.Equal((1, $"alert \"ElnoLin\" \"{GlobalVariables.ErrorMsg}\" [OK]"), (TimedOut, D.LastAlert));
        Assert.IsType<PreDoseQuestions>(D.Top);
    }

    [Fact]
    public void LoggedDoseStartsTheDashboardCountdown()
    {
        StartAtDashboard();
        OpenDoseLog();
        var screen = D.Screen();
        Assert.Contains("For Sam Doe", screen);
        Assert.Contains("\"Peanut OIT\"", screen);
        Assert.Contains("\"• Peanut flour solution 1 mg/mL - 0.5 mL\"", screen);

        D.Tap("Change dose");
        D.Answer("OK");
        D.Tap("Confirm");
        // Confirming without changing the dose is refused, because the chosen dose must differ
        // from the most recent one.
        Assert.Equal("alert \"ElnoLin\" \"Please select a new dose other than the recent dose.\" [OK]", D.LastAlert);
        // The third radio item (index 2) is Dose 3, whose solution line then switches to the 10
        // mg/mL strength.
        D.Tap(D.Items().Where(i => i.Line.StartsWith("Radio")).ElementAt(2).N); // Dose 3
        D.Tap("Confirm");
        Assert.Contains("\"• Peanut flour solution 10 mg/mL - 0.5 mL\"", D.Screen());
        D.Tap("BtnStartLogdoseTimer");
        Assert.IsType<CustomeAlertBox>(D.Top);
        Assert.Contains("Thanks for logging your dose.", D.Screen());
        D.Tap("Log another dose");
        Assert.IsType<DoseLog>(D.Top);
        var log = History().Single();
        Assert.Equal("Dose 3", (string)log["dose"]);
        // The stored dosing time must fall within the last two minutes, showing the log used the
        // current time.
        Assert.InRange((long)log["dosingTime"], Ms(DateTime.Now.AddMinutes(-2)), Ms(DateTime.Now));

        D.Tap("backImage");
        D.Tap("backImage");
        D.Tap("toolbarDoseScreen");
        Assert.IsType<PatientDashboard>(D.Top);
        // Waits up to 30 × 100 ms = 3 s for the observation clock to leave 00:00:00, then expects
        // a countdown near thirty minutes.
        for (var i = 0; i < 30 && D.Screen().Contains("#Lbl_ObservTime \"00:00:00\""); i++) Thread.Sleep(100); // the clock ticks each second
        Assert.Matches(@"#Lbl_ObservTime ""00:(29|30):\d\d""", D.Screen());
    }

    [Theory]
    [InlineData(1, null, true)]
    [InlineData(7, null, false)]
    [InlineData(1, "half a dose", false)]
    public void SameProtocolWithinSixHoursAsksFirst(int hoursAgo, string manualEntry, bool asked)
    {
        StartAtDashboard();
        // Seeds an earlier dose for the same protocol hoursAgo hours back; a manual entry is sent
        // without a dose number.
        Session.Call(Url, "PUT", "dose-logging/log-dose", new { patientId = patient.ToString(), protocolId = "2", protocolDoseNumber = manualEntry == null ? "1" : null, dosingTime = Ms(DateTime.Now.AddHours(-hoursAgo)), manualDoseEntry = manualEntry }, token);
        OpenDoseLog();
        if (manualEntry != null) D.Type("txtManualEntry", manualEntry);
        if (asked) D.Answer("Cancel");
        D.Tap("BtnStartLogdoseTimer");

        // Only a numbered dose within six hours prompts: 1 hour ago prompts, 7 hours ago does not,
        // and a manual entry does not even at 1 hour.
        Assert.Equal(asked, D.Alerts.Contains($"alert \"ElnoLin\" \"{GlobalVariables.sameDoseWithInSixHours}\" [Yes] [Cancel]"));
        // Cancelling the prompt logs nothing, leaving only the seeded dose; otherwise the new dose
        // makes two, and OK moves on to the reaction screen.
        Assert.Equal(asked ? 1 : 2, History().Count);
        if (!asked)
        {
            D.Tap("OK");
            Assert.IsType<Reaction>(D.Top);
        }
    }

    [Theory]
    [InlineData(-1, -1, false)] // yesterday 23:59
    [InlineData(-1, 0, true)]   // 23:59 picked for yesterday, then the day changed to today: the log button refuses it
    [InlineData(0, 0, true)]    // 23:59 today: the time picker refuses it and goes back to now
    public void FutureDosingTimeIsRefused(int dayOfTime, int dayOfLog, bool refused)
    {
        StartAtDashboard();
        OpenDoseLog();
        D.Tap("imageBtn");
        D.Date("calender", DateTime.Today.AddDays(dayOfTime).ToString("yyyy-MM-dd"));
        // Choosing 23:59 on today's date is rejected by the picker itself, so its alert is
        // answered first.
        if (dayOfTime == 0) D.Answer("OK");
        D.Time("dtPicker", "23:59");
        D.Date("calender", DateTime.Today.AddDays(dayOfLog).ToString("yyyy-MM-dd"));
        // Moving the date after the time was set raises another alert, answered before logging.
        if (dayOfTime != dayOfLog) D.Answer("OK");
        D.Tap("BtnStartLogdoseTimer");

        Assert.Equal(refused, D.Alerts.Contains(FutureTime));
        var times = History().Select(l => (long)l["dosingTime"]).ToList();
        // Tonight's 23:59 must never be stored; yesterday's 23:59 is stored only in the case that
        // was not refused.
        Assert.DoesNotContain(Ms(DateTime.Today.AddHours(23).AddMinutes(59)), times);
        Assert.Equal(!refused, times.Contains(Ms(DateTime.Today.AddDays(-1).AddHours(23).AddMinutes(59))));
    }

    [Fact]
    public void ExpiredTokenOnDoseLogIsRenewedNotSignedOut()
    {
        StartAtDashboard();
        OpenPreDoseQuestions();
        foreach (var item in Readiness) D.Tap(item);
        // Preference keys and values are both stored encrypted, so the token is replaced by
        // writing the encrypted key with an encrypted bad value.
        Preferences.Set(Cryptography.Encryption("accessToken"), Cryptography.Encryption("expired"));
        D.Tap("btnIAMGoodDark");

        Assert.IsType<DoseLog>(D.Top);
        // Renewal must keep the user signed in and store a different token that the server accepts
        // for a protected route.
        Assert.Equal("1", Preferences.Get("loginStatus", ""));
        var renewed = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), ""));
        Assert.NotEqual("expired", renewed);
        Session.Call(Url, "GET", "patient/list", null, renewed);
    }

    [Theory]
    [InlineData("BtnStartLogdoseTimer", false)]
    [InlineData("BtnStartLogdoseTimer", true)]
    [InlineData("palforziaFrame", false)] // the protocol is picked again from the list
    public void LapsedTokenOnDoseLogIsRenewedOrSignsOutWithoutLogging(string step, bool removed)
    {
        StartAtDashboard();
        OpenDoseLog();
        // Removing the token forces sign-out; replacing it with a bad value must be renewed
        // instead.
        if (removed) Preferences.Remove(Cryptography.Encryption("accessToken"));
        else Preferences.Set(Cryptography.Encryption("accessToken"), Cryptography.Encryption("expired"));
        D.Tap(step);
        // Tapping the protocol frame opens a list, and the first row is picked again so the log
        // returns to the same protocol.
        if (step == "palforziaFrame") D.Tap(D.Items().First(i => i.Line.StartsWith("row")).N);

        if (removed)
        {
            Assert.IsType<SignIn>(D.Top);
            Assert.Empty(History());
            return;
        }
        Assert.IsType<DoseLog>(D.Top);
        Assert.Contains("\"• Peanut flour solution 1 mg/mL - 0.5 mL\"", D.Screen());
        // The renewed token is read back so History calls the server with a token it still
        // accepts.
        token = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), ""));
        Assert.Empty(History());
        D.Tap("BtnStartLogdoseTimer");
        Assert.IsType<CustomeAlertBox>(D.Top);
        Assert.Single(History());
    }

    [Fact]
    public void ClearedCalendarSelectionEmptiesTheDate()
    {
        StartAtDashboard();
        OpenDoseLog();
        D.Tap("imageBtn");
        var calendar = D.Element<CalendarView.MAUI.CalendarView>("calender");
        // Clearing the calendar's selection must leave the date label empty rather than keep the
        // previous date.
        D.Run(() => calendar.SelectedDate = null);
        D.Tap("imageBtn");
        Assert.Contains("#dateLabel \"\"", D.Screen());
    }
}
