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
    public async Task OfflineShowsNoInternet()
    {
        using var app = TestApp.Start(online: false);
        await app.Phone.WaitForPage<NoInternetPage>();
    }

    [Fact]
    public async Task MaintenanceShowsServerMessage()
    {
        using var app = TestApp.Start(true, "--Maintenance=true", "--MaintenanceMessage=Back at noon");
        var page = await app.Phone.WaitForPage<MaintenancePage>();
        Assert.Contains(TestApp.Descendants(page).OfType<Label>(), l => l.Text == "Back at noon");
    }

    [Fact]
    public async Task OlderVersionShowsUpdateRequired()
    {
        using var app = TestApp.Start(true, "--LatestVersion=2.0");
        await app.Phone.WaitForPage<UpdateRequiredPage>();
    }
}
