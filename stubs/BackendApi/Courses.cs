// Part of the stand-in for the app's REST server: master lists (categories, instructors, countries) and
// course/* (filtered catalogue, details, ongoing courses, last viewed) plus student/check-course-subscription.
namespace BackendApi;

public static class Courses
{
    public static string Thumb(HttpContext c, Course x) => $"{Api.Base(c)}/images/course-{x.Id}.png";

    static List<int> Ids(string? list) =>
        (list ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(p => int.TryParse(p, out var n) ? n : (int?)null).Where(n => n != null).Select(n => n!.Value).ToList();

    public static void Map(RouteGroupBuilder api, RouteGroupBuilder secure)
    {
        api.MapGet("master/get-countries", (Store db) => Api.Ok(db.Countries));
        api.MapGet("master/get-all-categories", (Store db) => Api.Ok(db.Categories.Select(k => new
            { id = k.Id, categoryName = k.Name, fullDesc = k.Desc, courseCount = db.Courses.Count(x => x.CategoryId == k.Id).ToString() })));
        api.MapGet("master/get-all-instructors", (HttpContext c, Store db) => Api.Ok(db.Instructors.Select(i => new
        {
            id = i.Id, instructorName = i.Name, instructorPosition = i.Position, fullDesc = i.Desc,
            profileImage = $"{Api.Base(c)}/images/instructor-{i.Id}.png", courseCount = db.Courses.Count(x => x.InstructorId == i.Id).ToString()
        })));

        // subscriptionType: Free/Learn/Grow (any case), All or absent = every plan. searchText: case-insensitive
        // "contains" on the course name. categoryId/instructorId: comma lists (any of). sortBy: AtoZ, ZtoA,
        // NewestFirst, OldestFirst, all/absent = display order. Every item carries TotalCount = all matches.
        api.MapGet("course/get-all-courses-with-filters", (HttpContext c, Store db, int? pageNumber, int? pageSize,
            string? subscriptionType, string? searchText, string? sortBy, string? categoryId, string? instructorId) =>
        {
            IEnumerable<Course> q = db.Courses;
            if (!string.IsNullOrWhiteSpace(subscriptionType) && !subscriptionType.Trim().Equals("All", StringComparison.OrdinalIgnoreCase))
                q = q.Where(x => x.Tier.Equals(subscriptionType.Trim(), StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrWhiteSpace(searchText))
                q = q.Where(x => x.Name.Contains(searchText.Trim(), StringComparison.OrdinalIgnoreCase));
            var cats = Ids(categoryId); if (cats.Count > 0) q = q.Where(x => cats.Contains(x.CategoryId));
            var ins = Ids(instructorId); if (ins.Count > 0) q = q.Where(x => ins.Contains(x.InstructorId));
            q = (sortBy ?? "").Trim().ToLowerInvariant() switch
            {
                "atoz" => q.OrderBy(x => x.Name, StringComparer.OrdinalIgnoreCase),
                "ztoa" => q.OrderByDescending(x => x.Name, StringComparer.OrdinalIgnoreCase),
                "newestfirst" => q.OrderByDescending(x => x.Created),
                "oldestfirst" => q.OrderBy(x => x.Created),
                _ => q.OrderBy(x => x.Id)
            };
            var all = q.ToList();
            int size = Math.Max(1, pageSize ?? 20), page = Math.Max(1, pageNumber ?? 1);
            return Api.Ok(all.Skip((page - 1) * size).Take(size).Select(x => new
            {
                id = x.Id, courseName = x.Name, thumbImage = Thumb(c, x), languageName = x.Language,
                instructorName = db.Instructors.First(i => i.Id == x.InstructorId).Name,
                categoryName = db.Categories.First(k => k.Id == x.CategoryId).Name,
                subscriptionType = x.Tier, totalVideo = x.Contents.Count, totalCount = all.Count
            }).ToList());
        });

        secure.MapGet("course/get-course-details", (int? courseId, HttpContext c, Store db) =>
        {
            var x = db.Courses.FirstOrDefault(k => k.Id == courseId);
            if (x == null) return Api.Fail(404, "Course not found");
            var me = Api.Me(c);
            me.Views.TryGetValue(x.Id, out var v);
            return Api.Ok(new
            {
                courseDetailsId = x.Id, categoryName = db.Categories.First(k => k.Id == x.CategoryId).Name,
                instructorName = db.Instructors.First(i => i.Id == x.InstructorId).Name, courseName = x.Name,
                featured = x.Tier == "Grow" ? "Yes" : "No", shortDesc = x.ShortDesc, thumbImage = Thumb(c, x),
                languageName = x.Language, subscriptionType = x.Tier, contentDetailsCount = x.Contents.Count,
                userGuid = me.Guid, passKey = me.PassKey, lastCHId = v?.LastCh.ToString(), lastContDetailId = v?.LastCont.ToString()
            });
        });

        // Courses with at least one viewed lesson (recorded by course-details-show.aspx), last viewed first.
        secure.MapGet("course/get-ongoing-courses", (int? count, HttpContext c, Store db) =>
        {
            var me = Api.Me(c);
            var list = me.Views.OrderByDescending(kv => kv.Value.LastAt).ToList();
            var items = list.Take(count is > 0 ? count.Value : int.MaxValue).Select(kv =>
            {
                var x = db.Courses.First(k => k.Id == kv.Key);
                int total = x.Contents.Count, seen = kv.Value.Viewed.Count;
                return new
                {
                    courseName = x.Name, courseUrl = $"{Api.Base(c)}/course-details-show.aspx?crs={x.Id}", courseId = x.Id,
                    instructorName = db.Instructors.First(i => i.Id == x.InstructorId).Name, thumbImage = Thumb(c, x),
                    displayOrder = x.Id.ToString(), totalViewed = seen, totalContent = total,
                    lastCHId = kv.Value.LastCh.ToString(), lastContDetailId = kv.Value.LastCont.ToString(), subscriptionType = x.Tier,
                    percentage = total == 0 ? 0m : Math.Round(seen * 100m / total, 2), progressValue = total == 0 ? 0.0 : (double)seen / total,
                    totalCourseCount = list.Count, userGuid = me.Guid, passKey = me.PassKey
                };
            }).ToList();
            return Api.Ok(items);
        });

        secure.MapGet("course/get-course-last-viewed-details", (int? courseId, HttpContext c, Store db) =>
        {
            var x = db.Courses.FirstOrDefault(k => k.Id == courseId);
            if (x == null) return Api.Fail(404, "Course not found");
            var me = Api.Me(c);
            me.Views.TryGetValue(x.Id, out var v);
            return Api.Ok(new { courseName = x.Name, userGuid = me.Guid, passKey = me.PassKey, loginId = me.Email, courseId = x.Id,
                lastCHId = v?.LastCh.ToString(), lastContDetailId = v?.LastCont.ToString() });
        });

        // Result is always a bool (never null), and "not subscribed" is a success with result false.
        secure.MapGet("student/check-course-subscription", (int? courseId, HttpContext c, Store db) =>
        {
            var x = db.Courses.FirstOrDefault(k => k.Id == courseId);
            if (x == null) return Api.Fail(404, "Course not found", false);
            bool ok = db.HasAccess(Api.Me(c), x);
            return Api.Ok(ok, ok ? "Subscribed" : "Not subscribed");
        });
    }
}
