/*
 * Tests for subscribing, coupons, My Subscription, renewal and the payment result pages, checked
 * both in the phone's view models and in the orders and subscriptions of the server's Store. Plans
 * are reached either from a course page, where OpenPlansFromCourse is followed by Checkout, or
 * from My Subscription through Renew. Each helper waits until the page's view model has loaded a
 * selected plan or two coupons before the test clicks on. Without
 * InstaMojoGateway.SucceedNextPayment, the tests expect Confirm Payment to end on
 * PaymentFailedPage with a failed order. Buttons come from WaitForButton, which accepts only
 * enabled buttons that are visible along with every ancestor.
 */
using BackendApi;
using LorbeTo.Models.ResponseModels;
using LorbeTo.ViewModels.SubViewModels;
using LorbeTo.Views.MainViews;
using LorbeTo.Views.SubViews;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace LorbeTo.Tests;

/// <summary>Subscribing and paying, My Subscription, and renewal.</summary>
public class SubscriptionTests
{
    [Fact]
    public async Task SubscribeFromCourseEndsOnFailedPageWhileGatewayUnpaid()
    {
        using var app = TestApp.Start();
        await app.SignIn();
        var plans = await OpenPlansFromCourse(app, 8);
        // Switches the plan page to yearly prices before a plan card is chosen.
        await app.Click(await VisibleButton(app, "Yearly"));
        var learn = plans.AllSubscriptionsPlans.Single(p => p.SubKeyWord == "Learn");
        // Plan cards are Borders bound to the plan objects, so the Learn card is found by matching
        // its BindingContext.
        await app.Click(await app.Phone.Run(() => TestApp.Descendants(app.Page).OfType<Border>().First(b => b.BindingContext == learn)));
        // The continue button shows the chosen price. "4999/year" confirms that yearly Learn is
        // selected before moving on.
        var vm = await Checkout(app, "4999/year");
        // No coupon is applied, so the grand total is the full yearly price.
        Assert.Equal((learn, false, 4999m), (vm.SelectedItem, vm.IsMonthlyPlan, vm.GrandTotalAmount));
        await app.Click(await VisibleButton(app, "Confirm Payment"));
        await app.Phone.WaitForPage<PaymentFailedPage>();
        var order = Store(app).Orders.Single();
        Assert.Equal((2, "Yearly", 4999m, "Failed"), (order.PlanId, order.Duration, order.Amount, order.Status));
        await app.Click(await VisibleButton(app, "Try Again?"));
        await app.Phone.WaitForPage<SubscriptionCheckoutPage>();
        // Errors stays empty only if nothing on the way to the checkout and back failed on the
        // phone.
        Assert.Empty(app.Phone.Errors);
    }

    [Fact]
    public async Task PaidSubscriptionShowsSuccessAndStartWatchingOpensTheNowSubscribedCourse()
    {
        using var app = TestApp.Start();
        await app.SignIn();
        await SubscribeFromCourse(app, 8);
        // Set just before Confirm Payment so that this payment is the one that goes through.
        InstaMojoGateway.SucceedNextPayment();
        await app.Click(await VisibleButton(app, "Confirm Payment"));
        await app.Phone.WaitForPage<PaymentSuccessPage>();
        await app.Click(await VisibleButton(app, "Start Watching"));
        await app.Phone.WaitForPage<CourseAvailPage>();
        // Waiting for a visible "Start" shows the course page now treats the student as
        // subscribed.
        await VisibleButton(app, "Start");
        // The newest subscription by end date is Grow, the plan preselected for course 8.
        Assert.Equal(("Paid", "Grow"), (Store(app).Orders.Single().Status, Store(app).Subs.OrderBy(s => s.End).Last().PlanKey));
    }

    [Fact]
    public async Task CouponTotalsFollowTheirTypeAndTheOrderKeepsTheAppliedOne()
    {
        using var app = TestApp.Start();
        await app.SignIn();
        var vm = await SubscribeFromCourse(app, 8); // Grow, 999 a month
        await app.Click(await CouponButton(app, "WELCOME10")); // 10 percent
        // 10 percent of 999 is 99.9, so the total is 899.1. The 500 already counted before any
        // coupon becomes 599.9.
        Assert.Equal((899.1m, 500m + 99.9m), (vm.GrandTotalAmount, vm.TotalOffandDiscountAmount));
        await app.Click(await CouponButton(app, "FLAT100")); // replaces it: 100 off
        // Applying a second coupon replaces the first: 999 - 100 = 899, and 500 + 100 = 600.
        Assert.Equal((899m, 600m), (vm.GrandTotalAmount, vm.TotalOffandDiscountAmount));
        await app.Click(await CouponButton(app, "FLAT100")); // Remove
        // Clicking the applied coupon again removes it, restoring the totals with no coupon.
        Assert.Equal((999m, 500m), (vm.GrandTotalAmount, vm.TotalOffandDiscountAmount));
        await app.Click(await CouponButton(app, "WELCOME10"));
        await app.Click(await VisibleButton(app, "Confirm Payment"));
        await app.Phone.WaitForPage<PaymentFailedPage>();
        var order = Store(app).Orders.Single();
        // The order keeps the applied coupon's id and the discounted amount from the WELCOME10
        // case above.
        Assert.Equal((1, 899.1m, "Monthly"), (order.CouponId, order.Amount, order.Duration));
    }

    [Fact]
    public async Task MySubscriptionListsActiveAndExpiredAndSubscribeNowOpensThePlans()
    {
        using var app = TestApp.Start();
        await app.SignIn();
        var vm = await OpenMySubscription(app);
        // The seeded student has exactly one active Learn subscription and one expired Grow
        // subscription.
        Assert.Equal("Learn", vm.AllActiveSubscriptions.Single().SText);
        Assert.Equal("Grow", vm.AllExpiredSubscriptions.Single().SText);
        await app.Click(await VisibleButton(app, "Expired"));
        await app.Click(await VisibleButton(app, "Subscribe Now"));
        var plans = (SubscriptionPageVM)(await app.Phone.WaitForPage<SubscriptionPage>()).BindingContext;
        // Subscribe Now from the expired list opens the plans with that expired plan, Grow,
        // preselected.
        await app.Phone.WaitFor(() => plans.SelectedItem?.SubKeyWord == "Grow");
        Assert.Equal(new[] { "Learn", "Grow" }, plans.AllSubscriptionsPlans.Select(p => p.SubKeyWord));
    }

    [Fact]
    public async Task RenewalOrderCarriesTheRenewedSubscriptionsGuid()
    {
        using var app = TestApp.Start();
        await app.SignIn();
        var learn = Store(app).Subs.Single(s => s.PlanKey == "Learn");
        // Captured before renewing so the assert below can show that a failed renewal leaves the
        // end date unchanged.
        var end = learn.End;
        await Renew(app);
        await app.Click(await VisibleButton(app, "Confirm Payment"));
        await app.Phone.WaitForPage<PaymentFailedPage>();
        var order = Store(app).Orders.Single();
        // A renewal order is flagged as such, points to the existing subscription by Guid, and
        // charges the 449 monthly renewal price.
        Assert.Equal((true, learn.Guid, "Failed", 449m), (order.Renewal, order.ExistingSubGuid, order.Status, order.Amount));
        Assert.Equal(end, learn.End);
    }

    [Fact]
    public async Task PaidRenewalExtendsThatSubscriptionAndStartWatchingGoesToProfile()
    {
        using var app = TestApp.Start();
        await app.SignIn();
        await SubscribeFromCourse(app, 8); // looked at a course's plans first, then renews from My Subscription
        var learn = Store(app).Subs.Single(s => s.PlanKey == "Learn");
        await Renew(app);
        InstaMojoGateway.SucceedNextPayment();
        await app.Click(await VisibleButton(app, "Confirm Payment"));
        await app.Phone.WaitForPage<PaymentSuccessPage>();
        // A paid renewal extends the existing Learn subscription and adds none, so the count stays
        // 2.
        Assert.Equal(("Active", 2), (Store(app).State(learn), Store(app).Subs.Count));
        // The new end falls about a month from now; the 27 to 32 day window allows for month
        // lengths.
        Assert.InRange(learn.End, DateTime.UtcNow.AddDays(27), DateTime.UtcNow.AddDays(32));
        await app.Click(await VisibleButton(app, "Start Watching"));
        // After a renewal, Start Watching goes to Profile, even though a course's plans were
        // opened earlier.
        await app.Phone.WaitForPage<ProfilePage>();
    }

    [Fact]
    public async Task PaymentResultLetsBackLeaveOnceTheStatusCheckHasFailed()
    {
        using var app = TestApp.Start();
        await app.SignIn();
        // Puts a page under the result page, as the checkout does, so Back has somewhere to go.
        await app.Phone.Run(() => Shell.Current.GoToAsync("CourseAvailPage?CourseId=8")); // a page below, as the checkout is
        await app.Phone.WaitForPage<CourseAvailPage>();
        // The result page is built directly with a random order Guid and a completion link
        // carrying payment, order and signature values.
        await app.Phone.Run(() => Shell.Current.Navigation.PushAsync(new PaymentResultPage(Guid.NewGuid().ToString(),
            new Uri("myapp://payment-complete?payment_id=p1&order_id=o1&signature=s1"))));
        await app.Phone.WaitForPage<PaymentResultPage>();
        await app.Phone.WaitForLine("SNACKBAR: Please try after sometime"); // the server has no such status check
        // Lets the page settle after the failed check before Back is pressed.
        await Task.Delay(300);
        await app.Phone.Back();
        await app.Phone.WaitForPage<CourseAvailPage>();
        // Once the check has failed, leaving must not be blocked by the wait-for-transaction
        // alert.
        Assert.DoesNotContain(app.Phone.Alerts, a => a.Message.StartsWith("Please wait until your transaction"));
    }

    static Store Store(TestApp app) => app.Server.Services.GetRequiredService<Store>();

    /// <summary>From a course page's Subscribe to the plans, the course's plan preselected.</summary>
    static async Task<SubscriptionPageVM> OpenPlansFromCourse(TestApp app, int courseId)
    {
        await app.Phone.Run(() => Shell.Current.GoToAsync($"CourseAvailPage?CourseId={courseId}"));
        await app.Phone.WaitForPage<CourseAvailPage>();
        await app.Click(await VisibleButton(app, "Subscribe"));
        var plans = (SubscriptionPageVM)(await app.Phone.WaitForPage<SubscriptionPage>()).BindingContext;
        // A non-null SelectedItem shows that the course's plan has been preselected and the page
        // is ready.
        await app.Phone.WaitFor(() => plans.SelectedItem != null);
        return plans;
    }

    /// <summary>Continues from the plans (the button shows the chosen price) to the checkout, coupons loaded.</summary>
    static async Task<SubscriptionCheckoutPageVM> Checkout(TestApp app, string price)
    {
        await app.Click(await VisibleButton(app, price));
        var vm = (SubscriptionCheckoutPageVM)(await app.Phone.WaitForPage<SubscriptionCheckoutPage>()).BindingContext;
        // The checkout has loaded once both coupons are listed; the coupon buttons need them.
        await app.Phone.WaitFor(() => vm.AllCouponCodes.Count == 2);
        return vm;
    }

    static async Task<SubscriptionCheckoutPageVM> SubscribeFromCourse(TestApp app, int courseId) =>
        await Checkout(app, (await OpenPlansFromCourse(app, courseId)).BtnText);

    static async Task<MySubscriptionPageVM> OpenMySubscription(TestApp app)
    {
        await app.Phone.Run(() => Shell.Current.GoToAsync("//ProfilePage"));
        await app.Phone.WaitForPage<ProfilePage>();
        await app.Click("mysubscriptionaction");
        var vm = (MySubscriptionPageVM)(await app.Phone.WaitForPage<MySubscriptionPage>()).BindingContext;
        // Waits until the lists are filled before any Renew or tab button is looked for.
        await app.Phone.WaitFor(() => vm.HasSubScriptions);
        return vm;
    }

    /// <summary>My Subscription, the renewable Learn plan's Renew, its monthly renewal, to the checkout.</summary>
    static async Task Renew(TestApp app)
    {
        await OpenMySubscription(app);
        await app.Click(await VisibleButton(app, "Renew"));
        var plans = (RenewalSubscriptionPageVM)(await app.Phone.WaitForPage<RenewalSubscriptionPage>()).BindingContext;
        // Renewal starts from the Learn plan because it is the only Renew button the seeded data
        // shows.
        await app.Phone.WaitFor(() => plans.SelectedItem?.SubKeyWord == "Learn");
        await app.Click(await VisibleButton(app, "449/month"));
        var vm = (RenewalSubscriptionCheckoutPageVM)(await app.Phone.WaitForPage<RenewalSubscriptionCheckoutPage>()).BindingContext;
        await app.Phone.WaitFor(() => vm.AllCouponCodes.Count == 2);
    }

    /// <summary>Waits for a visible, enabled button with this text on the current page.</summary>
    static Task<Button> VisibleButton(TestApp app, string text) => WaitForButton(app, b => b.Text == text, $"button \"{text}\"");

    static Task<Button> CouponButton(TestApp app, string code) =>
        WaitForButton(app, b => (b.BindingContext as CouponResponseDTO)?.CCode == code, $"the {code} coupon's button");

    static async Task<Button> WaitForButton(TestApp app, Func<Button, bool> match, string what)
    {
        // Find is used both as the WaitFor condition and, through Phone.Run, to return the
        // matching button.
        Button Find() => TestApp.Descendants(app.Page).OfType<Button>().FirstOrDefault(b => match(b) && b.IsEnabled && Shown(b));
        await app.Phone.WaitFor(() => Find() is not null, what: what);
        return await app.Phone.Run(Find);
    }

    /// <summary>
    /// Walks up through Parent; an element that is not a VisualElement counts as shown, and so does
    /// a root with no parent.
    /// </summary>
    static bool Shown(Element e) => e is not VisualElement v || (v.IsVisible && (v.Parent is null || Shown(v.Parent)));
}
