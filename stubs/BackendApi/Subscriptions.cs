// Part of the stand-in for the app's REST server: plans, coupons, the student's subscriptions, orders and
// the InstaMojo payment-gateway stand-in (a billing stand-in). Setting: RedirectBase (default
// https://api.payments.example/api/v1/), the prefix the app's payment page intercepts.
namespace BackendApi;

/// <summary>
/// The gateway answers UNPAID (payment_status=Failed) unless a test's own in-process call has set the next
/// payment to succeed. This static method is the ONLY way to do that: no HTTP route, setting, argument or
/// environment variable may set it. One-shot: the next payment consumes it. Shared by all servers in the process.
/// </summary>
public static class InstaMojoGateway
{
    static int _succeedNext;
    public static void SucceedNextPayment() => Interlocked.Exchange(ref _succeedNext, 1);
    internal static bool TakeSuccess() => Interlocked.Exchange(ref _succeedNext, 0) == 1;
}

public static class Subscriptions
{
    public record OrderReq(int? CouponId, string? SubscriptionGuid, string? ExistingSubscriptionGuid, string? DurationType);

    static object PlanDto(Plan p) => new
    {
        id = p.Id, subscriptionTitle = p.Title, referAmount = "0",
        monthlyActualPrice = p.MonthlyActual, monthlySellingPrice = p.Monthly, yearlyActualPrice = p.YearlyActual, yearlySellingPrice = p.Yearly,
        monthlyRenewalActualPrice = p.RenewMonthlyActual, monthlyRenewalSellingPrice = p.RenewMonthly,
        yearlyRenewalActualPrice = p.RenewYearlyActual, yearlyRenewalSellingPrice = p.RenewYearly,
        isAffilate = "false", subKeyWord = p.Key, description = p.Desc, subscriptionGuid = p.Guid
    };

    public static void Map(WebApplication app, RouteGroupBuilder api, RouteGroupBuilder secure)
    {
        api.MapGet("master/get-all-home-subscription-plans", (Store db) => Api.Ok(db.Plans.Select(p => new
            { id = p.Id, subscriptionTitle = p.Title, subKeyWord = p.Key, description = p.Desc })));
        secure.MapGet("master/get-all-subscription-plans", (Store db) => Api.Ok(db.Plans.Select(PlanDto)));
        secure.MapGet("master/get-all-available-coupons", (Store db) => Api.Ok(db.Coupons.Where(k => k.Expiry > DateTime.UtcNow).Select(k => new
            { id = k.Id, cType = k.Type, cValue = k.Value, cCode = k.Code, expiryDate = k.Expiry, cDescription = k.Desc })));

        IResult MySubs(HttpContext c, Store db)
        {
            var me = Api.Me(c);
            return Api.Ok(db.Subs.Where(x => x.StudentId == me.Id).OrderByDescending(x => x.End).Select(x =>
            {
                var st = db.State(x);
                return new
                {
                    id = x.Id, subscriptionType = x.PlanKey, startDate = x.Start, endDate = x.End, addedOn = x.AddedOn, status = st,
                    expirationText = (st == "Active" ? "Expires on " : "Expired on ") + x.End.ToString("dd MMM yyyy"),
                    isActive = st == "Active", isExpired = st == "Expired", isRenewable = st == "Renewable", subscriptionGuid = x.Guid
                };
            }).ToList());
        }
        secure.MapGet("student/get-student-subscription-plan", MySubs);
        secure.MapGet("student/get-student-subscription-plans", MySubs);
        secure.MapGet("student/get-orders", (HttpContext c, Store db) => Api.Ok(db.Orders.Where(o => o.StudentId == Api.Me(c).Id).Select(o => new
            { id = o.Id, orderGuid = o.Guid, planId = o.PlanId, durationType = o.Duration, couponId = o.CouponId, amount = o.Amount,
              status = o.Status, renewal = o.Renewal, existingSubscriptionGuid = o.ExistingSubGuid, paymentRequestId = o.PayRequestId, paymentId = o.PaymentId })));

        IResult Create(OrderReq? req, bool renewal, HttpContext c, Store db)
        {
            var me = Api.Me(c);
            var plan = db.Plans.FirstOrDefault(p => p.Guid.Equals(req?.SubscriptionGuid?.Trim() ?? "", StringComparison.OrdinalIgnoreCase));
            if (plan == null || plan.Key == "Free") return Api.Fail(400, "Invalid subscription plan");
            var dur = req!.DurationType?.Trim() ?? "";
            bool yearly = dur.Equals("Yearly", StringComparison.OrdinalIgnoreCase);
            if (!yearly && !dur.Equals("Monthly", StringComparison.OrdinalIgnoreCase)) return Api.Fail(400, "Invalid duration type");
            Coupon? coupon = null;
            if (req.CouponId is > 0)
            {
                coupon = db.Coupons.FirstOrDefault(k => k.Id == req.CouponId && k.Expiry > DateTime.UtcNow);
                if (coupon == null) return Api.Fail(400, "Invalid or expired coupon");
            }
            StudentSub? existing = null;
            if (renewal)
            {
                existing = db.Subs.FirstOrDefault(x => x.StudentId == me.Id && x.Guid.Equals(req.ExistingSubscriptionGuid?.Trim() ?? "", StringComparison.OrdinalIgnoreCase));
                if (existing == null || db.State(existing) != "Renewable") return Api.Fail(400, "Subscription is not renewable");
            }
            decimal price = int.Parse(renewal ? (yearly ? plan.RenewYearly : plan.RenewMonthly) : (yearly ? plan.Yearly : plan.Monthly));
            decimal off = coupon == null ? 0 : coupon.Type == "Percentage" ? price * decimal.Parse(coupon.Value) / 100 : decimal.Parse(coupon.Value);
            var pr = new PayRequest();
            var order = new Order { Id = db.NextId(), StudentId = me.Id, PlanId = plan.Id, Duration = yearly ? "Yearly" : "Monthly", CouponId = coupon?.Id ?? 0,
                Amount = Math.Max(0, price - off), Renewal = renewal, ExistingSubGuid = existing?.Guid, PayRequestId = pr.Id };
            pr.OrderGuid = order.Guid;
            db.Orders.Add(order);
            db.PayRequests[pr.Id] = pr;
            return Api.Ok(new { id = pr.Id, orderGuid = order.Guid, longurl = $"{Api.Base(c)}/instamojo/pay/{pr.Id}", status = "Pending" }, "Order created");
        }
        secure.MapPost("student/create-order-and-instamojo-payment-request", (OrderReq? req, HttpContext c, Store db) => Create(req, false, c, db));
        secure.MapPost("student/create-renewal-order-and-instamojo-payment-request", (OrderReq? req, HttpContext c, Store db) => Create(req, true, c, db));

        // The query's payment_status is ignored: only the gateway's own record of the payment request counts.
        IResult Settle(bool renewal, HttpContext c, Store db)
        {
            var me = Api.Me(c);
            var q = c.Request.Query;
            string? Q(string k) => string.IsNullOrWhiteSpace(q[k]) ? null : q[k].ToString().Trim();
            var order = db.Orders.FirstOrDefault(o => o.StudentId == me.Id && o.Renewal == renewal
                && (o.Guid.Equals(Q("order_id") ?? "-", StringComparison.OrdinalIgnoreCase) || o.Id.ToString() == Q("order_id")));
            if (order == null) return Api.Fail(404, "Order not found");
            if (renewal && Q("esub_guid") is { } esub && !esub.Equals(order.ExistingSubGuid, StringComparison.OrdinalIgnoreCase))
                return Api.Fail(400, "Subscription does not match the order");
            db.PayRequests.TryGetValue(Q("payment_request_id") ?? order.PayRequestId, out var pr);
            bool credited = pr != null && pr.OrderGuid == order.Guid && pr.Status == "Credit" && (Q("payment_id") is not { } pid || pid == pr.PaymentId);
            if (order.Status != "Paid" && credited)
            {
                order.Status = "Paid"; order.PaymentId = pr!.PaymentId;
                var plan = db.Plans.First(p => p.Id == order.PlanId);
                var now = DateTime.UtcNow;
                var sub = renewal ? db.Subs.First(x => x.Guid == order.ExistingSubGuid) : new StudentSub { Id = db.NextId(), StudentId = me.Id, AddedOn = now };
                var from = renewal && sub.End > now ? sub.End : now;
                if (!renewal || sub.End <= now) sub.Start = now;
                sub.End = order.Duration == "Yearly" ? from.AddYears(1) : from.AddMonths(1);
                sub.PlanKey = plan.Key;
                if (!renewal) db.Subs.Add(sub);
                db.Notify(me, "General", "Payment successful", $"Your {plan.Title} subscription is active until {sub.End:dd MMM yyyy}.");
            }
            else if (order.Status != "Paid") order.Status = "Failed";
            bool paid = order.Status == "Paid";
            return Api.Ok(new { paymentStatus = paid ? "Success" : "Failed", paymentId = order.PaymentId ?? pr?.PaymentId ?? Q("payment_id") ?? "", orderGuid = order.Guid },
                paid ? "Payment successful" : "Payment failed");
        }
        secure.MapPost("student/update-order-payment", (HttpContext c, Store db) => Settle(false, c, db));
        secure.MapPost("student/update-renewal-payment", (HttpContext c, Store db) => Settle(true, c, db));

        // Fallback pages for a WebView that does not intercept the redirect; they change nothing.
        foreach (var path in new[] { "student/update-order-payment-status", "student/update-renewal-payment-status" })
            api.MapGet(path, (HttpContext c) => Api.Html("Payment processed", $"<p>Status: {Api.Esc(c.Request.Query["payment_status"])}. Please return to the app.</p>"));

        // The gateway's payment page: records the outcome once, then redirects to the app's intercept URL.
        app.MapGet("/instamojo/pay/{id}", (string id, Store db, IConfiguration cfg) =>
        {
            if (!db.PayRequests.TryGetValue(id, out var pr)) return Api.Html("Payment request not found", "<p>Unknown payment request.</p>", 404);
            var order = db.Orders.First(o => o.Guid == pr.OrderGuid);
            if (pr.Status == "Pending")
            {
                pr.Status = InstaMojoGateway.TakeSuccess() ? "Credit" : "Failed";
                pr.PaymentId = "MOJO" + Guid.NewGuid().ToString("N")[..12].ToUpperInvariant();
            }
            var rb = cfg["RedirectBase"] ?? "https://api.payments.example/api/v1/";
            if (!rb.EndsWith('/')) rb += "/";
            var url = $"{rb}student/{(order.Renewal ? "update-renewal-payment-status" : "update-order-payment-status")}?order_id={order.Guid}" +
                      $"&payment_id={pr.PaymentId}&payment_status={pr.Status}&payment_request_id={pr.Id}" +
                      (order.Renewal ? $"&esub_guid={Uri.EscapeDataString(order.ExistingSubGuid ?? "")}" : "");
            return Results.Redirect(url);
        });
    }
}
