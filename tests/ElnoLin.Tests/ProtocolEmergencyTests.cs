/*
 * Drives the app's protocols page and emergency plan on the phone against the in-process server,
 * with the patient, its practice verification and its protocol assignments made through Session
 * calls before the dashboard starts. Each test answers an alert just before the tap that raises
 * it, then checks both the screen and what the server stored, reading protocols back through
 * Protocol and Values. The expired-token tests overwrite the encrypted access token in Preferences
 * in the middle of a flow and expect the save to succeed anyway. The time-out test routes the
 * page's calls through the gateway that PhoneTest sets up.
 */
using System.Text.Json.Nodes;
using Microsoft.Maui.Storage;

namespace ElnoLin.Tests;

/// <summary>The protocols page (list, custom and Palforzia details, confirm) and the emergency plan.</summary>
public class ProtocolEmergencyTests : PhoneTest
{
    /// <summary>
    /// Shown after saving a plan for a patient with a practice; the Palforzia-only patient in the
    /// last test gets a different message and never this one.
    /// </summary>
    const string Sent = "The selected emergency plan has been sent to your allergist for approval. You will receive a notification upon review.";
    /// <summary>
    /// Shown when Save is tapped while any category still reads "Select One".
    /// </summary>
    const string EachCategory = "Please select a choice for each category, even if only to choose 'NONE'.";
    /// <summary>
    /// Both set by VerifiedPatient; a test that lets the app renew its token copies the renewed one
    /// into token before reading from the server.
    /// </summary>
    string token;
    int patient;

    /// <summary>
    /// Renders an alert the way D.LastAlert reports it, e.g. Alert("Protocol saved successfully.")
    /// gives alert "ElnoLin" "Protocol saved successfully." [OK].
    /// </summary>
    static string Alert(string message) => $"alert \"ElnoLin\" \"{message}\" [OK]";

    /// <summary>A signed-in user with one patient whose practice has verified it.</summary>
    void VerifiedPatient(string practiceId, bool palforziaOnly = false)
    {
        // Also stores the session in Preferences, so D.Start opens signed in.
        token = Session.SignIn(Url);
        patient = (int)Session.Call(Url, "POST", "patient/add", new { firstName = "Sam", lastName = "Doe", aka = "", dob = "1262304000000", gender = "Male", height = "120", weight = "25" }, token)["patient"]["id"];
        // The flag goes over the wire as the string "True" or "False".
        Session.Call(Url, "POST", $"patient/assign-practice/{patient}", new { practiceId, isPalforziaOnlySelection = palforziaOnly.ToString() }, token);
        // A path starting with "/" is not put under /dev/api/v1/, and no token is sent with it.
        Session.Call(Url, "POST", $"/practice-admin/verify-patient/{patient}");
    }

    /// <summary>
    /// Fields left out of protocol leave that choice open; a Palforzia protocol assigned with only
    /// its id shows "No dose selected".
    /// </summary>
    void Assign(object protocol) => Session.Call(Url, "POST", $"/practice-admin/assign-protocol/{patient}", protocol);

    // The dashboard alerts as it appears (its version check); these tests answer whatever it asks.
    void ToDashboard(Action act)
    {
        // While Interactive is set, pending alerts show on the screen after "\n!! ", and the loop
        // answers each one until none is left.
        D.Interactive = true;
        act();
        while (D.Screen().Contains("\n!! ")) D.Answer("OK");
        D.Interactive = false;
        Assert.IsType<PatientDashboard>(D.Top);
    }

    // Opens the next unchosen category and taps the dose's row.
    void Choose(string dose)
    {
        // Every tap on "Select One" opens the first category that is still unchosen, so the calls
        // must follow category order.
        D.Tap("Select One");
        // Taps by item number, and only a Cell, because a text such as "NONE" also appears in
        // other categories and elsewhere on screen.
        D.Tap(D.Items().First(i => i.E is Cell && i.Text == dose).N);
    }

    /// <summary>
    /// Single fails the test if the protocol is missing or listed twice.
    /// </summary>
    JsonObject Protocol(int id) => ((JsonArray)Session.Call(Url, "GET", $"protocol/get-patient-protocols/{patient}", null, token)["patientProtocols"])
        .Cast<JsonObject>().Single(p => (int)p["protocol"]["id"] == id);

    /// <summary>
    /// Example: "3 1 30 true" is dose 3, frequency 1, 30 minutes, confirmed by the patient.
    /// </summary>
    static string Values(JsonObject p) => $"{p["protocolDoseNumber"]} {p["doseFrequencyId"]} {p["observationTimeInMins"]} {p["isConfirmedByPatient"]}";

    [Fact]
    public void ProtocolsListDetailsConfirmAndBack()
    {
        VerifiedPatient("2");
        // Protocol 4 shows as "Deactivated" with no details link, so the first "View details" on
        // the page belongs to protocol 2.
        Assign(new { protocolId = 4, protocolDoseNumber = 1, doseFrequencyId = 1, observationTimeInMins = 15 });
        Assign(new { protocolId = 2, protocolDoseNumber = 3, doseFrequencyId = 1, observationTimeInMins = 30 });
        Assign(new { protocolId = 3, protocolDoseNumber = 1, doseFrequencyId = 2, observationTimeInMins = 15 });
        ToDashboard(D.Start);
        D.Tap("Protocols");
        Assert.IsType<ProtocolsPage>(D.Top);
        var texts = D.Items().Select(i => i.Text).ToList();
        // SkipWhile drops the page's header texts ahead of the list.
        Assert.Equal(["1. Egg OIT", "Deactivated", "2. Peanut OIT", "View details", "3. Milk SLIT", "View details"], texts.SkipWhile(t => t != "1. Egg OIT").Take(6));

        D.Tap("View details");
        var screen = D.Screen();
        foreach (var line in new[] { "Food Allergen Protocol 2 of 3", "Peanut OIT", "\"OIT\"", "Once Daily", "30 Minutes", "• Peanut flour solution 10 mg/mL - 0.5 mL", "• Apple sauce - 1 tbsp", "Button #btnConfirmCustom" })
            Assert.Contains(line, screen);
        // A custom protocol's dose is fixed by the practice; only Palforzia offers "Change dose".
        Assert.DoesNotContain("Change dose", screen);
        D.Answer("OK");
        D.Tap("Confirm");
        Assert.Equal(Alert("Protocol saved successfully."), D.LastAlert);
        Assert.Equal("3 1 30 true", Values(Protocol(2)));
        // A confirm moves straight on to the next unconfirmed protocol, here "3 of 3".
        screen = D.Screen();
        foreach (var line in new[] { "Food Allergen Protocol 3 of 3", "Milk SLIT", "\"SLIT\"", "Twice Daily", "15 Minutes", "• Milk extract drops - 1 drop" })
            Assert.Contains(line, screen);

        D.Answer("OK");
        D.Tap("Confirm");
        Assert.Equal("1 2 15 true", Values(Protocol(3)));
        // After the last confirm the page returns to the list.
        Assert.Contains("Your desensitization protocols are listed below.", D.Screen());
        D.Tap("View details");
        Assert.Contains("Peanut OIT", D.Screen());
        // A confirmed protocol opens without its confirm button.
        Assert.DoesNotContain("btnConfirmCustom", D.Screen());

        // Item 1 is the toolbar's back arrow; a second tap leaves the list for the dashboard.
        D.Tap(1); // the toolbar's back arrow
        // Coming back from the details must not duplicate the list's rows.
        Assert.Equal(3, D.Items().Count(i => i.Text == "View details" || i.Text == "Deactivated"));
        ToDashboard(() => D.Tap(1));
    }

    [Fact]
    public void PalforziaConfirmChecksFrequencyTimeAndDoseThenSendsThem()
    {
        VerifiedPatient("1");
        Assign(new { protocolId = 1 });
        ToDashboard(D.Start);
        D.Tap("Protocols");
        D.Tap("View details");
        var screen = D.Screen();
        foreach (var line in new[] { "Palforzia", "No dose selected", "Change dose" })
            Assert.Contains(line, screen);
        // Palforzia details have no "Food Allergen Protocol n of m" header.
        Assert.DoesNotContain("Food Allergen", screen);
        void Expect(string message)
        {
            D.Answer("OK");
            D.Tap("Confirm");
            Assert.Equal(Alert(message), D.LastAlert);
        }
        // The checks run in the order frequency, observation time, dose, each stopping the
        // confirm.
        Expect("Please select dose frequency.");
        D.Tap("Select");
        D.Tap("Twice Daily");
        Expect("Please select dose observation time.");
        D.Tap("Select");
        D.Tap("45 Minutes");
        Expect("Please select a dose.");

        void PickDose(int n, string button)
        {
            D.Tap("Change dose");
            Assert.Contains("\"Select a dose\"", D.Screen());
            // Taps the item numbered right after the "Dose 3" label.
            D.Tap((D.Find("Dose " + n).N + 1).ToString());
            // Last, because the page under the dose dialog has its own Confirm button.
            D.Tap(D.Items().Last(i => i.Text == button).N);
        }
        // Cancel keeps no dose but leaves the 45 minutes chosen earlier in place.
        PickDose(3, "Cancel");
        Assert.Contains("No dose selected", D.Screen());
        Assert.Contains("\"45 Minutes\"", D.Screen());
        PickDose(3, "Confirm");
        screen = D.Screen();
        Assert.Contains("• 10 mg capsule - 1 capsule", screen);
        Assert.Contains("• 1 mg capsule - 2 capsules", screen);
        Assert.DoesNotContain("Select a dose", screen);
        Expect("Protocol saved successfully.");
        Assert.Equal("3 2 45 true", Values(Protocol(1)));
        Assert.Contains("1. Palforzia Up-Dosing", D.Screen());
    }

    [Fact]
    public void ExpiredTokenOnProtocolsIsRefreshedNotSignedOut()
    {
        VerifiedPatient("2");
        Assign(new { protocolId = 2, protocolDoseNumber = 3, doseFrequencyId = 1, observationTimeInMins = 30 });
        ToDashboard(D.Start);
        D.Tap("Protocols");
        D.Tap("View details");
        // The app's next call carries a token the server refuses, which forces a renewal.
        Preferences.Set(Cryptography.Encryption("accessToken"), Cryptography.Encryption("expired"));
        D.Answer("OK");
        D.Tap("Confirm");
        // The confirm is sent once more with the renewed token, and the reloaded list shows each protocol once.
        Assert.Equal(Alert("Protocol saved successfully."), D.LastAlert);
        Assert.IsType<ProtocolsPage>(D.Top);
        // Single guards against the reload after the retried confirm drawing each row twice.
        Assert.Single(D.Items(), i => i.Text == "1. Peanut OIT");
        // The app now holds a renewed token; Session calls need it.
        token = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), null));
        Assert.Equal("3 1 30 true", Values(Protocol(2)));
    }

    [Fact]
    public void PalforziaDoseChoiceStaysWithItsProtocol()
    {
        VerifiedPatient("1");
        Assign(new { protocolId = 1, protocolDoseNumber = 1, doseFrequencyId = 1, observationTimeInMins = 15 });
        // Protocols 1 and 5 are both Palforzia; protocol 5's first dose is a sachet, so dose 3's
        // capsules must not appear on it.
        Assign(new { protocolId = 5, protocolDoseNumber = 1, doseFrequencyId = 1, observationTimeInMins = 15 });
        ToDashboard(D.Start);
        D.Tap("Protocols");
        const string Sachet = "• 300 mg sachet - 1 sachet";

        // Dose 3 chosen for the first protocol is not applied to the second one.
        D.Tap("View details");
        D.Tap("Change dose");
        D.Tap((D.Find("Dose 3").N + 1).ToString());
        D.Tap(D.Items().Last(i => i.Text == "Confirm").N);
        Assert.Contains("• 10 mg capsule - 1 capsule", D.Screen());
        D.Tap(1);
        // Last picks protocol 5's row.
        D.Tap(D.Items().Last(i => i.Text == "View details").N);
        Assert.Contains(Sachet, D.Screen());

        // Confirming the first protocol opens the second with its own doses.
        D.Tap(1);
        D.Tap("View details");
        D.Answer("OK");
        D.Tap("Confirm");
        Assert.Equal(Alert("Protocol saved successfully."), D.LastAlert);
        Assert.Contains(Sachet, D.Screen());
        D.Tap("Change dose");
        // Protocol 5 offers only "Dose 1", not protocol 1's dose list.
        Assert.Equal(["Dose 1"], D.Items().Select(i => i.Text).Where(t => t?.StartsWith("Dose ") == true));
    }

    [Fact]
    public void EmergencyPlanSavesChoicesAndAsksBeforeLeavingUnsaved()
    {
        VerifiedPatient("2");
        ToDashboard(D.Start);
        D.Tap("Emergency Plan");
        Assert.IsType<EmergencyPlan>(D.Top);
        // Three categories, each starting unchosen.
        Assert.Equal(3, D.Items().Count(i => i.Text == "Select One" && i.E is Label));
        foreach (var dose in new[] { "0.3 mg", "NONE", "2 puffs" }) Choose(dose);
        D.Answer("OK");
        ToDashboard(() => D.Tap("Save"));
        Assert.Contains(Alert(Sent), D.Alerts);
        var plan = Session.Call(Url, "GET", $"patient/get-emergency-plan/{patient}/2", null, token)["patientEmergencyPlans"];
        // Each category's chosen dose is stored by id, one entry per category.
        Assert.Equal("""[{"emergencyPlanId":1,"emergencyPlanDoseId":3},{"emergencyPlanId":2,"emergencyPlanDoseId":4},{"emergencyPlanId":3,"emergencyPlanDoseId":8}]""", plan.ToJsonString());

        D.Tap("Emergency Plan");
        // A reopened plan shows the saved choices and keeps Save disabled until something changes.
        Assert.Contains("Button #btnSave \"Save\" (disabled)", D.Screen());
        Assert.Equal(["0.3 mg", "NONE", "2 puffs"], D.Items().Where(i => i.E is Label && i.Line.EndsWith("<tap>") && !string.IsNullOrEmpty(i.Text)).Select(i => i.Text));
        D.Tap("0.3 mg");
        D.Tap("0.15 mg");
        Assert.True(D.Element<Button>("btnSave").IsEnabled);
        // Cancel on the unsaved-changes prompt keeps the page open.
        D.Answer("Cancel");
        D.Back();
        Assert.Equal("choose \"Do you want to save changes?\" [Yes] [No] [Cancel]", D.LastAlert);
        Assert.IsType<EmergencyPlan>(D.Top);
        // No leaves without saving, so the server's plan stays as it was.
        D.Answer("No");
        ToDashboard(() => D.Tap("toolbarEmergencyPlan"));
        Assert.Equal(plan.ToJsonString(), Session.Call(Url, "GET", $"patient/get-emergency-plan/{patient}/2", null, token)["patientEmergencyPlans"].ToJsonString());
    }

    [Fact]
    public void EmergencyPlanSaveWithExpiredTokenIsSentOnceRenewed()
    {
        VerifiedPatient("2");
        ToDashboard(D.Start);
        D.Tap("Emergency Plan");
        foreach (var dose in new[] { "0.3 mg", "NONE", "2 puffs" }) Choose(dose);
        Preferences.Set(Cryptography.Encryption("accessToken"), Cryptography.Encryption("expired"));
        // Interactive keeps the alert from failing the tap, so the redrawn page can be checked
        // before answering it.
        D.Interactive = true;
        D.Tap("Save");
        // The save is sent once more with the renewed token; the categories the refresh reloads are drawn once.
        Assert.Equal(Alert(Sent), D.LastAlert);
        Assert.Single(D.Items(), i => i.Text == "Epinephrine Auto-Injector");
        ToDashboard(() => D.Answer("OK"));
        token = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), null));
        // The retried save stored all three choices.
        Assert.Equal(3, Session.Call(Url, "GET", $"patient/get-emergency-plan/{patient}/2", null, token)["patientEmergencyPlans"].AsArray().Count);
    }

    [Fact]
    public void EmergencyPlanTellsATimeOutOnce()
    {
        VerifiedPatient("2");
        ToDashboard(D.Start);
        // Set after the dashboard is up, so only pages made from here on go through the gateway.
        TimeOut("emergency-plan/list/");
        D.Answer("OK");
        D.Tap("Emergency Plan");
        // Exactly one call timed out and one alert told of it, and the page still opens.
        Assert.Equal((1, Alert(GlobalVariables.ErrorMsg)), (TimedOut, D.LastAlert));
        Assert.IsType<EmergencyPlan>(D.Top);
    }

    [Fact]
    public void EmergencyPlanSaveNeedsAPracticeAndOneChoicePerCategory()
    {
        // Practice 1 with the Palforzia-only selection; its save is confirmed at once instead of
        // being sent for approval.
        VerifiedPatient("1", palforziaOnly: true);
        ToDashboard(D.Start);
        D.Tap("Emergency Plan");
        void Expect(string message)
        {
            D.Answer("OK");
            D.Tap("Save");
            Assert.Equal(Alert(message), D.LastAlert);
        }
        Expect(EachCategory);
        Choose("0.15 mg");
        Choose("NONE");
        // Two of three categories chosen is still refused.
        Expect(EachCategory);
        Choose("NONE");
        D.Answer("OK");
        ToDashboard(() => D.Tap("Save"));
        Assert.Contains(Alert("Your emergency plan has been saved successfully."), D.Alerts);
        Assert.DoesNotContain(Alert(Sent), D.Alerts);

        // A second patient with no practice assigned.
        var other = (int)Session.Call(Url, "POST", "patient/add", new { firstName = "Al", lastName = "Doe", aka = "", dob = "1262304000000", gender = "Male", height = "120", weight = "25" }, token)["patient"]["id"];
        // Opens the plan for that patient directly, without going through the dashboard.
        D.Run(() => D.Window.Navigation.PushModalAsync(new EmergencyPlan(new Patient { id = other.ToString(), Name = "Al Doe" }, false)));
        foreach (var _ in Enumerable.Range(0, 3)) Choose("NONE");
        Expect("Please select a Practice first.");
    }
}
