/*
 * End-to-end tests of Home, the course catalogue, its filters and the course pages, each driven
 * through a TestApp: start it, sign in, act on the UI thread with Phone.Run or Click, then wait
 * for view-model state, a page or a printed line. The server's Store starts with 12 courses (3
 * Free, 4 Learn, 5 Grow, the order BadgeShowsEachCoursePlan asserts), and AddCourses and Arrange
 * change it under its lock before or between requests. App's static filter and subscription fields
 * outlive a test, so OpenCatalogue clears the filters first.
 */
using BackendApi;
using DevExpress.Maui.CollectionView;
using LorbeTo.ViewModels.MainViewModels;
using LorbeTo.ViewModels.SubViewModels;
using LorbeTo.Views.MainViews;
using LorbeTo.Views.SubViews;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace LorbeTo.Tests;

/// <summary>Home, the course catalogue with its filters, and the course pages.</summary>
public class CourseTests
{
    [Fact]
    public async Task HomeShowsEachPlanPagesRefreshesAndOpensCatalogueAndCourse()
    {
        using var app = TestApp.Start();
        // With 6 added there are 11 Grow courses; the first load holds 10, so the threshold call
        // below has exactly one more to fetch.
        AddCourses(app, "Grow", 6);
        await app.SignIn();
        var vm = (HomePageVM)app.Page.BindingContext;
        // All three plan lists must finish loading before the titles and counts are checked, since
        // they load independently.
        await app.Phone.WaitFor(() => vm.IsGrowHasData && vm.IsLearnHasData && vm.IsFreeHasData && vm.AllGrowCoruses.Count == 10);
        Assert.Equal(("Grow With Us", "Learn With Us", "Free"), (vm.GrowSubscription.SubscriptionTitle, vm.LearnSubscription.SubscriptionTitle, vm.FreeSubscription.SubscriptionTitle));
        Assert.Equal((4, 3), (vm.AllLearnCoruses.Count, vm.AllFreeCoruses.Count));
        Assert.All(vm.AllLearnCoruses, c => Assert.Equal("Learn", c.SubscriptionType));

        // Run puts the threshold event on the UI thread, as a list scrolled near its end would
        // raise it.
        await app.Phone.Run(() => app.Find<DXCollectionView>("GrowDatas").SendRemainingItemsThresholdReached());
        await app.Phone.WaitFor(() => vm.AllGrowCoruses.Count == 11 && !vm.IsGrowPending);

        AddCourses(app, "Free", 1);
        // Setting IsRefreshing is what a pull gesture does; the added Free course makes the count
        // 3 + 1 = 4.
        await app.Phone.Run(() => TestApp.Descendants(app.Page).OfType<RefreshView>().Single().IsRefreshing = true);
        await app.Phone.WaitFor(() => vm.AllFreeCoruses.Count == 4);

        // Index 1 is the second Free course, which the next wait expects to be "Intro to Graphic
        // Design".
        await app.Click(app.ItemView("FreeDatas", vm.AllFreeCoruses[1]));
        var course = (CourseAvailPageVM)(await app.Phone.WaitForPage<CourseAvailPage>()).BindingContext;
        await app.Phone.WaitFor(() => course.CourseDetails?.CourseName == "Intro to Graphic Design" && course.IsSubscribed);
        await app.Phone.Back();

        // The index counts the matching labels in the order Descendants walks the page.
        await TapText(app, "See All", 1); // the Learn section
        var catalogue = (DashboardPageVM)(await app.Phone.WaitForPage<DashboardPage>()).BindingContext;
        await app.Phone.WaitFor(() => catalogue.AllDatas.Count == 4 && catalogue.SelectedSubscriptionType.SubKeyWord == "Learn");
        await app.Phone.Back();

        await TapText(app, "Search Courses");
        await app.Phone.WaitForPage<DashboardPage>();
        // The whole catalogue is 12 seeded + 6 Grow + 1 Free = 19 courses.
        await app.Phone.WaitFor(() => catalogue.AllDatas.Count == 19 && catalogue.SelectedSubscriptionType.SubKeyWord == "All");
    }

    [Fact]
    public async Task CatalogueSearchesFiltersAndOpensCourses()
    {
        using var app = await OpenCatalogue();
        var vm = (DashboardPageVM)app.Page.BindingContext;
        await app.Type("searchBar", "python");
        // The title counts the matches, and with no match it becomes "No Courses Found" rather
        // than "0 Courses Found".
        await app.Phone.WaitFor(() => vm.DataTittle == "3 Courses Found" && vm.AllDatas.Count == 3);
        await app.Type("searchBar", "zzz");
        await app.Phone.WaitFor(() => vm.DataTittle == "No Courses Found" && vm.IsNoData);
        await app.Type("searchBar", "");
        // Clearing the search restores all 12 seeded courses.
        await app.Phone.WaitFor(() => vm.AllDatas.Count == 12);
        AddCourses(app, "Free", 1); // a Business course; pulling with the field already empty reloads
        await app.Phone.Run(() => TestApp.Descendants(app.Page).OfType<RefreshView>().Single().IsRefreshing = true);
        // 12 + 1 = 13, and IsRefreshing must have dropped back to false after the reload.
        await app.Phone.WaitFor(() => vm.AllDatas.Count == 13 && !vm.IsRefreshing, what: "the new course listed");

        await TapText(app, "\uE429");
        await app.Phone.WaitForPage<LorbeTo.Views.Popups.FilterPopup>();
        await TapText(app, "Design");
        await app.Click("BtnApply");
        await app.Phone.WaitForPage<DashboardPage>();
        // The title counts one filter here, and every listed course has to belong to Design.
        await app.Phone.WaitFor(() => vm.FilterTittle == "1 Filter Applied" && vm.AllDatas.Count == 3);
        Assert.All(vm.AllDatas, c => Assert.Equal("Design", c.CategoryName));

        // From the catalogue a Free course opens CourseAvailPage, while the Learn course below,
        // with no active plan, opens CourseNotAvailPage.
        await app.Click(app.ItemView("CVDatas", vm.AllDatas.Single(c => c.SubscriptionType == "Free")));
        var open = (CourseAvailPageVM)(await app.Phone.WaitForPage<CourseAvailPage>()).BindingContext;
        await app.Phone.WaitFor(() => open.CourseDetails?.CourseName == "Intro to Graphic Design");
        await app.Phone.Back();
        await app.Click(app.ItemView("CVDatas", vm.AllDatas.Single(c => c.SubscriptionType == "Learn")));
        var closed = (CourseNotAvailPageVM)(await app.Phone.WaitForPage<CourseNotAvailPage>()).BindingContext;
        await app.Phone.WaitFor(() => closed.CourseDetails?.CourseName == "UI Design Fundamentals" && closed.SText == "Learn");
        await app.Click(Button(app, "Start"));
        await app.Phone.WaitForPage<SubscriptionPage>();
        // Tapping Start stores the plan and the course id in App's static fields for
        // SubscriptionPage to read.
        Assert.Equal(("Learn", 5), (App.ClickedSubscriptionPlan, App.SubscriptionClickedCourseId));
        Assert.Empty(app.Phone.Errors);
    }

    [Fact]
    public async Task VoiceSearchFillsTheSearchFieldOrSaysWhyNot()
    {
        using var app = await OpenCatalogue();
        var vm = (DashboardPageVM)app.Page.BindingContext;
        var mic = new List<bool>();
        // Each IsMicEnabled change is recorded, so the order of enable and disable across the
        // three taps can be checked below.
        vm.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(vm.IsMicEnabled)) mic.Add(vm.IsMicEnabled); };
        app.Phone.SpokenText = "python";
        await TapText(app, "\uE029");
        await app.Phone.WaitFor(() => vm.DataTittle == "3 Courses Found" && vm.AllDatas.Count == 3);
        Assert.Equal("python", await app.Phone.Run(() => app.Find<Entry>("searchBar").Text));

        app.Phone.MicrophoneAllowed = false;
        await TapText(app, "\uE029");
        await app.Phone.WaitForLine("SNACKBAR: Please allow the microphone");
        app.Phone.MicrophoneAllowed = true;
        app.Phone.SpokenText = null;
        await TapText(app, "\uE029");
        await app.Phone.WaitForLine("SNACKBAR: Could not hear you");
        // Each of the three taps turns the mic off while listening and on again after, whatever
        // the outcome, giving three false-true pairs.
        Assert.Equal(new[] { false, true, false, true, false, true }, mic);
        // Only the first tap heard anything; the refused permission and the silence each print
        // their own MIC line.
        Assert.Equal(new[] { "MIC: heard \"python\"", "MIC: permission refused", "MIC: heard nothing" }, app.Phone.Lines.Where(l => l.StartsWith("MIC:")));
        // Neither failed attempt changes the search field or the list from the first, successful
        // one.
        Assert.Equal(("python", 3), await app.Phone.Run(() => (app.Find<Entry>("searchBar").Text, vm.AllDatas.Count)));
        Assert.Empty(app.Phone.Errors);
    }

    [Fact]
    public async Task CoursePageStartsThePlayerOrSubscribesToItsPlan()
    {
        using var app = TestApp.Start();
        await app.SignIn();
        var home = (HomePageVM)app.Page.BindingContext;
        await app.Phone.WaitFor(() => home.IsLearnHasData && home.IsFreeHasData);

        await app.Click(app.ItemView("FreeDatas", home.AllFreeCoruses[0]));
        var vm = (CourseAvailPageVM)(await app.Phone.WaitForPage<CourseAvailPage>()).BindingContext;
        // The Free course counts as subscribed, so the action button reads Start.
        await app.Phone.WaitFor(() => vm.CourseDetails?.CourseName == "Python Basics for Beginners" && vm.IsSubscribed && vm.IsActionEnabled);
        Assert.Equal("Free", vm.SText);
        await app.Click(Button(app, "Start"));
        await app.Phone.WaitForPage<TestVideoPlayer>();
        var me = Db(app).Students.Single(s => s.Email == TestApp.Email);
        // the student last stopped at lesson 112 of chapter 11: the player resumes there and records the view
        await app.Phone.WaitForLine($"WEB: {app.ServerUrl}course-details-show.aspx?crs=1&wid={me.Guid}&wpkv={me.PassKey}&isMobile=true&ch=11&cont=112 (200)");
        // LastAt within the last minute shows that opening the player updated the server's view
        // record.
        Assert.True(me.Views[1].LastAt > DateTime.UtcNow.AddMinutes(-1));
        await app.Phone.Back();
        // The first Back leaves the player and the second leaves the course page, returning to
        // Home.
        await app.Phone.Back();

        await app.Click(app.ItemView("LearnDatas", home.AllLearnCoruses[0]));
        await app.Phone.WaitForPage<CourseAvailPage>();
        // The wait reads the vm of the first visit, so it passes only if the second
        // CourseAvailPage is bound to that same instance; from Home a Learn course also opens
        // CourseAvailPage, but shows Subscribe.
        await app.Phone.WaitFor(() => vm.CourseDetails?.CourseName == "Advanced Python Programming" && vm.IsNotSubscribed && vm.IsActionEnabled);
        Assert.Equal("Learn", vm.SText);
        await app.Click(Button(app, "Subscribe"));
        await app.Phone.WaitForPage<SubscriptionPage>();
        // Subscribe stores the plan and the course id (4, the first Learn course) for
        // SubscriptionPage.
        Assert.Equal(("Learn", 4), (App.ClickedSubscriptionPlan, App.SubscriptionClickedCourseId));
        Assert.Empty(app.Phone.Errors);
    }

    [Fact]
    public async Task SeveralFiltersNarrowTheListTogetherAndSetTheTitles()
    {
        using var app = await OpenCatalogue();
        var vm = (DashboardPageVM)app.Page.BindingContext;
        await app.Type("searchBar", "python");
        await app.Phone.WaitFor(() => vm.DataTittle == "3 Courses Found");

        await TapText(app, "\uE429");
        await app.Phone.WaitForPage<LorbeTo.Views.Popups.FilterPopup>();
        await TapText(app, "Programming");
        await TapText(app, "Data Science");
        await TapText(app, "Asha Raman");
        await app.Phone.Run(() => app.Find<Picker>("SortByPickr").SelectedIndex = 2); // Z to A
        await app.Click("BtnApply");
        // The waits fit a title that counts one per kind of filter: the two categories, the
        // instructor and a non-default sort give 3, and the search still applies, leaving 2
        // courses.
        await app.Phone.WaitFor(() => vm.FilterTittle == "3 Filters Applied" && vm.DataTittle == "2 Courses Found" && vm.AllDatas.Count == 2);
        Assert.Equal(new[] { "Python Basics for Beginners", "Advanced Python Programming" }, vm.AllDatas.Select(c => c.CourseName));

        await TapText(app, "\uE429");
        await app.Phone.WaitForPage<LorbeTo.Views.Popups.FilterPopup>();
        await app.Phone.Run(() => app.Find<Picker>("SortByPickr").SelectedIndex = 0); // Default is no filter
        await TapText(app, "Asha Raman");
        await app.Click("BtnApply");
        // With the sort back at Default and the instructor tapped off, only the categories remain,
        // so the title reads 1 filter, and the search plus the categories match 3 courses.
        await app.Phone.WaitFor(() => vm.FilterTittle == "1 Filter Applied" && vm.DataTittle == "3 Courses Found");

        await TapText(app, "\uE429");
        await app.Phone.WaitForPage<LorbeTo.Views.Popups.FilterPopup>();
        // Cancel clears every filter, but the "python" search stays, so 3 courses remain.
        await app.Click("BtnCancel");
        await app.Phone.WaitFor(() => !vm.IsFiltered && vm.DataTittle == "3 Courses Found");
        Assert.Empty(app.Phone.Errors);
    }

    [Fact]
    public async Task PagingStopsAtTheTotal()
    {
        using var app = TestApp.Start();
        // 5 + 15 = 20 Grow courses and 12 + 15 = 27 in all.
        AddCourses(app, "Grow", 15); // 20 Grow courses, 27 in all
        await app.SignIn();
        var home = (HomePageVM)app.Page.BindingContext;
        // IsGrowPending stays true while more Grow courses are left on the server than are shown.
        await app.Phone.WaitFor(() => home.AllGrowCoruses.Count == 10 && home.IsGrowPending);
        await app.Phone.Run(() => app.Find<DXCollectionView>("GrowDatas").SendRemainingItemsThresholdReached());
        await app.Phone.WaitFor(() => home.AllGrowCoruses.Count == 20 && !home.IsGrowPending);
        // Distinct ids check that the second page adds new courses and does not repeat the first
        // 10.
        Assert.Equal(20, home.AllGrowCoruses.Select(c => c.Id).Distinct().Count());
        Assert.False(app.Find<DXCollectionView>("GrowDatas").IsLoadMoreEnabled);

        await TapText(app, "Search Courses");
        var vm = (DashboardPageVM)(await app.Phone.WaitForPage<DashboardPage>()).BindingContext;
        // The catalogue's first page holds 20 of the 27, and the title reports the server's total
        // rather than the number loaded.
        await app.Phone.WaitFor(() => vm.AllDatas.Count == 20 && vm.IsDatasPending && vm.DataTittle == "27 Courses Found");
        await app.Phone.Run(() => app.Find<DXCollectionView>("CVDatas").SendRemainingItemsThresholdReached());
        await app.Phone.WaitFor(() => vm.AllDatas.Count == 27 && !vm.IsDatasPending && !vm.NextPageLoading);
        Assert.Equal(27, vm.AllDatas.Select(c => c.Id).Distinct().Count());
        Assert.False(app.Find<DXCollectionView>("CVDatas").IsLoadMoreEnabled); // the list asks for no more
    }

    [Fact]
    public async Task BadgeShowsEachCoursePlan()
    {
        using var app = await OpenCatalogue();
        var vm = (DashboardPageVM)app.Page.BindingContext;
        Assert.Equal(Enumerable.Repeat("Free", 3).Concat(Enumerable.Repeat("Learn", 4)).Concat(Enumerable.Repeat("Grow", 5)), vm.AllDatas.Select(c => c.SText));
        // The icon is the badge text lower-cased plus ".png", for example "Learn" becomes
        // "learn.png".
        Assert.All(vm.AllDatas, c => Assert.Equal(c.SText.ToLower() + ".png", c.SIconSrc));
    }

    [Fact]
    public async Task ActiveSubscriptionDecidesStartOrSubscribe()
    {
        using var app = TestApp.Start();
        // An active Learn subscription for the signed-in student, running from a day ago to 30
        // days ahead, is added before sign-in so that Home loads with it.
        Arrange(app, db => db.Subs.Add(new StudentSub { Id = db.NextId(), StudentId = db.Students.Single(s => s.Email == TestApp.Email).Id,
            PlanKey = "Learn", Start = DateTime.UtcNow.AddDays(-1), End = DateTime.UtcNow.AddDays(30) }));
        await app.SignIn();
        var home = (HomePageVM)app.Page.BindingContext;
        await app.Phone.WaitFor(() => home.IsGrowHasData && home.IsLearnHasData);

        await app.Click(app.ItemView("LearnDatas", home.AllLearnCoruses[0]));
        var course = (CourseAvailPageVM)(await app.Phone.WaitForPage<CourseAvailPage>()).BindingContext;
        // Id 4 is the first Learn course and id 8 below is the first Grow course.
        await app.Phone.WaitFor(() => course.CourseDetails?.CourseDetailsId == 4 && course.IsActionEnabled);
        Assert.True(course.IsSubscribed && !course.IsNotSubscribed); // Start shows
        await app.Phone.Back();
        await app.Click(app.ItemView("GrowDatas", home.AllGrowCoruses[0]));
        await app.Phone.WaitFor(() => course.CourseDetails?.CourseDetailsId == 8 && course.IsActionEnabled && course.IsNotSubscribed);
        Assert.Equal(("Grow", false), (course.SText, course.IsSubscribed)); // Subscribe shows, for Grow
        await app.Phone.Back();

        await TapText(app, "Search Courses");
        var vm = (DashboardPageVM)(await app.Phone.WaitForPage<DashboardPage>()).BindingContext;
        await app.Phone.WaitFor(() => vm.AllDatas.Count == 12);
        // In the catalogue the active Learn plan now sends Learn course 6 to CourseAvailPage,
        // while Grow course 8 still goes to CourseNotAvailPage.
        await app.Click(app.ItemView("CVDatas", vm.AllDatas.Single(c => c.Id == 6))); // Learn
        await app.Phone.WaitForPage<CourseAvailPage>();
        await app.Phone.Back();
        await app.Click(app.ItemView("CVDatas", vm.AllDatas.Single(c => c.Id == 8))); // Grow
        await app.Phone.WaitForPage<CourseNotAvailPage>();
        Assert.Empty(app.Phone.Errors);
    }

    /// <summary>Signs in and opens the catalogue of every plan from Home's search bar, loaded.</summary>
    static async Task<TestApp> OpenCatalogue(TestApp app = null)
    {
        app ??= TestApp.Start();
        // These fields are read through the type, so they are static and would otherwise keep an
        // earlier test's filters.
        App.SortByFilter = App.CategoryIds = App.InstructorIds = ""; // a new app process starts without filters
        await app.SignIn();
        await TapText(app, "Search Courses");
        var vm = (DashboardPageVM)(await app.Phone.WaitForPage<DashboardPage>()).BindingContext;
        // The wait returns only once all 12 seeded courses are listed, so callers start from a
        // full, unfiltered catalogue.
        await app.Phone.WaitFor(() => vm.AllDatas.Count == 12);
        return app;
    }

    /// <summary>
    /// Resolves the Store from the test server's service provider, so Arrange and the assertions
    /// read and change the server's data directly.
    /// </summary>
    static Store Db(TestApp app) => app.Server.Services.GetRequiredService<Store>();

    /// <summary>Changes the server's data between requests.</summary>
    static void Arrange(TestApp app, Action<Store> change)
    {
        var db = Db(app);
        // change runs while db.Lock is held, and the finally releases the lock even if change
        // throws.
        db.Lock.Wait();
        try { change(db); }
        finally { db.Lock.Release(); }
    }

    /// <summary>Adds courses of a plan on the server (named "Extra tier n").</summary>
    static void AddCourses(TestApp app, string tier, int count) => Arrange(app, db =>
    {
        for (int i = 0; i < count; i++)
        {
            // The id is recomputed on each pass because each Add raises the maximum.
            var id = db.Courses.Max(c => c.Id) + 1;
            // Content and lesson ids come from the course id: if the highest id were 12, course 13
            // would get content 131 and lesson 1311.
            db.Courses.Add(new Course { Id = id, Name = $"Extra {tier} {i + 1}", CategoryId = 3, InstructorId = 2, Tier = tier, Created = DateTime.UtcNow,
                Contents = { new Content(id * 10 + 1, "Chapter 1", id * 100 + 11, "Lesson 1.1") } });
        }
    });

    /// <summary>
    /// Run is blocked on synchronously, and Single throws unless exactly one visible Button carries
    /// the text.
    /// </summary>
    static Button Button(TestApp app, string text) =>
        app.Phone.Run(() => TestApp.Descendants(app.Page).OfType<Button>().Single(b => b.Text == text && b.IsVisible)).GetAwaiter().GetResult();

    /// <summary>Taps the text shown on the page (the index-th such label) as a finger would: the nearest tappable view under it.</summary>
    static async Task TapText(TestApp app, string text, int index = 0)
    {
        var view = await app.Phone.Run(() =>
        {
            // ElementAt throws when fewer than index + 1 labels carry the text, which makes a
            // missing label fail the test.
            Element e = TestApp.Descendants(app.Page).OfType<Label>().Where(l => l.Text == text).ElementAt(index);
            while (e is not View { GestureRecognizers.Count: > 0 }) e = e.Parent;
            // The element returned is the first ancestor-or-self View with a gesture recognizer,
            // which is the view the tap is sent to.
            return e;
        });
        await app.Click(view);
    }
}
