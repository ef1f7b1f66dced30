using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Dallanex;
using Microsoft.Maui.Storage;

namespace ElnoLin.Tests;

/// <summary>Test setup through the server's own routes: a signed-in account and patients ready for dosing.</summary>
public static class Session
{
    /// <summary>One call to the ApiServer (a path starting with "/" is taken as is, else under /dev/api/v1/); fails the test on an error reply.</summary>
    public static JsonObject Call(string url, string method, string path, object body = null, string token = null)
    {
        using var client = new HttpClient();
        var req = new HttpRequestMessage(new HttpMethod(method), url + (path.StartsWith('/') ? path : "/dev/api/v1/" + path));
        if (token != null) req.Headers.Authorization = new("Bearer", token);
        if (body != null) req.Content = JsonContent.Create(body);
        var res = client.Send(req);
        var text = res.Content.ReadAsStringAsync().Result;
        Assert.True(res.IsSuccessStatusCode, text);
        return JsonNode.Parse(text) as JsonObject;
    }

    /// <summary>Signs up, accepts the terms and logs in, then keeps the session as SignIn does; the subscription is
    /// this test setup's own. Returns the access token.</summary>
    public static string SignIn(string url, string email = "pat@example.com", string password = "Secret#123")
    {
        Call(url, "POST", "user/signup", new { firstName = "Pat", lastName = "Doe", emailId = email, password, confirmPassword = password });
        Call(url, "PUT", "user/verify-terms-of-use", new { emailId = email });
        var login = Call(url, "POST", "user/login", new { emailId = email, password, deviceToken = "", osType = "android" });
        Preferences.Set("emailId", email);
        Preferences.Set("loginStatus", "1");
        Preferences.Set(Cryptography.Encryption("accessToken"), Cryptography.Encryption((string)login["accessToken"]));
        Preferences.Set(Cryptography.Encryption("refreshToken"), Cryptography.Encryption((string)login["refreshToken"]));
        Preferences.Set(Cryptography.Encryption("id"), Cryptography.Encryption(login["user"]["id"].ToString()));
        Setting.SubExpirationDate = DateTime.UtcNow.AddDays(30).ToString("yyyy-MM-dd HH:mm:ss");
        return (string)login["accessToken"];
    }

    /// <summary>Adds a patient whose practice has verified it and its emergency plan and assigned a protocol at
    /// doseNumber, which the patient has confirmed (API.md part C). Returns the patient's id.</summary>
    public static int ReadyPatient(string url, string token, int practiceId = 2, int protocolId = 2, int doseNumber = 1, string firstName = "Sam")
    {
        var id = (int)Call(url, "POST", "patient/add", new { firstName, lastName = "Doe", aka = "", dob = "1262304000000", gender = "Male", height = "120", weight = "25" }, token)["patient"]["id"];
        Call(url, "POST", $"patient/assign-practice/{id}", new { practiceId = practiceId.ToString(), isPalforziaOnlySelection = "False" }, token);
        Call(url, "POST", $"patient/set-emergency-plan/{id}", new { practiceId = practiceId.ToString(), emergencyPlan = new[] { new { emergencyPlanId = 1, emergencyPlanDoseId = 2 } }, sendVia = "" }, token);
        Call(url, "POST", $"/practice-admin/verify-patient/{id}");
        Call(url, "POST", $"/practice-admin/verify-emergency-plan/{id}");
        var protocol = new { practiceId, protocolId, protocolDoseNumber = doseNumber, doseFrequencyId = 1, observationTimeInMins = 30, isConfirmedByPatient = true };
        Call(url, "POST", $"/practice-admin/assign-protocol/{id}", protocol);
        Call(url, "POST", $"protocol/set-patient-protocol/{id}", protocol, token);
        return id;
    }
}
