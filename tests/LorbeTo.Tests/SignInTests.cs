/*
 * End-to-end tests for sign in, registration, forgot password, logout and token refresh. Each
 * drives the app's screens on the Phone host against a backend built in the same process, then
 * checks both sides: the alerts and pages the phone shows, and the records in the server's Store
 * (students, refresh tokens, device tokens, streak days). Every test builds its own TestApp, so
 * each gets a fresh server and phone data folder. The helpers at the end read the Store from the
 * server's services and read or overwrite the tokens in SecureStorage. They also reset the app's
 * static session-expired flags by reflection. Element access goes through Phone.Run so it happens
 * on the phone's UI thread.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Reflection;
using BackendApi;
using LorbeTo.Helpers;
using LorbeTo.Views.CustomControls;
using LorbeTo.Views.MainViews;
using LorbeTo.Views.StartViews;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LorbeTo.Tests;

/// <summary>Sign in, registration, password reset, the saved login, logout and session expiry.</summary>
public class SignInTests
{
    [Fact]
    public async Task LoginStoresTheSessionRecordsTheStreakActivatesTheDeviceAndOpensHome()
    {
        using var app = TestApp.Start();
        // Looked up before sign in. The WaitFor below reads this object's DeviceTokens again on
        // every poll.
        var me = Student(app, TestApp.Email);
        await app.Phone.WaitForPage<LoginPage>();
        // The device token has to be in Preferences before signing in, because the login is what
        // is expected to send it to the server.
        await app.Phone.Run(() => Preferences.Set("DeviceToken", "fcm-token-1"));

        await app.SignIn();

        // Polled rather than asserted at once, since SignIn returns as soon as Home appears.
        await app.Phone.WaitFor(() => me.DeviceTokens.Contains("fcm-token-1"), what: "the device token on the server");
        Assert.Contains(DateTime.Today, me.StreakDays);
        var (access, refresh) = await Tokens(app);
        // The JWT subject is the student's Guid, while the refresh token row links to the numeric
        // Id.
        Assert.Equal(me.Guid, new JwtSecurityTokenHandler().ReadJwtToken(access).Subject);
        Assert.Contains(Db(app).RefreshTokens, t => t.Token == refresh && t.StudentId == me.Id);
        // The saved login is a JSON object in Preferences, and its AccessToken must match the one
        // in SecureStorage.
        var saved = JObject.Parse(await app.Phone.Run(() => Preferences.Get("UserCredentials", "")));
        Assert.Equal(access, (string)saved["AccessToken"]);
    }

    [Fact]
    public async Task LoginRefusesEmptyFieldsAWrongPasswordAndABlockedStudent()
    {
        using var app = TestApp.Start();
        await app.Phone.WaitForPage<LoginPage>();

        await app.Click("signInBtn");
        await app.Phone.WaitForAlert("Please fill required fields properly");
        // Both fields are empty here, so exactly two "Field cannot be empty" labels must be
        // visible, one per field.
        Assert.Equal(2, await app.Phone.Run(() => TestApp.Descendants(app.Page).OfType<Label>().Count(l => l.IsVisible && l.Text == "Field cannot be empty")));

        await app.Type("Email", TestApp.Email);
        await app.Type("Password", "Wrong@123");
        await app.Click("signInBtn");
        await app.Phone.WaitForAlert("Invalid Username or Password");

        // Type overwrites each Entry's text, so nothing is cleared between attempts.
        await app.Type("Email", Store.BlockedEmail);
        await app.Type("Password", Store.Password);
        await app.Click("signInBtn");
        await app.Phone.WaitForAlert("User is Blocked, Please Contact your admin");

        Assert.IsType<LoginPage>(app.Page);
        // None of the three refused attempts may leave an access token behind.
        Assert.Null(await app.Phone.Run(() => SecureStorage.Default.GetAsync("JWTACCToken")));
    }

    [Fact]
    public async Task RegistrationChecksTheFormOpensTheTermsAndRegistersBackToLogin()
    {
        using var app = TestApp.Start();
        await app.Phone.WaitForPage<LoginPage>();
        await app.Click("signuplbl");
        await app.Phone.WaitForPage<RegistrationPage>();

        // Both links are spans inside a formatted label, which have no name for Click, so TapSpan
        // fires their tap recognizers.
        await TapSpan(app, "Privacy Policy");
        await app.Phone.WaitForPage<CommonWebViews>();
        // Passes once the phone logs that the web view's request for this page returned 200.
        await app.Phone.WaitForLine("privacy-policy.aspx?IsMobile=true (200)");
        await app.Phone.Back();
        await TapSpan(app, "Terms of Service");
        await app.Phone.WaitForLine("term-condition.aspx?IsMobile=true (200)");
        await app.Phone.Back();
        await app.Phone.WaitForPage<RegistrationPage>();

        // The address has no top-level domain, so it fails validation. The terms box is still
        // unchecked, and the first click shows that the terms check comes before field validation.
        await FillRegistration(app, "asha@example", "Abc@12");
        await app.Click("BtnCreateAcc");
        await app.Phone.WaitForAlert("Please read and agree");
        await app.Phone.Run(() => app.Find<CheckBox>("tacCheckbox").IsChecked = true);
        await app.Click("BtnCreateAcc");
        await app.Phone.WaitForAlert("Please check all the fields are correct");
        Assert.True(await Shown(app, "Invalid email address"));

        // FillRegistration rewrites every field, and only the email differs from the first
        // attempt.
        await FillRegistration(app, "asha@example.com", "Abc@12");
        await app.Click("BtnCreateAcc");
        // WaitForAlert returns the alert, so its full message can be checked too.
        var alert = await app.Phone.WaitForAlert("Verification Pending");
        Assert.Equal("Registration successful. Please verify your email to continue.", alert.Message);
        await app.Phone.WaitForPage<LoginPage>();
        var asha = Student(app, "asha@example.com");
        Assert.Equal(("Asha", "Rao", "9876543210"), (asha.FirstName, asha.LastName, asha.Phone));
    }

    [Fact]
    public async Task RegistrationWithAKnownEmailSaysSoAndReturnsToLogin()
    {
        using var app = TestApp.Start();
        await app.Phone.WaitForPage<LoginPage>();
        await app.Click("signuplbl");
        await app.Phone.WaitForPage<RegistrationPage>();
        // The seeded address in upper case must still be recognized. The final Assert.Single shows
        // that no second student was created under any casing.
        await FillRegistration(app, TestApp.Email.ToUpperInvariant(), "Abc@12");
        await app.Phone.Run(() => app.Find<CheckBox>("tacCheckbox").IsChecked = true);

        await app.Click("BtnCreateAcc");

        await app.Phone.WaitForAlert("Email already registered. Please login to access the courses.");
        await app.Phone.WaitForPage<LoginPage>();
        Assert.Single(Db(app).Students, s => s.Email.Equals(TestApp.Email, StringComparison.OrdinalIgnoreCase));
    }

    [Fact]
    public async Task ForgotPasswordChecksTheEmailAndShowsTheServersAnswer()
    {
        using var app = TestApp.Start();
        await app.Phone.WaitForPage<LoginPage>();
        await app.Click("frgtpwd");
        await app.Phone.WaitForPage<ForgotPasswordPage>();

        // This button is located by its text rather than by name.
        await ClickButton(app, "Send Link");
        await app.Phone.WaitForAlert("Please fill required fields properly");
        Assert.True(await Shown(app, "Field cannot be empty"));

        await app.Type("Email", TestApp.Email);
        await ClickButton(app, "Send Link");
        // Success and failure are shown as labels on the page, not as alerts, so label visibility
        // is polled.
        await app.Phone.WaitFor(() => Visible(app, "Password reset link has been sent to your email."), what: "the success message");

        await app.Type("Email", "nobody@example.com");
        await ClickButton(app, "Send Link");
        await app.Phone.WaitFor(() => Visible(app, "Email is not registered."), what: "the failure message");
        // After a failure, the earlier success message must be hidden again.
        Assert.False(await Shown(app, "Password reset link has been sent to your email."));
    }

    [Fact]
    public async Task SavedLoginOpensHomeAtTheNextStart()
    {
        using var app = TestApp.Start();
        await app.SignIn();

        // Restart starts the phone again on the same DataFolder, so Preferences and SecureStorage
        // survive and the saved login should skip LoginPage.
        app.Restart();

        await app.Phone.WaitForPage<HomePage>();
    }

    [Fact]
    public async Task LogoutRemovesTheDeviceTokenAndTheSavedLoginAndShowsLogin()
    {
        using var app = TestApp.Start();
        var me = Student(app, TestApp.Email);
        await app.Phone.WaitForPage<LoginPage>();
        await app.Phone.Run(() => Preferences.Set("DeviceToken", "fcm-token-2"));
        await app.SignIn();
        await app.Phone.WaitFor(() => me.DeviceTokens.Contains("fcm-token-2"), what: "the device token on the server");
        await app.Phone.Run(() => Shell.Current.GoToAsync("//ProfilePage"));
        await app.Phone.WaitForPage<ProfilePage>();

        // The Logout row is a Grid that carries a tap recognizer and holds a "Logout" label. Click
        // on a View fires its first TapGestureRecognizer.
        await app.Click(await app.Phone.Run(() => TestApp.Descendants(app.Page).OfType<Grid>()
            .First(g => g.GestureRecognizers.Count > 0 && g.Children.OfType<Label>().Any(l => l.Text == "Logout"))));

        await app.Phone.WaitForAlert("Are you sure want to logout?");
        await app.Phone.WaitForPage<LoginPage>();
        await app.Phone.WaitFor(() => !me.DeviceTokens.Contains("fcm-token-2"), what: "the device token removed on the server");
        // With the saved login removed, the restart below must land on LoginPage again.
        Assert.False(await app.Phone.Run(() => Preferences.ContainsKey("UserCredentials")));
        app.Restart();
        await app.Phone.WaitForPage<LoginPage>();
    }

    [Fact]
    public async Task ACallWithAnExpiredTokenShowsSessionExpiredOnceAndReturnsToLogin()
    {
        using var app = TestApp.Start();
        await app.SignIn();
        await StoreExpiredSession(app);
        // The alert flags are static, and tests share one process because parallel runs are
        // disabled. Resetting them makes this test behave like a freshly launched app.
        NewProcess();

        // Opening StreakPage makes the app call the server with the expired access token now in
        // SecureStorage.
        await app.Phone.Run(() => Shell.Current.GoToAsync("//StreakPage"));

        await app.Phone.WaitForAlert("Session Expired");
        await app.Phone.WaitForPage<LoginPage>();
        // The pause gives any duplicate alert time to appear before Assert.Single requires exactly
        // one.
        await Task.Delay(500);
        Assert.Single(app.Phone.Alerts, a => a.Title == "Session Expired");
        Assert.IsType<LoginPage>(app.Page);

        // signed in again, the new session's expiry is reported too
        await SignInAndLoadHome(app);
        await StoreExpiredSession(app);
        await app.Phone.Run(() => Shell.Current.GoToAsync("//StreakPage"));
        // NewProcess is not called again here, so a count of 2 shows the app clears its own flag
        // somewhere on this sign-in path.
        await app.Phone.WaitFor(() => app.Phone.Alerts.Count(a => a.Title == "Session Expired") == 2, what: "the second session's expiry");
        await app.Phone.WaitForPage<LoginPage>();
    }

    [Fact]
    public async Task AFailedRefreshShowsSessionExpiredInEachSession()
    {
        using var app = TestApp.Start();
        var me = Student(app, TestApp.Email);
        await app.Phone.WaitForPage<LoginPage>();
        await app.Phone.Run(() => Preferences.Set("DeviceToken", "fcm-token-3"));
        NewProcess();
        for (int session = 1; session <= 2; session++)
        {
            // Removing the token first lets the next WaitFor prove that this session's sign in
            // sent it again.
            me.DeviceTokens.Remove("fcm-token-3");
            await SignInAndLoadHome(app);
            await app.Phone.WaitFor(() => me.DeviceTokens.Contains("fcm-token-3"), what: "the device token activated with the new token");
            await StoreExpiredSession(app);
            // The server has no refresh token with this value, so the refresh that GetValidToken
            // attempts must fail.
            await app.Phone.Run(() => SecureStorage.Default.SetAsync("JWTREFToken", "unknown"));

            Assert.Equal("Invalid", await app.Phone.Run(() => AuthHelper.GetValidToken()));
            // The count must equal the loop index: one alert per session, never two in one and
            // none in another.
            await app.Phone.WaitFor(() => app.Phone.Alerts.Count(a => a.Title == "Session Expired") == session, what: $"Session Expired {session}");
            await app.Phone.WaitForPage<LoginPage>();
        }
    }

    [Fact]
    public async Task AnExpiredSavedLoginShowsSessionExpiredAtTheNextStartAndStaysOnLogin()
    {
        using var app = TestApp.Start();
        await app.SignIn();
        var (access, refresh) = await StoreExpiredSession(app);
        // StoreExpiredSession only touches SecureStorage, so the saved login is rewritten by hand
        // with the same expired pair for the restart to read.
        await app.Phone.Run(() => Preferences.Set("UserCredentials", new JObject { ["AccessToken"] = access, ["RefreshToken"] = refresh }.ToString()));

        NewProcess();
        app.Restart();

        await app.Phone.WaitForAlert("Session Expired");
        await app.Phone.WaitForPage<LoginPage>();
        await Task.Delay(500);
        Assert.IsType<LoginPage>(app.Page);
    }

    [Fact]
    public async Task AuthHelperRefreshesAnExpiredTokenAndStoresTheNewPair()
    {
        using var app = TestApp.Start();
        await app.SignIn();
        // The refresh token of this pair is valid, so GetValidToken should refresh rather than
        // report "Invalid".
        var (expired, oldRefresh) = await StoreExpiredSession(app);

        var token = await app.Phone.Run(() => AuthHelper.GetValidToken());

        var (access, refresh) = await Tokens(app);
        Assert.Equal(access, token);
        Assert.NotEqual(expired, access);
        Assert.True(new JwtSecurityTokenHandler().ReadJwtToken(access).ValidTo > DateTime.UtcNow);
        Assert.NotEqual(oldRefresh, refresh);
        // Refreshing rotates the pair: the old refresh token's row is marked revoked and a new
        // value is returned.
        Assert.True(Db(app).RefreshTokens.Single(t => t.Token == oldRefresh).Revoked);
        var saved = JObject.Parse(await app.Phone.Run(() => Preferences.Get("UserCredentials", "")));
        Assert.Equal((access, refresh), ((string)saved["AccessToken"], (string)saved["RefreshToken"]));
    }

    /// <summary>
    /// The server's Store instance, resolved from its DI container.
    /// </summary>
    static Store Db(TestApp app) => app.Server.Services.GetRequiredService<Store>();

    /// <summary>Signs in and waits until Home's sections have loaded with the new token.</summary>
    static async Task SignInAndLoadHome(TestApp app)
    {
        await app.SignIn();
        // HomePage's BindingContext is HomePageVM. Its three data flags are what the wait checks,
        // so later token changes cannot race the page's own requests.
        var home = (ViewModels.MainViewModels.HomePageVM)app.Page.BindingContext;
        await app.Phone.WaitFor(() => home.IsGrowHasData && home.IsLearnHasData && home.IsFreeHasData);
    }

    /// <summary>
    /// Exact, case-sensitive match. Single throws when no student, or more than one, has the
    /// address.
    /// </summary>
    static Student Student(TestApp app, string email) => Db(app).Students.Single(s => s.Email == email);

    /// <summary>
    /// Missing keys come back as "" instead of null, so callers compare plain strings.
    /// </summary>
    static async Task<(string Access, string Refresh)> Tokens(TestApp app) =>
        (await app.Phone.Run(() => SecureStorage.Default.GetAsync("JWTACCToken")) ?? "",
         await app.Phone.Run(() => SecureStorage.Default.GetAsync("JWTREFToken")) ?? "");

    /// <summary>Replaces the signed-in session with one whose access token has expired (its refresh token is valid).</summary>
    static async Task<(string Access, string Refresh)> StoreExpiredSession(TestApp app)
    {
        var db = Db(app);
        // The config change and the Auth.Issue call happen under the Store's lock. Any other
        // issuing done while holding the same lock cannot see the negative lifetime.
        await db.Lock.WaitAsync();
        JObject pair;
        try
        {
            // A lifetime of -5 minutes makes Auth.Issue produce an access token that expired five
            // minutes ago.
            db.Cfg["AccessTokenMinutes"] = "-5";
            pair = JObject.FromObject(Auth.Issue(db, Student(app, TestApp.Email)));
            // Cleared again before the lock is released.
            db.Cfg["AccessTokenMinutes"] = null;
        }
        finally { db.Lock.Release(); }
        // Going through JObject lets the pair be read by its member names without naming Issue's
        // result type.
        var (access, refresh) = ((string)pair["accessToken"]!, (string)pair["refreshToken"]!);
        await app.Phone.Run(async () =>
        {
            await SecureStorage.Default.SetAsync("JWTACCToken", access);
            await SecureStorage.Default.SetAsync("JWTREFToken", refresh);
        });
        return (access, refresh);
    }

    /// <summary>The app's once-per-session "Session Expired" flags start unset, as in a newly started app process.</summary>
    static void NewProcess()
    {
        // Both classes keep a private static flag with this name. GetField with ! throws if either
        // field is renamed.
        foreach (var type in new[] { typeof(CommonSettings), typeof(AuthHelper) })
            type.GetField("_isSessionExpiredAlertShown", BindingFlags.Static | BindingFlags.NonPublic)!.SetValue(null, false);
    }

    static Task FillRegistration(TestApp app, string email, string password) => app.Phone.Run(() =>
    {
        // Entries are matched by placeholder, and Single throws if a placeholder is missing or
        // shared.
        var entries = TestApp.Descendants(app.Page).OfType<Entry>().ToList();
        void Type(string placeholder, string text) => entries.Single(e => e.Placeholder == placeholder).Text = text;
        Type("first name here", "Asha");
        Type("last name here", "Rao");
        Type("example@gmail.com", email);
        Type("mobile no here", "9876543210");
        Type("password", password);
    });

    /// <summary>Taps the words of a label's span, as a finger would.</summary>
    static Task TapSpan(TestApp app, string text) => app.Phone.Run(() =>
    {
        // Labels without FormattedText add no spans through ?? []. First throws if no span has
        // this text.
        var (label, span) = TestApp.Descendants(app.Page).OfType<Label>()
            .SelectMany(l => l.FormattedText?.Spans.Select(s => (l, s)) ?? []).First(x => x.s.Text == text);
        var tap = span.GestureRecognizers.OfType<TapGestureRecognizer>().First();
        // SendTapped is non-public, so it is invoked by reflection with the label as the sender.
        typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(tap, new object[] { label, null });
    });

    static async Task ClickButton(TestApp app, string text) =>
        await app.Click(await app.Phone.Run(() => TestApp.Descendants(app.Page).OfType<Button>().First(b => b.Text == text)));

    /// <summary>
    /// Checks only each label's own IsVisible, not its parents'. It is called directly inside
    /// WaitFor predicates.
    /// </summary>
    static bool Visible(TestApp app, string text) =>
        TestApp.Descendants(app.Page).OfType<Label>().Any(l => l.IsVisible && l.Text == text);

    /// <summary>
    /// The same check made through Phone.Run, for use outside a WaitFor predicate.
    /// </summary>
    static Task<bool> Shown(TestApp app, string text) => app.Phone.Run(() => Visible(app, text));
}
