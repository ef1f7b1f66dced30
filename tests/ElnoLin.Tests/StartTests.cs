/*
 * Tests startup navigation. With no login, the welcome page offers sign-up, sign-in and contact,
 * and both back routes from contact return to it. Back on the welcome page asks before closing.
 * With a login, a stored expiry thirty days ahead opens the dashboard, while a missing or past
 * expiry shows the welcome page.
 */
using Microsoft.Maui.Storage;
using Dallanex;

namespace ElnoLin.Tests;

public class StartTests : PhoneTest
{
    [Fact]
    public void NoLoginShowsWelcomeAndContactGoesBack()
    {
        D.Start();
        Assert.IsType<MainPage>(D.Top);
        var screen = D.Screen();
        Assert.Contains("\"Sign Up\"", screen);
        Assert.Contains("\"Sign In\"", screen);
        Assert.Contains("\"Contact\"", screen);

        D.Tap("Contact");
        Assert.IsType<ContactUs>(D.Top);
        D.Tap("backImage");
        Assert.IsType<MainPage>(D.Top);

        D.Tap("Contact");
        Assert.IsType<ContactUs>(D.Top);
        D.Back();
        Assert.IsType<MainPage>(D.Top);
        Assert.False(D.Closed);
    }

    [Fact]
    public void BackOnWelcomeAsksToExit()
    {
        D.Start();
        // The reply is set before the back press so the exit prompt it raises is declined.
        D.Answer("No");
        D.Back();
        Assert.Equal("alert \"Do you want to exit the application?\" \"\" [Yes] [No]", D.LastAlert);
        Assert.False(D.Closed);
        Assert.IsType<MainPage>(D.Top);

        D.Answer("Yes");
        D.Back();
        // One prompt per back press, so two in total.
        Assert.Equal(2, D.Alerts.Count);
        Assert.True(D.Closed);
    }

    [Theory]
    [InlineData(null, typeof(MainPage))]
    [InlineData(-1, typeof(MainPage))]
    [InlineData(30, typeof(PatientDashboard))]
    public void LoggedInStartChecksSubscription(int? expiresInDays, Type page)
    {
        Session.SignIn(Url);
        if (expiresInDays == null)
            Preferences.Remove("sub_expiration");
        else
            Setting.SubExpirationDate = DateTime.UtcNow.AddDays(expiresInDays.Value).ToString("yyyy-MM-dd HH:mm:ss");
        D.Start();
        Assert.IsType(page, D.Top);
    }
}
