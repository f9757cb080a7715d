/*
 * Launches the app against a test server and checks where the loading page sends it: to login when
 * nothing blocks it, to no-internet while offline, to maintenance with the server's message, and
 * to update-required, whose Skip Now button goes on to login. The second class builds every
 * concrete Page and Popup type in the app assembly on the UI thread, filling each one's widest
 * constructor from the app's services.
 */
using LorbeTo.Views.ErrorPages;
using LorbeTo.Views.StartViews;
using Xunit;

namespace LorbeTo.Tests;

/// <summary>The launch job: each branch the loading page decides.</summary>
public class LaunchTests
{
    [Fact]
    public async Task UpToDateWithoutSavedLoginGoesToLogin()
    {
        using var app = TestApp.Start();
        await app.Phone.WaitForPage<LoginPage>();
    }

    [Fact]
    public async Task OfflineShowsNoInternetUntilOnlineAndLaterChangesLeaveOtherPages()
    {
        // With online false the launch stops on the no-internet page. Turning the connection on
        // lets it go on to login.
        using var app = TestApp.Start(online: false);
        await app.Phone.WaitForPage<NoInternetPage>();
        app.Phone.Online = true;
        await app.Phone.WaitForPage<LoginPage>();
        await app.Click("signuplbl");
        await app.Phone.WaitForPage<RegistrationPage>();

        // Dropping and restoring the connection while registration is shown must leave that page
        // in place, with exactly one "We are back" line in the phone log.
        app.Phone.Online = false;
        app.Phone.Online = true;
        await Task.Delay(1500); // the no-internet page pops one second after internet returns
        Assert.IsType<RegistrationPage>(app.Page);
        Assert.Single(app.Phone.Lines, l => l.Contains("We are back"));
    }

    [Fact]
    public async Task MaintenanceShowsServerMessage()
    {
        // The leading true is online. The other strings become server settings: here maintenance
        // is on, with the message the page must show.
        using var app = TestApp.Start(true, "--Maintenance=true", "--MaintenanceMessage=Back at noon");
        var page = await app.Phone.WaitForPage<MaintenancePage>();
        Assert.Contains(TestApp.Descendants(page).OfType<Label>(), l => l.Text == "Back at noon");
    }

    [Fact]
    public async Task OlderVersionShowsUpdateRequiredAndSkipGoesToLogin()
    {
        // A server latest version of 2.0 is newer than the app's, so the launch goes to the
        // update-required page.
        using var app = TestApp.Start(true, "--LatestVersion=2.0");
        var page = await app.Phone.WaitForPage<UpdateRequiredPage>();
        await app.Click(await app.Phone.Run(() => TestApp.Descendants(page).OfType<Button>().Single(b => b.Text == "Skip Now")));
        await app.Phone.WaitForPage<LoginPage>();
    }
}

/// <summary>Every page and popup of the app builds from the app's services (XAML and resources).</summary>
public class EveryPageTests
{
    [Fact]
    public async Task EveryPageAndPopupBuilds()
    {
        using var app = TestApp.Start();
        await app.Phone.WaitForPage<LoginPage>();
        var kinds = typeof(MauiProgram).Assembly.GetTypes()
            .Where(t => !t.IsAbstract && (typeof(Page).IsAssignableFrom(t) || typeof(CommunityToolkit.Maui.Views.Popup).IsAssignableFrom(t)))
            .ToList();
        // More than 30 types shows the scan found them, so the loop cannot pass by checking
        // nothing.
        Assert.True(kinds.Count > 30);
        foreach (var kind in kinds)
        {
            var built = await app.Phone.Run(() =>
            {
                // The constructor with the most parameters is used, so injected dependencies are
                // resolved and not bypassed.
                var ctor = kind.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
                // A parameter with no registered service falls back: a string gets a server page
                // URL, a Uri gets the server root, and any other type gets its parameterless
                // constructor through Activator.
                var args = ctor.GetParameters().Select(p =>
                    app.Phone.App.Services.GetService(p.ParameterType)
                    ?? (p.ParameterType == typeof(string) ? app.ServerUrl + "term-condition.aspx"
                      : p.ParameterType == typeof(Uri) ? new Uri(app.ServerUrl)
                      : Activator.CreateInstance(p.ParameterType))).ToArray();
                return ctor.Invoke(args);
            });
            Assert.IsAssignableFrom(kind, built);
        }
    }
}
