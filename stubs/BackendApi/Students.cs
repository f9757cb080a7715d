// Part of the stand-in for the app's REST server: student streaks and profile (all Bearer).
// Streak days use the server's local date. Weeks run Monday to Sunday. Setting: AdminWhatsAppNumber.
using System.Globalization;

namespace BackendApi;

public static class Students
{
    static DateTime Day(DateTime d) => DateTime.SpecifyKind(d.Date, DateTimeKind.Unspecified);

    public static void Map(RouteGroupBuilder secure)
    {
        secure.MapPost("student/create-new-daily-streak", (HttpContext c) =>
        {
            var me = Api.Me(c);
            me.LastActive = DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Unspecified);
            bool added = me.StreakDays.Add(DateTime.Today);
            return Api.Ok(DateTime.Today.ToString("yyyy-MM-dd"), added ? "Streak updated" : "Streak already recorded for today");
        });

        // startDate (yyyy-MM-dd) picks a week (default: this week); pressedText next/previous moves it by 7 days.
        secure.MapGet("student/get-weekly-streak-data", (string? startDate, string? pressedText, HttpContext c) =>
        {
            var me = Api.Me(c);
            var d = DateTime.TryParseExact(startDate, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var p)
                 || DateTime.TryParse(startDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out p) ? p.Date : DateTime.Today;
            d = d.AddDays(-(((int)d.DayOfWeek + 6) % 7));
            var press = (pressedText ?? "").Trim().ToLowerInvariant();
            if (press is "next" or "forward" or ">") d = d.AddDays(7);
            else if (press is "previous" or "prev" or "back" or "<") d = d.AddDays(-7);
            return Api.Ok(Enumerable.Range(0, 7).Select(i => d.AddDays(i)).Select(day => new
                { date = Day(day), lastLoggedIn = me.LastActive, isStreak = me.StreakDays.Contains(day.Date) }).ToList());
        });

        // Consecutive days up to today (or up to yesterday while today has no record yet).
        IResult Count(HttpContext c)
        {
            var me = Api.Me(c);
            var d = DateTime.Today;
            if (!me.StreakDays.Contains(d)) d = d.AddDays(-1);
            var end = d; int n = 0;
            while (me.StreakDays.Contains(d)) { n++; d = d.AddDays(-1); }
            return Api.Ok(new { userGuid = me.Guid, streakEnd = n > 0 ? end.ToString("yyyy-MM-dd") : null, streakLength = n });
        }
        secure.MapGet("student/get-continuous-streak-count", Count);
        secure.MapGet("student/get-continuos-streak-count", Count);

        secure.MapGet("student/get-user-basic-details", (HttpContext c, IConfiguration cfg) =>
        {
            var me = Api.Me(c);
            return Api.Ok(new { firstName = me.FirstName, lastName = me.LastName, emailAddress = me.Email, phoneNumber = me.Phone,
                profileImage = Image(c, me), refCode = me.RefCode, adminWhatsAppNumber = cfg["AdminWhatsAppNumber"] ?? "+91 90000 00000" });
        });

        secure.MapGet("student/get-user-profile-details", (HttpContext c) =>
        {
            var me = Api.Me(c);
            return Api.Ok(new
            {
                firstName = me.FirstName, lastName = me.LastName, emailAddress = me.Email, phoneNumber = me.Phone,
                gender = me.Gender ?? "", dob = me.DOB ?? "", profileImage = Image(c, me),
                address = new { country = me.Country ?? "", states = me.State ?? "", city = me.City ?? "",
                    addressLine1 = me.Address1 ?? "", addressLine2 = me.Address2 ?? "", pincode = me.Pincode ?? "" }
            });
        });

        secure.MapMethods("student/update-student-profile", new[] { "POST", "PUT" }, Update);
    }

    static string Image(HttpContext c, Student s) => s.ProfileImage == null ? "" : $"{Api.Base(c)}/uploads/{s.ProfileImage}";

    /// <summary>multipart/form-data (fields named as UpdateProfileRequestDTO, optional file part ProfileImage),
    /// or a JSON object of strings. Only the fields sent are changed.</summary>
    static async Task<IResult> Update(HttpContext c, Store db)
    {
        var me = Api.Me(c);
        var f = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);
        IFormFile? file = null;
        if (c.Request.HasFormContentType)
        {
            var form = await c.Request.ReadFormAsync();
            foreach (var kv in form) f[kv.Key] = kv.Value.ToString();
            file = form.Files.GetFile("ProfileImage") ?? form.Files.FirstOrDefault();
        }
        else if (c.Request.ContentLength is > 0 || c.Request.Headers.TransferEncoding.Count > 0)
        {
            try { foreach (var kv in (await c.Request.ReadFromJsonAsync<Dictionary<string, System.Text.Json.JsonElement>>())!)
                    f[kv.Key] = kv.Value.ValueKind == System.Text.Json.JsonValueKind.String ? kv.Value.GetString() : null; }
            catch (Exception) { return Api.Fail(400, "Invalid request body"); }
        }
        string? V(string k) => f.TryGetValue(k, out var v) && v != null ? v.Trim() : null;
        if (V("FirstName") is "") return Api.Fail(400, "First name is required.");
        if (V("EmailAddress") is { } email && !email.Equals(me.Email, StringComparison.OrdinalIgnoreCase))
        {
            if (!email.Contains('@')) return Api.Fail(400, "Please provide a valid email address.");
            if (db.Students.Any(x => x.Id != me.Id && x.Email.Equals(email, StringComparison.OrdinalIgnoreCase)))
                return Api.Fail(409, "This email is already used by another account.");
            me.Email = email;
        }
        if (V("DOB") is { } dob)
            me.DOB = DateTime.TryParse(dob, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dd) ? dd.ToString("yyyy-MM-dd") : dob;
        me.FirstName = V("FirstName") ?? me.FirstName; me.LastName = V("LastName") ?? me.LastName;
        me.Phone = V("PhoneNo") ?? V("PhoneNumber") ?? me.Phone; me.Gender = V("Gender") ?? me.Gender;
        me.Country = V("Country") ?? me.Country; me.State = V("State") ?? V("States") ?? me.State; me.City = V("City") ?? me.City;
        me.Pincode = V("Pincode") ?? me.Pincode; me.Address1 = V("AddressLine1") ?? me.Address1; me.Address2 = V("AddressLine2") ?? me.Address2;
        if (file is { Length: > 0 })
        {
            using var ms = new MemoryStream();
            await file.CopyToAsync(ms);
            var ext = Path.GetExtension(file.FileName);
            var name = Guid.NewGuid().ToString("N") + (ext.Length is > 1 and <= 6 ? ext.ToLowerInvariant() : ".jpg");
            db.Uploads[name] = new Upload(ms.ToArray(), string.IsNullOrEmpty(file.ContentType) ? "application/octet-stream" : file.ContentType);
            me.ProfileImage = name;
        }
        return Api.Ok(Image(c, me), "Profile updated successfully");
    }
}
