using Xunit.Abstractions;

namespace ElnoLin.Tests;

public class ProtocolEmergencyTests : PhoneTest
{
    readonly ITestOutputHelper o;
    public ProtocolEmergencyTests(ITestOutputHelper o) => this.o = o;
    void S(string cmd) { o.WriteLine("> " + cmd); o.WriteLine(D.Exec(cmd)); }

    [Fact]
    public void Explore()
    {
        var token = Session.SignIn(Url);
        var id = (int)Session.Call(Url, "POST", "patient/add", new { firstName = "Sam", lastName = "Doe", aka = "", dob = "1262304000000", gender = "Male", height = "120", weight = "25" }, token)["patient"]["id"];
        Session.Call(Url, "POST", $"patient/assign-practice/{id}", new { practiceId = "1", isPalforziaOnlySelection = "False" }, token);
        Session.Call(Url, "POST", $"/practice-admin/verify-patient/{id}");
        Session.Call(Url, "POST", $"/practice-admin/assign-protocol/{id}", new { protocolId = 1, protocolDoseNumber = 3, doseFrequencyId = 1, observationTimeInMins = 30 });
        D.Interactive = true;
        D.Start();
        while (D.Screen().Contains("\n!! ")) D.Answer("OK");
        foreach (var c in new[] { "tap Protocols", "tap View details", "tap Change dose", "tap 27", "tap 40", "tap Change dose", "tap 34", "tap 39", "tap Once Daily" })
            S(c);
        foreach (var c in new[] { "pick 18 2", "tap 30 Minutes", "pick 21 4", "tap Confirm", "OK", "back", "back", "tap Emergency Plan" }) S(c);
    }
}
