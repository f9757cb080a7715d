/*
 * Drives the notifications and streak tabs of a signed-in app against the test server's seeded
 * Store and checks what they show and where taps lead. Arrange changes or queries the Store only
 * while holding its Lock. Tab switches the shell section on the UI thread, and OpenNotifications
 * and OpenStreak then wait until their view model has finished loading. Row rebuilds a
 * notification row from the list's item template for tapping. Reloaded must be called before the
 * action that causes a reload, because it only sees the IsLoading changes that follow it.
 */
using BackendApi;
using CommunityToolkit.Mvvm.Messaging;
using LorbeTo.Models.ResponseModels;
using LorbeTo.Services.Messaging;
using LorbeTo.ViewModels.MainViewModels;
using LorbeTo.Views.MainViews;
using LorbeTo.Views.SubViews;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace LorbeTo.Tests;

/// <summary>
/// The notifications tab and the streak tab (seed: three unread notifications, logins 1, 2, 3 and 6 days ago,
/// course 1 partly viewed), and the rules they rest on.
/// </summary>
public class NotificationStreakTests
{
    [Fact]
    public async Task NotificationsOpenMarkReadReloadOnPushAndMarkAll()
    {
        using var app = TestApp.Start();
        var badge = new List<string>();
        // The list itself is the recipient, so it stays registered for as long as the test holds
        // it. Adds are locked because badge messages are sent from the app's side while the test
        // reads the list.
        WeakReferenceMessenger.Default.Register<UnReadNoficationMessagingService>(badge, (_, m) => { lock (badge) badge.Add(m.Value); });
        await app.SignIn();
        var vm = await OpenNotifications(app, 3);
        // The seeded notifications are 2 hours, 1 day and 3 days old. The 3-day one is past the
        // relative range, so it shows its local date as "MMM d".
        Assert.Equal(new[] { "2h", "1d", DateTime.UtcNow.AddDays(-3).ToLocalTime().ToString("MMM d") }, vm.AllNotifications.Select(n => n.DisplayTime));
        Assert.Contains("IsUnRead", badge);

        var video = vm.AllNotifications.Single(n => n.NotificationType == "NewVideoAdded");
        // Tapping the video notification opens the player at course 1, chapter 12, content 121. It
        // also drops the row from the list and marks it read on the server.
        await app.Click(Row(app, video));
        await app.Phone.WaitForPage<TestVideoPlayer>();
        Assert.Contains("course-details-show.aspx?crs=1&", PlayerUrl(app));
        Assert.EndsWith("&ch=12&cont=121", PlayerUrl(app));
        await app.Phone.WaitFor(() => !vm.AllNotifications.Contains(video), what: "the tapped notification removed");
        Assert.True(Arrange(app, db => db.Notifications.Single(n => n.Id == video.NotificationId).IsRead));

        // Subscribed before going back, so the reload the page runs when it reappears is not
        // missed.
        var reloaded = Reloaded(vm);
        await app.Phone.Back();
        await app.Phone.WaitForPage<NotificationPage>();
        await reloaded;
        // Adds a course notification on the server. The push message below then makes the view
        // model reload without any tap.
        Arrange(app, db => db.Notify(db.Students[0], "NewCourseAdded", "Fresh course", "Just added.", "{\"CourseId\":\"2\"}"));
        reloaded = Reloaded(vm);
        WeakReferenceMessenger.Default.Send(new PushNotificationRecieved("Recived")); // as the push service does
        await reloaded;
        // Three seeded, minus the read video one, plus the new one gives three, with the newest
        // first.
        Assert.Equal(new[] { "Fresh course", "New course: Data Visualization with Python", "New course: Machine Learning Foundations" },
            vm.AllNotifications.Select(n => n.NotificationTittle));

        // Mark all empties the list, sends a final IsRead badge message and shows the
        // no-notifications label.
        await app.Click("markallasreadlbl");
        await app.Phone.WaitFor(() => vm.IsNoData && vm.AllNotifications.Count == 0, what: "no data");
        Assert.Equal("IsRead", badge.Last());
        Assert.Contains(TestApp.Descendants(app.Page).OfType<Label>(), l => l.Text == "No Notifications" && l.IsVisible);
    }

    [Fact]
    public async Task NewCourseOpensCoursePageAndUnsubscribedVideoSaysSubscriptionRequired()
    {
        using var app = TestApp.Start();
        await app.SignIn();
        // A video in course 8, which the signed-in student has no subscription for. With the three
        // seeded notifications this makes four, and it becomes the first row.
        Arrange(app, db => db.Notify(db.Students[0], "NewVideoAdded", "New lesson in a Grow course", "Lesson 1.2.",
            "{\"NotificationType\":\"NewVideoAdded\",\"CourseId\":\"8\",\"ContentHeadingId\":\"81\",\"ContentId\":\"812\"}"));
        var vm = await OpenNotifications(app, 4);

        var paid = vm.AllNotifications[0];
        await app.Click(Row(app, paid));
        // The unsubscribed video shows an alert instead of the player, yet the notification still
        // leaves the list and the page stays.
        var alert = await app.Phone.WaitForAlert("Subscription Required");
        Assert.StartsWith("You are not subscribed", alert.Message);
        await app.Phone.WaitFor(() => !vm.AllNotifications.Contains(paid), what: "the tapped notification removed");
        Assert.IsType<NotificationPage>(app.Page);

        var course = vm.AllNotifications.First(n => n.NotificationType == "NewCourseAdded");
        await app.Click(Row(app, course));
        var coursePage = await app.Phone.WaitForPage<CourseAvailPage>();
        // The course page's view model carries the course id "12" taken from the tapped
        // notification.
        Assert.Equal("12", ((ViewModels.SubViewModels.CourseAvailPageVM)coursePage.BindingContext).CourseId);
        await app.Phone.WaitFor(() => !vm.AllNotifications.Contains(course), what: "the tapped notification removed");
    }

    [Fact]
    public async Task MarkAsReadRemovesOnlyThatNotification()
    {
        using var app = TestApp.Start();
        await app.SignIn();
        var vm = await OpenNotifications(app, 3);
        var middle = vm.AllNotifications[1];
        var others = vm.AllNotifications.Where(n => n != middle).ToList();

        var row = Row(app, middle);
        await app.Click(TestApp.Descendants(row).OfType<Label>().Single(l => l.Text == "Mark As Read"));
        await app.Phone.WaitFor(() => vm.AllNotifications.Count == 2, what: "one removed");

        Assert.Equal(others, vm.AllNotifications);
        Assert.IsType<NotificationPage>(app.Page);
        // Among read notifications that are not General, only the tapped one's id may appear, so
        // no other row was marked.
        Assert.Equal(new[] { middle.NotificationId }, Arrange(app, db =>
            db.Notifications.Where(n => n.IsRead && n.Type != "General").Select(n => n.Id).ToList()));
    }

    [Fact]
    public async Task PagingLoadsMoreUntilTheTotal()
    {
        using var app = TestApp.Start();
        await app.SignIn();
        // Twelve General notes plus the three seeded ones give 15 unread. The first load brings 10
        // of them, leaving more pending.
        Arrange(app, db => { for (int i = 0; i < 12; i++) db.Notify(db.Students[0], "General", $"Note {i}", "Hello."); });
        var vm = await OpenNotifications(app, 10);
        var list = await app.Phone.Run(() => TestApp.Descendants(app.Page).OfType<DevExpress.Maui.CollectionView.DXCollectionView>().Single());
        Assert.True(vm.IsDatasPending);

        // Reaching the end of the list asks for the next page. It brings the remaining 5, making
        // 15, clears IsDatasPending and turns off load-more.
        await app.Phone.Run(list.SendRemainingItemsThresholdReached);
        await app.Phone.WaitFor(() => vm.AllNotifications.Count == 15 && !vm.NextPageLoading, what: "the second page");
        Assert.False(vm.IsDatasPending);
        Assert.False(await app.Phone.Run(() => list.IsLoadMoreEnabled));

        // A further trigger after the last page must add nothing, and the distinct count shows no
        // row was loaded twice.
        await app.Phone.Run(list.SendRemainingItemsThresholdReached);
        await Task.Delay(300);
        Assert.Equal(15, vm.AllNotifications.Count);
        Assert.Equal(15, vm.AllNotifications.Select(n => n.NotificationId).Distinct().Count());
    }

    [Fact]
    public async Task PagingAfterMarkingOneReadSkipsNone()
    {
        using var app = TestApp.Start();
        await app.SignIn();
        Arrange(app, db => { for (int i = 0; i < 12; i++) db.Notify(db.Students[0], "General", $"Note {i}", "Hello."); });
        var vm = await OpenNotifications(app, 10);
        // One of the 15 is marked read first, so the unread set shrinks to 14 while 9 rows are
        // shown.
        await app.Click(TestApp.Descendants(Row(app, vm.AllNotifications[0])).OfType<Label>().Single(l => l.Text == "Mark As Read"));
        await app.Phone.WaitFor(() => vm.AllNotifications.Count == 9, what: "one removed");

        var list = await app.Phone.Run(() => TestApp.Descendants(app.Page).OfType<DevExpress.Maui.CollectionView.DXCollectionView>().Single());
        // Loads pages while more are pending. The cap of four stops an endless loop if
        // IsDatasPending never clears.
        for (int i = 0; i < 4 && vm.IsDatasPending; i++)
        {
            await app.Phone.Run(list.SendRemainingItemsThresholdReached);
            await app.Phone.WaitFor(() => !vm.NextPageLoading);
        }
        // Every one of the 14 still-unread notifications must arrive, even though the unread set
        // shrank by one between pages.
        Assert.Equal(14, vm.AllNotifications.Select(n => n.NotificationId).Distinct().Count()); // the 14 still unread
        Assert.False(vm.IsDatasPending);
    }

    [Fact]
    public void RelativeTimeLabels()
    {
        var now = DateTime.UtcNow;
        // Under a minute reads "Just now". Above that the value is cut down to whole units: 5.5
        // minutes gives "5m", 23.5 hours "23h" and 2.9 days "2d".
        Assert.Equal("Just now", NotificationPageVM.FormatNotificationTime(now.AddSeconds(-30)));
        Assert.Equal("5m", NotificationPageVM.FormatNotificationTime(now.AddMinutes(-5.5)));
        Assert.Equal("23h", NotificationPageVM.FormatNotificationTime(now.AddHours(-23.5)));
        Assert.Equal("2d", NotificationPageVM.FormatNotificationTime(now.AddDays(-2.9)));
        // Older ones show the phone's own date: 12:00 UTC is already the next day at UTC+14.
        var tz = Environment.GetEnvironmentVariable("TZ");
        try
        {
            // .NET on Unix takes the local zone from TZ. ClearCachedData drops the cached local
            // zone so the new one is read.
            Environment.SetEnvironmentVariable("TZ", "Pacific/Kiritimati");
            TimeZoneInfo.ClearCachedData();
            // Noon UTC plus 14 hours passes local midnight, so the label shows the next day's
            // date.
            Assert.Equal("Apr 6", NotificationPageVM.FormatNotificationTime(new DateTime(2025, 4, 5, 12, 0, 0, DateTimeKind.Utc)));
        }
        finally
        {
            // Restored in finally so other tests keep the machine's own zone.
            Environment.SetEnvironmentVariable("TZ", tz);
            TimeZoneInfo.ClearCachedData();
        }
    }

    [Fact]
    public async Task StreakShowsWeekCountAndOpensOngoingCourse()
    {
        using var app = TestApp.Start();
        await app.SignIn();
        var (page, vm) = await OpenStreak(app);

        // Steps back to this week's Monday. Sunday is 0, so (0 + 6) % 7 = 6 goes back six days,
        // and Monday gives (1 + 6) % 7 = 0.
        var monday = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));
        Assert.Equal(Enumerable.Range(0, 7).Select(i => monday.AddDays(i)), vm.WeekDays.Select(d => d.Date));
        // Today, from this sign-in, is flagged along with the seeded logins 1, 2, 3 and 6 days
        // ago. Future days have negative Days and are never flagged.
        Assert.Equal(vm.WeekDays.Select(d => (DateTime.Today - d.Date).Days is 0 or 1 or 2 or 3 or 6), vm.WeekDays.Select(d => d.IsStreak));
        var dayLabels = await app.Phone.Run(() => TestApp.Descendants(page).OfType<Label>().Where(l => l.Text == DateTime.Today.ToString("dd")).ToList());
        Assert.Equal(Colors.Black, dayLabels.Single().TextColor);
        // Today and the three days before it run unbroken, giving 4. The login 6 days ago lies
        // past the gap at days 4 and 5.
        Assert.Equal(4, vm.StreakCount);
        Assert.Equal($"Last logged in {DateTime.Today:dd MMM yyyy}", vm.StreakMessage);

        // The ongoing course opens the player at its last viewed chapter 11 and content 112.
        await app.Click(CourseRow(app, "Python Basics for Beginners"));
        await app.Phone.WaitForPage<TestVideoPlayer>();
        Assert.Contains("course-details-show.aspx?crs=1&", PlayerUrl(app));
        Assert.EndsWith("&ch=11&cont=112", PlayerUrl(app));
    }

    [Fact]
    public async Task PreviousAndNextMoveTheWeekBySevenDays()
    {
        using var app = TestApp.Start();
        await app.SignIn();
        var (page, vm) = await OpenStreak(app);
        var monday = vm.WeekDays[0].Date;

        await app.Click(WeekButton(app, "<"));
        await app.Phone.WaitFor(() => vm.WeekDays.Count == 7 && vm.WeekDays[0].Date == monday.AddDays(-7), what: "the previous week");
        // The previous week does not contain today, so only the seeded logins that fall inside it
        // are flagged.
        Assert.Equal(vm.WeekDays.Select(d => (DateTime.Today - d.Date).Days is 1 or 2 or 3 or 6), vm.WeekDays.Select(d => d.IsStreak));

        await app.Click(WeekButton(app, ">"));
        await app.Phone.WaitFor(() => vm.WeekDays[0].Date == monday, what: "this week again");
        await app.Click(WeekButton(app, ">"));
        await app.Phone.WaitFor(() => vm.WeekDays[0].Date == monday.AddDays(7), what: "the next week");
        // Next week lies wholly in the future, so no day can be flagged.
        Assert.All(vm.WeekDays, d => Assert.False(d.IsStreak));
    }

    [Fact]
    public async Task StreakCountStopsAtAGap()
    {
        using var app = TestApp.Start();
        await app.SignIn();
        // Without yesterday the unbroken run is today alone, so the count is 1.
        Arrange(app, db => db.Students[0].StreakDays.Remove(DateTime.Today.AddDays(-1)));
        var (_, vm) = await OpenStreak(app);
        Assert.Equal(1, vm.StreakCount);
    }

    [Fact]
    public async Task UnsubscribedOngoingCourseOpensSubscriptionPage()
    {
        using var app = TestApp.Start();
        await app.SignIn();
        // A view record for course 8 makes it an ongoing course that the student has no
        // subscription for.
        Arrange(app, db => db.Students[0].Views[8] = new CourseView { LastCh = 81, LastCont = 811, Viewed = { 811 }, LastAt = DateTime.UtcNow });
        await OpenStreak(app);

        await app.Click(CourseRow(app, "Machine Learning Foundations"));
        await app.Phone.WaitForPage<SubscriptionPage>();
        // The tap records the plan and course id in App's static fields before opening the
        // subscription page.
        Assert.Equal("Grow", App.ClickedSubscriptionPlan);
        Assert.Equal(8, App.SubscriptionClickedCourseId);
    }

    [Fact]
    public async Task FailedStreakCallsAlertWithTheirMessage()
    {
        using var app = TestApp.Start();
        await app.SignIn();
        // A blocked student makes both streak calls fail. Each failure raises its own alert,
        // titled "Error" and carrying that call's message.
        Arrange(app, db => db.Students[0].Blocked = true);
        await Tab<StreakPage>(app);

        var count = await app.Phone.WaitForAlert("Error while fetching streak count");
        var week = await app.Phone.WaitForAlert("Error while fetching weekly streaks");
        Assert.Equal(("Error", "Error while fetching streak count"), (count.Title, count.Message));
        Assert.Equal(("Error", "Error while fetching weekly streaks"), (week.Title, week.Message));
    }

    /// <summary>
    /// Holds the Store's Lock for the whole change and releases it even if the change throws.
    /// Returning the result lets one helper serve both edits and queries.
    /// </summary>
    static T Arrange<T>(TestApp app, Func<Store, T> change)
    {
        var db = app.Server.Services.GetRequiredService<Store>();
        db.Lock.Wait();
        try { return change(db); }
        finally { db.Lock.Release(); }
    }

    /// <summary>
    /// Wraps an edit into the returning form. The 0 is discarded.
    /// </summary>
    static void Arrange(TestApp app, Action<Store> change) => Arrange(app, db => { change(db); return 0; });

    /// <summary>Taps a tab of the bottom bar, as the platform's tab bar does.</summary>
    static async Task<T> Tab<T>(TestApp app) where T : Page
    {
        // Runs on the UI thread and picks the section whose content route equals the page type's
        // name. First throws if no tab has that route.
        await app.Phone.Run(() =>
        {
            var item = app.Phone.Shell.CurrentItem;
            ((IShellItemController)item).ProposeSection(item.Items.First(s => s.Items.Any(c => c.Route == typeof(T).Name)));
        });
        return await app.Phone.WaitForPage<T>();
    }

    static async Task<NotificationPageVM> OpenNotifications(TestApp app, int count)
    {
        var vm = (NotificationPageVM)(await Tab<NotificationPage>(app)).BindingContext;
        // Waits for both the expected count and the end of loading.
        await app.Phone.WaitFor(() => vm.AllNotifications.Count == count && !vm.IsLoading, what: $"{count} notifications");
        return vm;
    }

    /// <summary>Completes when the list's next load has finished.</summary>
    static Task Reloaded(NotificationPageVM vm)
    {
        var done = new TaskCompletionSource();
        // TrySetResult tolerates IsLoading turning false again later. The handler is never
        // removed, and later calls do nothing.
        vm.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(vm.IsLoading) && !vm.IsLoading) done.TrySetResult(); };
        // After 15 seconds the task faults with a timeout, so a reload that never happens fails
        // the test instead of hanging it.
        return done.Task.WaitAsync(TimeSpan.FromSeconds(15));
    }

    static async Task<(StreakPage, StreakPageVM)> OpenStreak(TestApp app)
    {
        var page = await Tab<StreakPage>(app);
        var vm = (StreakPageVM)page.BindingContext;
        // StreakCount > 0 holds once loaded, because the sign-in itself counts as today's login.
        await app.Phone.WaitFor(() => vm.WeekDays.Count == 7 && vm.IsLoaded && vm.IsCoursesLoaded && vm.StreakCount > 0, what: "the streak page loaded");
        return (page, vm);
    }

    /// <summary>The notification list's row for an item (the list has no x:Name for TestApp.ItemView).</summary>
    static View Row(TestApp app, NotificationDto item) => app.Phone.Run(() =>
    {
        // Builds a new row from the list's template and binds it to the item, rather than
        // searching the rendered list for it. Single requires exactly one ItemsView on the page.
        var view = (View)TestApp.Descendants(app.Page).OfType<ItemsView>().Single().ItemTemplate.CreateContent();
        view.BindingContext = item;
        // Blocks the test thread until the UI-thread work finishes, so these helpers can return
        // plain values.
        return view;
    }).GetAwaiter().GetResult();

    static View CourseRow(TestApp app, string name) => app.Phone.Run(() => TestApp.Descendants(app.Page).OfType<Border>()
        .First(b => b.GestureRecognizers.Count > 0 && b.BindingContext is OngoingCoursesResponseDTO c && c.CourseName == name)).GetAwaiter().GetResult();

    static Button WeekButton(TestApp app, string text) =>
        app.Phone.Run(() => TestApp.Descendants(app.Page).OfType<Button>().Single(b => b.Text == text)).GetAwaiter().GetResult();

    static string PlayerUrl(TestApp app) =>
        app.Phone.Run(() => ((UrlWebViewSource)TestApp.Descendants(app.Page).OfType<WebView>().Single().Source).Url).GetAwaiter().GetResult();
}
