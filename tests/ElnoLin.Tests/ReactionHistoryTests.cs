/*
 * Exercises logging a reaction, the emergency action plan that follows it, and the dose history,
 * with patients made ready through Session calls and Ready giving the first one a verified plan
 * with a dose for each of three categories. Doses and reactions are written straight to the server
 * using millisecond times from Ms, the app is driven through D, and History reads the stored log
 * back with whatever access token the app holds at that moment, so a renewal during a test does
 * not break the check. DoseLogTimeState is a shared singleton: Ready clears it, and one test sets
 * it to mark a dose as running.
 */
using System.Text.Json.Nodes;
using ElnoLin.StateManagement;
using Microsoft.Maui.Storage;

namespace ElnoLin.Tests;

/// <summary>Logging a reaction, giving the treatment of the emergency action plan, the dose history.</summary>
public class ReactionHistoryTests : PhoneTest
{
    /// <summary>
    /// The plan's treatments as the app shows them; the theory joins several with "|".
    /// </summary>
    const string Epi = "Epinephrine Auto-Injector 0.3 mg", Cetirizine = "Antihistamine (Cetirizine) 10 mg", Albuterol = "Albuterol Inhaler 2 puffs";
    const string Future = "DateTime cannot be more than current DateTime.";
    string token;
    int id;

    /// <summary>
    /// Local time to Unix milliseconds, e.g. DateTime.Now.AddMinutes(-5) gives the value from five
    /// minutes ago.
    /// </summary>
    static long Ms(DateTime t) => new DateTimeOffset(t).ToUnixTimeMilliseconds();

    // A signed-in user and a patient whose verified plan treats every symptom.
    void Ready()
    {
        token = Session.SignIn(Url);
        id = Session.ReadyPatient(Url, token);
        var plan = new[] { new { emergencyPlanId = 1, emergencyPlanDoseId = 3 }, new { emergencyPlanId = 2, emergencyPlanDoseId = 6 }, new { emergencyPlanId = 3, emergencyPlanDoseId = 8 } };
        Session.Call(Url, "POST", $"patient/set-emergency-plan/{id}", new { practiceId = "2", emergencyPlan = plan, sendVia = "" }, token);
        Session.Call(Url, "POST", $"/practice-admin/verify-emergency-plan/{id}");
        // The state is static and outlives a test, so a running dose from an earlier test would
        // otherwise be picked up.
        DoseLogTimeState.Instance.ClearDoseTimeObj();
    }

    /// <summary>
    /// patient 0 means this test's patient; every dose is logged for protocol 2, dose 1, and its
    /// log id is returned.
    /// </summary>
    int LogDose(DateTime at, int patient = 0) => (int)Session.Call(Url, "PUT", "dose-logging/log-dose",
        new { patientId = (patient == 0 ? id : patient).ToString(), protocolId = "2", protocolDoseNumber = "1", dosingTime = Ms(at) }, token)["loggedDose"]["id"];

    // Read with the app's current token (the app may have renewed it).
    JsonArray History() => (JsonArray)Session.Call(Url, "GET", $"patient/patient-dose-history/{id}",
        token: Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), "")))["doseHistory"];

    // The dashboard's own start may alert a failure of its own (not these tests'): it is dismissed.
    void StartDashboard()
    {
        // Only an unanswered alert is dismissed; any other failure of D.Start still fails the
        // test.
        try { D.Start(); }
        catch (InvalidOperationException e) when (e.Message.StartsWith("unanswered alert")) { D.Answer("OK"); }
        Assert.IsType<PatientDashboard>(D.Top);
    }

    /// <summary>
    /// Counts only the cells of the history list, not other lists on the page.
    /// </summary>
    int HistoryRows() => D.Items().Count(i => i.E is Cell && ReferenceEquals(i.List, D.Element("ListViewHistory")));

    void OpenReaction(params string[] symptoms)
    {
        StartDashboard();
        D.Answer("OK");
        D.Tap("Reaction");
        Assert.IsType<Reaction>(D.Top);
        foreach (var s in symptoms) D.Tap(s);
    }

    [Fact]
    public void ReactionToThisRunsDoseOpensItsPlan()
    {
        Ready();
        // A dose five minutes ago marked as the running dose, so the reaction attaches to it.
        var dosingTime = DateTime.Now.AddMinutes(-5);
        var doseLogId = LogDose(dosingTime);
        DoseLogTimeState.Instance.SetDoseTimeObj(new DoseLogTimeModel { id = doseLogId, patientId = id, dosingTime = Ms(dosingTime) });
        OpenReaction();
        D.Answer("OK");
        D.Tap("Submit");
        Assert.Equal("alert \"ElnoLin\" \"Please select at least one symptom.\" [OK]", D.LastAlert);

        D.Tap("Hives or rash");
        D.Tap("Wheezing or shortness of breath");
        D.Answer("OK");
        D.Tap("Submit");
        Assert.IsType<EmergencyActionPlan>(D.Top);
        var texts = D.Items().Select(i => i.Text).ToList();
        Assert.Contains("For Sam Doe", texts);
        Assert.Contains("+1-800-555-0199", texts);
        Assert.Contains(Cetirizine, texts);
        Assert.Contains(Albuterol, texts);
        Assert.DoesNotContain("dateLabelfrm", D.Screen()); // the dose's observation time is running: no date to pick

        // The reaction went onto the logged dose rather than onto a new entry.
        var log = Assert.Single(History());
        Assert.Equal(doseLogId, (int)log["id"]);
        Assert.Equal(["Hives or rash", "Wheezing or shortness of breath"], log["reactionDataList"].AsArray().Select(r => (string)r["symptom"]));
    }

    [Fact]
    public void TreatmentGivenIsLoggedThenDashboard()
    {
        Ready();
        StartDashboard();
        // Reached from Medication Time here rather than from Reaction, and with no running dose
        // set.
        D.Tap("Medication Time");
        D.Tap("Throat tightness or trouble swallowing");
        D.Answer("OK");
        D.Tap("Submit");
        Assert.IsType<EmergencyActionPlan>(D.Top);
        D.Tap("lblemergencyNo");
        Assert.Contains("opens tel:+1-800-555-0199", D.Log);

        // An expired access token is renewed, not a sign-out, and the treatment is sent once more.
        Preferences.Set(Cryptography.Encryption("accessToken"), Cryptography.Encryption("expired"));
        D.Tap("Treatment Given");
        Assert.IsType<PostReactionInstruction>(D.Top);
        Assert.NotEqual("expired", Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), "")));

        var log = Assert.Single(History());
        // With no running dose, the reaction is logged on its own.
        Assert.Equal("Standalone Reaction", (string)log["dose"]);
        var reaction = log["reactionDataList"][0];
        Assert.Equal(Epi, (string)reaction["treatment"]);
        Assert.NotNull(reaction["treatmentTimeStamp"]);

        D.Tap("lblemergencyNo2");
        Assert.Contains("opens tel:911", D.Log);
        // Leaving may raise an alert of its own, which is answered before the dashboard is
        // checked.
        try { D.Tap("Go to Dashboard"); }
        catch (InvalidOperationException e) when (e.Message.StartsWith("unanswered alert")) { D.Answer("OK"); }
        Assert.IsType<PatientDashboard>(D.Top);
    }

    [Fact]
    public void FutureTimesAreRefused()
    {
        Ready();
        OpenReaction("Hives or rash");
        // The date picker refuses a future date outright.
        Assert.Throws<InvalidOperationException>(() => D.Date("calender", DateTime.Today.AddDays(1).ToString("yyyy-MM-dd")));
        // 23:59 today is later than now, so Submit refuses it and nothing is stored.
        D.Time("dtPicker", "23:59");
        D.Answer("OK");
        D.Tap("Submit");
        Assert.Contains(Future, D.LastAlert);
        Assert.Empty(History());

        D.Time("dtPicker", DateTime.Now.ToString("HH:mm"));
        D.Answer("OK");
        D.Tap("Submit");
        Assert.IsType<EmergencyActionPlan>(D.Top);
        // Reopens the treatment time picker; a time after now and a time before the reaction are
        // both refused.
        D.Tap("timePickerStk");
        D.Answer("OK");
        D.Time("dtPicker", "23:59");
        Assert.Contains(Future, D.LastAlert);
        D.Answer("OK");
        D.Time("dtPicker", "00:00");
        Assert.Contains("Treatment time cannot be before", D.LastAlert);
    }

    [Theory]
    [InlineData(Cetirizine + "|" + Epi, Epi + " GIVE FIRST!|" + Cetirizine)]
    [InlineData(Cetirizine + "|" + Albuterol + "|" + Epi, Epi + " GIVE FIRST!|" + Cetirizine + "|" + Albuterol)]
    [InlineData(Cetirizine + "|" + Albuterol, Cetirizine + "|" + Albuterol)]
    public void EpinephrineIsGivenFirst(string treatments, string shown)
    {
        D.Start();
        var now = Ms(DateTime.Now).ToString();
        D.Answer("OK");
        // Built directly with five-digit-free arguments: the treatments list, an empty symptom
        // list and the current time for both times.
        D.Run(() => D.Window.Navigation.PushModalAsync(new EmergencyActionPlan(new Patient { id = "1", Name = "Sam Doe" }, "", treatments.Split('|').ToList(), [], 1, now, now, false)));
        var texts = D.Items().Select(i => i.Text).ToList();
        // The treatment rows come right after the "Don't hesitate" line.
        var first = texts.FindIndex(t => t.StartsWith("Don't hesitate")) + 1;
        Assert.Equal(shown.Split('|'), texts.Skip(first).Take(shown.Split('|').Length));
    }

    [Fact]
    public void DoseHistoryShowsCommentsAndDeletes()
    {
        Ready();
        var other = Session.ReadyPatient(Url, token, firstName: "Kim");
        var doseLogId = LogDose(DateTime.Now.AddHours(-2));
        Session.Call(Url, "POST", "dose-logging/log-reaction", new { patientId = id.ToString(), doseLogId, reactionTime = Ms(DateTime.Now.AddHours(-1)).ToString(), symptoms = new[] { new { id = 2, reactionType = "2" } } }, token);
        Session.Call(Url, "PUT", "dose-logging/skip-dose", new { patientId = id.ToString(), protocolId = "2", skipDoseReasonId = "3", dosingTime = Ms(DateTime.Now.AddDays(-1)) }, token);
        LogDose(DateTime.Now.AddHours(-3), other);
        StartDashboard();
        D.Tap("Dose History");
        Assert.IsType<DoseHistory>(D.Top);
        // Two rows, the dose and the skip; the other patient's dose is not listed.
        Assert.Equal(2, HistoryRows());
        Assert.Contains("Hives or rash | -", D.Screen()); // the newest row's reaction, not yet treated

        D.Tap("Skip Dose");
        // Tapping the skip row shows its reason.
        Assert.Equal("Recent Reaction", D.Find("reasonLabel").Text);
        Thread.Sleep(500); // two row taps within 500 ms are a double tap
        D.Tap("Dose 1");
        D.Type("commentEntryRef", "Itchy after the dose");
        D.Tap("Add comment");
        D.Tap("Edit comment");
        D.Type("commentEntryRef", "Itchy, settled in 20 minutes");
        D.Tap("Save");
        // Both the add and the edit confirm with a toast.
        Assert.Equal(["Your comment has been saved.", "Your comment has been saved."], D.Toasts);
        Assert.Equal("Itchy, settled in 20 minutes", (string)History()[0]["comment"]);

        // Three alerts arise in turn around the double-tap delete, each answered OK.
        D.Answer("OK", "OK", "OK");
        D.DoubleTap("Skip Dose");
        Assert.Contains("has been deleted successfully.", D.LastAlert);
        // Only the logged dose is left after the skip is deleted.
        Assert.Single(History());

        D.Tap("DoseHistoryBtn");
        // Switching patient shows only that patient's rows.
        D.Pick("PatientLstView", "Kim Doe");
        Assert.Equal("Kim Doe", D.Find("DoseHistoryBtn").Text);
        Assert.Equal(1, HistoryRows());
    }

    [Fact]
    public void DoseHistoryTellsATimeOutOnceAndAsksNoMore()
    {
        Ready();
        LogDose(DateTime.Now.AddHours(-1));
        StartDashboard();
        var timedOut = $"alert \"ElnoLin\" \"{GlobalVariables.ErrorMsg}\" [OK]";
        foreach (var path in new[] { "patient/list", "patient/patient-dose-history/" })
        {
            TimeOut(path);
            // Reset for each path so each round counts its own time-outs.
            TimedOut = 0;
            D.Answer("OK");
            D.Tap("Dose History");
            Assert.Equal((1, timedOut), (TimedOut, D.LastAlert));
            // Closes the history page so the next round opens it afresh.
            D.Run(() => D.Window.Navigation.PopModalAsync());
        }
    }

    [Fact]
    public void CommentMustBeNewText()
    {
        Ready();
        LogDose(DateTime.Now.AddHours(-1));
        StartDashboard();
        D.Tap("Dose History");
        D.Answer("Ok");
        D.Tap("Add comment");
        // An empty comment is refused.
        Assert.Contains("Please enter a comment.", D.LastAlert);
        D.Type("commentEntryRef", "Fine");
        D.Tap("Add comment");
        D.Tap("Edit comment");
        D.Answer("Ok");
        // Saving the same text is refused, so only the first add's toast appears and the stored
        // comment stays "Fine".
        D.Tap("Save");
        Assert.Contains("Please update your comment.", D.LastAlert);
        Assert.Single(D.Toasts);
        Assert.Equal("Fine", (string)History()[0]["comment"]);
    }
}
