// Part of the stand-in for the app's REST server: the student's notifications (ResponseDTO envelope) and
// push device tokens (APIResponse envelope). All Bearer.
namespace BackendApi;

public static class Notifications
{
    public static void Map(RouteGroupBuilder secure)
    {
        secure.MapPost("notification/activate-device-token", (string? deviceToken, HttpContext c) =>
        {
            if (!string.IsNullOrWhiteSpace(deviceToken)) Api.Me(c).DeviceTokens.Add(deviceToken.Trim());
            return Api.Status("Device token activated");
        });
        // The app's logout posts this, possibly with an empty token; it always succeeds.
        secure.MapMethods("notification/remove-device-token", new[] { "POST", "PUT" }, (string? deviceToken, HttpContext c) =>
        {
            Api.Me(c).DeviceTokens.Remove(deviceToken?.Trim() ?? "");
            return Api.Status("Device token removed");
        });

        IEnumerable<Notification> Mine(HttpContext c, Store db) => db.Notifications.Where(n => n.StudentId == Api.Me(c).Id);

        // Newest first; isRead=true|false filters, absent means all. TotalCount (all matches) on every item.
        secure.MapGet("notification/get-notification-info-by-filters", (int? pageSize, int? pageNumber, string? isRead, HttpContext c, Store db) =>
        {
            var q = Mine(c, db);
            if (bool.TryParse(isRead, out var r)) q = q.Where(n => n.IsRead == r);
            var all = q.OrderByDescending(n => n.AddedOn).ThenByDescending(n => n.Id).ToList();
            int size = Math.Max(1, pageSize ?? 10), skip = (Math.Max(1, pageNumber ?? 1) - 1) * size;
            var me = Api.Me(c);
            return Api.Ok(all.Skip(skip).Take(size).Select((n, i) => new
            {
                rowNum = (long)(skip + i + 1), totalCount = all.Count, notificationId = n.Id, userGuid = me.Guid, notificationType = n.Type,
                notificationTittle = n.Title, notificationMessage = n.Message, keyValuePairs = n.Kvp, isRead = n.IsRead,
                addedOn = DateTime.SpecifyKind(n.AddedOn, DateTimeKind.Utc)
            }).ToList());
        });

        secure.MapPost("notification/mark-as-read", (int? notificationId, HttpContext c, Store db) =>
        {
            var n = Mine(c, db).FirstOrDefault(x => x.Id == notificationId);
            if (n == null) return Api.Fail(404, "Notification not found", false);
            n.IsRead = true;
            return Api.Ok(true, "Marked as read");
        });
        secure.MapPost("notification/mark-all-as-read", (HttpContext c, Store db) =>
        {
            foreach (var n in Mine(c, db)) n.IsRead = true;
            return Api.Ok(true, "All notifications marked as read");
        });
        secure.MapGet("notification/get-unread-notification-count", (HttpContext c, Store db) => Api.Ok(Mine(c, db).Count(n => !n.IsRead)));
    }
}
