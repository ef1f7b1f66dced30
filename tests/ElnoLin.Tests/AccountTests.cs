/*
 * Runs the account pages as a user would: taps, typing and alert answers on the app. Each test
 * then checks the alerts, the page on top, Preferences and the server's saved api.json. Account
 * and Login build or read the server's state over the API before or after the app acts, so each
 * test starts from a known account. Expect, SignInByHand and Menu are the tap sequences the tests
 * share. Stored reads back what the app wrote through Cryptography, where both key names and
 * values are encrypted.
 */
using System.Text.Json.Nodes;
using Dallanex;
using Microsoft.Maui.Storage;

namespace ElnoLin.Tests;

/// <summary>The account: sign up, sign in and out, the terms, the passwords, contact and about, typed on the phone against the ApiServer.</summary>
public class AccountTests : PhoneTest
{
    /// <summary>
    /// Password meets the format rule in PassFormat: 10 characters mixing letters, digits and '#'.
    /// "secret123" in the sign-up test has no special character, so it fails that rule.
    /// </summary>
    const string Email = "pat@example.com", Password = "Secret#123";
    const string PassFormat = "Incorrect Password format. It should be minimum 8 and maximum 30 characters long and a combination of letters, numbers and special characters.";

    /// <summary>
    /// Makes the account on the server without the sign-up page. Leaving out the terms call keeps
    /// isTermsOfUseVerified false, and that false flag is what sends a sign-in to the terms page in
    /// TermsNotYetAcceptedAreAcceptedBeforeSigningIn.
    /// </summary>
    void Account(bool termsAccepted)
    {
        Session.Call(Url, "POST", "user/signup", new { firstName = "Pat", lastName = "Doe", emailId = Email, password = Password, confirmPassword = Password });
        if (termsAccepted) Session.Call(Url, "PUT", "user/verify-terms-of-use", new { emailId = Email });
    }

    /// <summary>
    /// Signs in over the API, not through the app, and returns the server's JSON. The tests use it
    /// to read the user's flags and id as the server holds them.
    /// </summary>
    JsonObject Login(string password = Password) =>
        Session.Call(Url, "POST", "user/login", new { emailId = Email, password, deviceToken = "", osType = "android" });

    /// <summary>Taps and expects exactly this alert, answered OK.</summary>
    void Expect(string tap, string message, string title = "ElnoLin")
    {
        // The reply is set before the tap because the alert comes up during the tap. The
        // QueuedAnswers check afterwards proves the tap used that answer, so the tap must have
        // shown an alert.
        D.Answer("OK");
        D.Tap(tap);
        Assert.Equal($"alert \"{title}\" \"{message}\" [OK]", D.LastAlert);
        Assert.Equal(0, D.QueuedAnswers);
    }

    void SignInByHand()
    {
        D.Tap("Sign In");
        D.Type("txtEmail", Email);
        D.Type("txtPassword", Password);
        D.Tap("Sign In");
    }

    void Menu(string item)
    {
        D.Tap("MenuBtn");
        D.Tap(item);
    }

    /// <summary>
    /// A key that was never written reads as the decryption of an empty string. The sign-in test
    /// expects that to equal "".
    /// </summary>
    static string Stored(string key) => Cryptography.Decryption(Preferences.Get(Cryptography.Encryption(key), ""));

    /// <summary>The server's saved data.</summary>
    JsonNode Api() => JsonNode.Parse(File.ReadAllText(Path.Combine(Dir, "api.json")));

    /// <summary>
    /// These are the device tokens the server holds for its first user. A sign-in adds
    /// GlobalVar.RegId to this list and a logout removes it again.
    /// </summary>
    string[] Devices() => Api()["users"][0]["devices"].AsArray().Select(d => (string)d).ToArray();

    [Fact]
    public void SignUpChecksEachFieldThenMakesTheAccount()
    {
        D.Start();
        D.Tap("Sign Up");
        Assert.IsType<SignUp>(D.Top);
        Expect("Sign Up", "Please enter first name.");
        D.Type("txtFirstName", "Pat");
        Expect("Sign Up", "Please enter last name.");
        D.Type("txtLastName", "Doe");
        Expect("Sign Up", "Please fill email address");
        // "pat@example" has no dot after the '@', so it fails the local email check.
        D.Type("txtEmail", "pat@example");
        Expect("Sign Up", "Please fill valid email");
        // A long top-level domain passes the email check. The next alert, which asks for the
        // password, shows that the page got past the email.
        D.Type("txtEmail", "pat@example.photography");
        Expect("Sign Up", "Please enter password.");
        D.Type("txtEmail", Email);
        // With a valid email the password is still missing, so the same alert repeats. This
        // confirms the fields are checked in order.
        Expect("Sign Up", "Please enter password.");
        D.Type("txtPassword", "secret123");
        Expect("Sign Up", "Please confirm password.");
        D.Type("txtConfirmPass", "secret123");
        // The password format is checked only once both password fields are filled. The mismatch
        // check comes after the format check.
        Expect("Sign Up", PassFormat);
        D.Type("txtPassword", Password);
        Expect("Sign Up", "New password and confirm password must be same.");
        D.Type("txtConfirmPass", Password);
        Expect("Sign Up", "Your account has been created. Please accept the terms of use and sign in.");
        Assert.IsType<MainPage>(D.Top);
        // An account made through the page starts with the terms not yet accepted.
        Assert.False((bool)Login()["user"]["isTermsOfUseVerified"]);

        // The same email again: the server's error is alerted and the page stays.
        D.Tap("Sign Up");
        foreach (var (field, text) in new[] { ("txtFirstName", "Pat"), ("txtLastName", "Doe"), ("txtEmail", Email), ("txtPassword", Password), ("txtConfirmPass", Password) })
            D.Type(field, text);
        Expect("Sign Up", "An account with this email already exists.");
        Assert.IsType<SignUp>(D.Top);
        // The page's toolbar back button returns to the welcome page without making an account.
        D.Tap("toolbarSignUp");
        Assert.IsType<MainPage>(D.Top);
    }

    [Fact]
    public void SignInChecksFieldsInOrderBeforeTheServer()
    {
        Account(termsAccepted: true);
        D.Start();
        D.Tap("Sign In");
        Assert.IsType<SignIn>(D.Top);
        Expect("Sign In", "Please fill email address");
        D.Type("txtPassword", "Wrong#123");
        // The email is checked before the password, so typing a password alone still gives the
        // email alert.
        Expect("Sign In", "Please fill email address");
        D.Type("txtEmail", "pat.example.com");
        Expect("Sign In", "Please fill valid email");
        D.Type("txtEmail", "nobody@example.photography");
        // An unknown email passes the local checks and reaches the server. The server answers with
        // the same text as a wrong password does.
        Expect("Sign In", "Invalid email or password.");
        D.Type("txtEmail", Email);
        D.Type("txtPassword", "");
        // Clearing the password is caught on the phone, before any request is sent.
        Expect("Sign In", "Please enter password.");
        D.Type("txtPassword", "Wrong#123");
        Expect("Sign In", "Invalid email or password.");
        Assert.IsType<SignIn>(D.Top);
        // Failed sign-ins must leave no login status and no token behind.
        Assert.False(Preferences.ContainsKey("loginStatus"));
        Assert.Equal("", Stored("accessToken"));
    }

    [Fact]
    public void SignInWritesTheSessionAndLogOutClearsIt()
    {
        Account(termsAccepted: true);
        Setting.LastUsedEmail = Email;
        D.Start();
        D.Tap("Sign In");
        // The email field is filled in from Setting.LastUsedEmail.
        Assert.Equal(Email, D.Element<Entry>("txtEmail").Text);
        D.Type("txtPassword", Password);
        // ImgBtnPswd toggles password masking, so two taps restore the masked field.
        D.Tap("ImgBtnPswd");
        Assert.False(D.Element<Entry>("txtPassword").IsPassword);
        D.Tap("ImgBtnPswd");
        Assert.True(D.Element<Entry>("txtPassword").IsPassword);
        D.Tap("Sign In");

        Assert.IsType<PatientDashboard>(D.Top);
        Assert.Equal("1", Preferences.Get("loginStatus", ""));
        Assert.Equal(Email, Preferences.Get("emailId", ""));
        Assert.Equal(Email, Setting.LastUsedEmail);
        Assert.Equal(Login()["user"]["id"].ToString(), Stored("id"));
        // The stored access and refresh tokens must be a pair that the server actually issued.
        Assert.Contains(Api()["tokens"].AsArray(), t => (string)t["access"] == Stored("accessToken") && (string)t["refresh"] == Stored("refreshToken"));
        Assert.Equal("", Setting.SubExpirationDate);
        Assert.Equal([GlobalVar.RegId], Devices());

        // "Yes" is queued before the menu tap so that the logout confirmation takes it. The test
        // then expects the sign-in page, an empty device list and no stored session keys.
        D.Answer("Yes");
        Menu("stkLogout1");
        Assert.Equal("alert \"ElnoLin\" \"Are you sure you want to logout?\" [Yes] [Cancel]", D.LastAlert);
        Assert.IsType<SignIn>(D.Top);
        Assert.Empty(Devices());
        Assert.False(Preferences.ContainsKey("loginStatus"));
        foreach (var key in new[] { "accessToken", "refreshToken", "id" })
            Assert.False(Preferences.ContainsKey(Cryptography.Encryption(key)), key);
    }

    [Fact]
    public void TermsNotYetAcceptedAreAcceptedBeforeSigningIn()
    {
        Account(termsAccepted: false);
        D.Start();
        SignInByHand();
        var terms = Assert.IsType<TermsCons>(D.Top);
        Assert.Equal(2, terms.pageTypecls);
        // Before the terms are accepted, only emailId is written. The login status and access
        // token wait for the sign-in that follows acceptance.
        Assert.Equal(Email, Preferences.Get("emailId", ""));
        Assert.False(Preferences.ContainsKey("loginStatus"));
        Assert.False(Preferences.ContainsKey(Cryptography.Encryption("accessToken")));

        // Each pass first submits too early and expects the alert for the next document not yet
        // accepted, in the order Terms, Policy, HIPAA. It then opens that document, whose I Agree
        // button stays disabled until the text is scrolled. Agreeing must return to the same terms
        // page object.
        foreach (var (readMore, missing) in new[] { ("BtnReadMoreTerms", "Please accept our Terms of Use."), ("BtnReadMorePolicy", "Please accept our Privacy Policy."), ("BtnReadMoreHipaa", "Please accept HIPAA Agreement.") })
        {
            Expect("btnSubmit", missing);
            D.Tap(readMore);
            Assert.IsType<TermsReadMore>(D.Top);
            Assert.False(D.Element<Button>("I Agree").IsEnabled);
            D.Scroll();
            D.Tap("I Agree");
            Assert.Same(terms, D.Top);
        }
        // Accepting all three documents ends on the welcome page, not the dashboard, so the user
        // has to sign in again.
        Expect("btnSubmit", "You have successfully accepted the terms and conditions. Please login to the app.");
        Assert.IsType<MainPage>(D.Top);
        Assert.True((bool)Login()["user"]["isTermsOfUseVerified"]);

        SignInByHand();
        Assert.IsType<PatientDashboard>(D.Top);
    }

    [Fact]
    public void ForgotPasswordSendsTheResetAndGoesBackToLogin()
    {
        Account(termsAccepted: true);
        D.Start();
        D.Tap("Sign In");
        D.Tap("Forgot password?");
        Assert.IsType<ForgotPassword>(D.Top);
        // The local checks on this page alert under the title "Food Allery Fix". The server's
        // error at 480 uses the default "ElnoLin" title.
        Expect("Submit", "Please fill email address", "Food Allery Fix");
        D.Type("txtUsername", "pat@");
        Expect("Submit", "Please fill valid email", "Food Allery Fix");
        D.Type("txtUsername", "nobody@example.photography");
        Expect("Submit", "No account found with this email address.");
        D.Type("txtUsername", Email);
        D.Tap("Submit");
        // Success is shown as text on the page rather than as an alert, so the test reads the
        // screen instead of using Expect.
        Assert.Contains($"\"Instructions to reset your password have been sent to {Email}.\"", D.Screen());
        D.Tap("Back to Login");
        Assert.IsType<SignIn>(D.Top);
    }

    [Fact]
    public void ChangePasswordFromTheMenuSignsOut()
    {
        // The session is made over the API before start, so the app opens signed in and the menu
        // is reachable.
        Session.SignIn(Url, Email, Password);
        D.Start();
        Menu("stkChangePass1");
        Assert.IsType<ChangePassword>(D.Top);
        D.Type("txtOldPass", "Wrong#123");
        D.Type("txtNewPass", "Better#456");
        D.Type("txtConfirmPass", "Better#456");
        // The wrong old password is rejected by the server, and the message comes from there.
        Expect("Submit", "The old password is incorrect.");
        D.Type("txtOldPass", Password);
        Expect("Submit", "Password changed successfully");
        Assert.IsType<SignIn>(D.Top);
        Assert.False(Preferences.ContainsKey("loginStatus"));
        // The server now takes the new password.
        Login("Better#456");
    }

    [Fact]
    public void TermsFromTheMenuAreReadOnly()
    {
        Session.SignIn(Url);
        D.Start();
        Menu("lblTerms");
        Assert.IsType<TermsCons>(D.Top);
        // Opened from the menu, the terms page shows no checkbox and no submit button, and its
        // read-more page shows no I Agree.
        Assert.DoesNotContain("#chkTemrs", D.Screen());
        Assert.DoesNotContain("#btnSubmit", D.Screen());
        D.Tap("BtnReadMorePolicy");
        Assert.IsType<TermsReadMore>(D.Top);
        Assert.DoesNotContain("I Agree", D.Screen());
        // One back tap leaves the read-more page and the second leaves the terms page.
        D.Tap("backImage");
        D.Tap("backImage");
        Assert.IsType<PatientDashboard>(D.Top);
    }

    [Fact]
    public void ContactAndAboutOpenTheirLinksAndGoBack()
    {
        // Contact is tapped on the welcome page, before anyone has signed in.
        D.Start();
        D.Tap("Contact");
        Assert.IsType<ContactUs>(D.Top);
        D.Tap("lblContactEmail");
        D.Tap("lblContactLink");
        D.Tap("lblRTELink");
        D.Tap("backImage");
        Assert.IsType<MainPage>(D.Top);
        // Each link tap must add exactly one "opens" log line, and the lines must come in tap
        // order.
        Assert.Equal(["opens mailto:contact@elnolin.example",
            "opens https://resources.elnolin.example/fsa-document/Letter+of+Medical+Necessity.docx",
            "opens https://www.elnolin.example/mobile-app/data-erasure"], D.Log.Where(l => l.StartsWith("opens ")));

        // The account is made on the server while the app is already running, then signed in
        // through the page.
        Account(termsAccepted: true);
        SignInByHand();
        Menu("stkContact1");
        Assert.IsType<ContactUs>(D.Top);
        // The system back action and the page's backImage both return to the previous page.
        D.Back();
        D.Tap("stkAboutUs");
        Assert.IsType<AboutUs>(D.Top);
        D.Tap("lblContactWebsite");
        Assert.Equal("opens http://www.product-site.example", D.Log.Last(l => l.StartsWith("opens ")));
        D.Tap("backImage");
        Assert.IsType<PatientDashboard>(D.Top);
    }
}
