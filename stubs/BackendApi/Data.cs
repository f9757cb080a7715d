// Part of the stand-in for the app's REST server: the in-memory store, its entities and the seed data.
// One Store per server instance (a DI singleton), so two servers in one process share nothing.
using System.Security.Cryptography;

namespace BackendApi;

public class Category { public int Id; public string Name = ""; public string Desc = ""; }
public class Instructor { public int Id; public string Name = ""; public string Position = ""; public string Desc = ""; }
public record Content(int ChapterId, string Chapter, int Id, string Title);

public class Course
{
    public int Id, CategoryId, InstructorId;
    public string Name = "", Tier = "Free", ShortDesc = "", Language = "English";
    public DateTime Created;
    public List<Content> Contents = new();
}

public class Plan
{
    public int Id;
    public string Key = "", Title = "", Guid = "", Desc = "";
    public string MonthlyActual = "0", Monthly = "0", YearlyActual = "0", Yearly = "0";
    public string RenewMonthlyActual = "0", RenewMonthly = "0", RenewYearlyActual = "0", RenewYearly = "0";
}

public class Coupon { public int Id; public string Type = "", Value = "", Code = "", Desc = ""; public DateTime Expiry; }

public class CourseView { public int LastCh, LastCont; public HashSet<int> Viewed = new(); public DateTime LastAt; }

public class Student
{
    public int Id;
    public string Guid = System.Guid.NewGuid().ToString(), PassKey = System.Guid.NewGuid().ToString("N");
    public string FirstName = "", LastName = "", Email = "", Phone = "", Salt = "", PwdHash = "", RefCode = "";
    public string? ReferredBy, Gender, DOB, Country, State, City, Address1, Address2, Pincode, ProfileImage;
    public bool Blocked;
    public HashSet<string> DeviceTokens = new();
    public HashSet<DateTime> StreakDays = new();
    public DateTime? LastActive;
    public Dictionary<int, CourseView> Views = new();
    public string FullName => $"{FirstName} {LastName}".Trim();
}

public class StudentSub { public int Id, StudentId; public string Guid = System.Guid.NewGuid().ToString(), PlanKey = ""; public DateTime Start, End, AddedOn; }

public class Order
{
    public int Id, StudentId, PlanId, CouponId;
    public string Guid = System.Guid.NewGuid().ToString(), Duration = "Monthly", Status = "Pending", PayRequestId = "";
    public string? ExistingSubGuid, PaymentId;
    public bool Renewal;
    public decimal Amount;
    public DateTime Created = DateTime.UtcNow;
}

/// <summary>The gateway's own record of a payment request: Status Pending, then Credit or Failed.</summary>
public class PayRequest { public string Id = System.Guid.NewGuid().ToString("N"), OrderGuid = "", Status = "Pending"; public string? PaymentId; }

public class Notification { public int Id, StudentId; public string Type = "", Title = "", Message = "", Kvp = "{}"; public bool IsRead; public DateTime AddedOn; }
public class RefreshToken { public string Token = ""; public int StudentId; public DateTime Expires; public bool Revoked; }
public record LogEntry(DateTime At, string? Loc, string? Exception);
public record Upload(byte[] Bytes, string ContentType);

public class Store
{
    public const string StudentEmail = "student@example.com", BlockedEmail = "blocked@example.com", Password = "Student@123";
    public static readonly string[] Tiers = { "Free", "Learn", "Grow" };

    /// <summary>Serializes request handling (see Server.cs), so the plain collections below need no locks.</summary>
    public readonly SemaphoreSlim Lock = new(1, 1);
    public readonly IConfiguration Cfg;
    public List<Category> Categories = new();
    public List<Instructor> Instructors = new();
    public List<Course> Courses = new();
    public List<Plan> Plans = new();
    public List<Coupon> Coupons = new();
    public List<Student> Students = new();
    public List<StudentSub> Subs = new();
    public List<Order> Orders = new();
    public Dictionary<string, PayRequest> PayRequests = new();
    public List<Notification> Notifications = new();
    public List<RefreshToken> RefreshTokens = new();
    public List<LogEntry> Logs = new();
    public Dictionary<string, Upload> Uploads = new();
    public List<string> Countries = new() { "India", "United States", "United Kingdom", "Canada", "Australia", "Singapore", "United Arab Emirates", "Germany" };
    int _next = 1000;
    public int NextId() => ++_next;

    public Store(IConfiguration cfg) { Cfg = cfg; Seed(); }

    public static string Hash(string salt, string pwd) =>
        Convert.ToHexString(Rfc2898DeriveBytes.Pbkdf2(pwd, Convert.FromHexString(salt), 10000, HashAlgorithmName.SHA256, 32));

    public Student AddStudent(string first, string last, string email, string phone, string pwd)
    {
        var salt = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
        var s = new Student { Id = NextId(), FirstName = first, LastName = last, Email = email, Phone = phone, Salt = salt, PwdHash = Hash(salt, pwd) };
        s.RefCode = (first.Length >= 3 ? first[..3] : first).ToUpperInvariant() + s.Id;
        Students.Add(s);
        return s;
    }

    public void Notify(Student s, string type, string title, string msg, string kvp = "{}") =>
        Notifications.Add(new Notification { Id = NextId(), StudentId = s.Id, Type = type, Title = title, Message = msg, Kvp = kvp, AddedOn = DateTime.UtcNow });

    public static int Rank(string tier) => Math.Max(0, Array.FindIndex(Tiers, t => t.Equals(tier, StringComparison.OrdinalIgnoreCase)));

    /// <summary>Coverage: a Free course is open to every signed-in student; otherwise the student needs an
    /// active subscription whose plan ranks at least the course's tier (Grow covers Grow+Learn+Free,
    /// Learn covers Learn+Free).</summary>
    public bool HasAccess(Student s, Course c) =>
        Rank(c.Tier) == 0 || Subs.Any(x => x.StudentId == s.Id && State(x) == "Active" && Rank(x.PlanKey) >= Rank(c.Tier));

    /// <summary>Exactly one of Active (not yet ended), Renewable (ended within RenewalGraceDays, default 30)
    /// or Expired (ended earlier).</summary>
    public string State(StudentSub x)
    {
        var now = DateTime.UtcNow;
        if (x.End > now) return "Active";
        return x.End.AddDays(Cfg.GetValue("RenewalGraceDays", 30)) > now ? "Renewable" : "Expired";
    }

    void Seed()
    {
        var today = DateTime.Today;
        var now = DateTime.UtcNow;
        Categories.AddRange(new[] {
            new Category { Id = 1, Name = "Programming", Desc = "Write software in popular languages." },
            new Category { Id = 2, Name = "Design", Desc = "Visual, brand and interface design." },
            new Category { Id = 3, Name = "Business", Desc = "Money, marketing and running a company." },
            new Category { Id = 4, Name = "Data Science", Desc = "Analyse data and build models." } });
        Instructors.AddRange(new[] {
            new Instructor { Id = 1, Name = "Asha Raman", Position = "Senior Software Engineer", Desc = "Fifteen years of building web and backend systems." },
            new Instructor { Id = 2, Name = "Daniel Brooks", Position = "Product Designer", Desc = "Designs brands and apps for startups." },
            new Instructor { Id = 3, Name = "Meera Iyer", Position = "Data Scientist", Desc = "Teaches statistics, analytics and machine learning." } });
        (string name, int cat, int ins, string tier)[] courses = {
            ("Python Basics for Beginners", 1, 1, "Free"), ("Intro to Graphic Design", 2, 2, "Free"),
            ("Personal Finance Essentials", 3, 3, "Free"), ("Advanced Python Programming", 1, 1, "Learn"),
            ("UI Design Fundamentals", 2, 2, "Learn"), ("Spreadsheet Data Analysis", 4, 3, "Learn"),
            ("Web Development with JavaScript", 1, 1, "Learn"), ("Machine Learning Foundations", 4, 3, "Grow"),
            ("Full-Stack Web Development Bootcamp", 1, 1, "Grow"), ("Brand Identity Design Masterclass", 2, 2, "Grow"),
            ("Startup Marketing Strategy", 3, 2, "Grow"), ("Data Visualization with Python", 4, 3, "Grow") };
        for (int i = 0; i < courses.Length; i++)
        {
            var (name, cat, ins, tier) = courses[i];
            var c = new Course { Id = i + 1, Name = name, CategoryId = cat, InstructorId = ins, Tier = tier,
                Created = now.Date.AddDays(-300 + i * 25), ShortDesc = $"{name}: a practical, step-by-step course." };
            for (int ch = 1; ch <= 2 + c.Id % 2; ch++)
                for (int k = 1; k <= 3; k++)
                    c.Contents.Add(new Content(c.Id * 10 + ch, $"Chapter {ch}", c.Id * 100 + ch * 10 + k, $"Lesson {ch}.{k}"));
            Courses.Add(c);
        }
        Plans.AddRange(new[] {
            new Plan { Id = 1, Key = "Free", Title = "Free", Guid = "0a4c1f6e-0000-4000-8000-000000000001", Desc = "<p>Start learning with our <b>free</b> courses.</p>" },
            new Plan { Id = 2, Key = "Learn", Title = "Learn With Us", Guid = "0a4c1f6e-0000-4000-8000-000000000002", Desc = "<p>All <b>Learn</b> and Free courses.</p>",
                MonthlyActual = "799", Monthly = "499", YearlyActual = "7999", Yearly = "4999",
                RenewMonthlyActual = "499", RenewMonthly = "449", RenewYearlyActual = "4999", RenewYearly = "4499" },
            new Plan { Id = 3, Key = "Grow", Title = "Grow With Us", Guid = "0a4c1f6e-0000-4000-8000-000000000003", Desc = "<p>Every course: <b>Grow</b>, Learn and Free.</p>",
                MonthlyActual = "1499", Monthly = "999", YearlyActual = "14999", Yearly = "9999",
                RenewMonthlyActual = "999", RenewMonthly = "899", RenewYearlyActual = "9999", RenewYearly = "8999" } });
        Coupons.AddRange(new[] { // the third one has expired
            new Coupon { Id = 1, Type = "Percentage", Value = "10", Code = "WELCOME10", Desc = "10% off your plan", Expiry = now.AddYears(1) },
            new Coupon { Id = 2, Type = "Value", Value = "100", Code = "FLAT100", Desc = "Flat 100 off", Expiry = now.AddYears(1) },
            new Coupon { Id = 3, Type = "Percentage", Value = "50", Code = "OLD50", Desc = "Expired offer", Expiry = now.AddDays(-30) } });

        var s = AddStudent("Priya", "Sharma", StudentEmail, "9876543210", Password);
        (s.Gender, s.DOB, s.Country, s.State, s.City, s.Address1, s.Address2, s.Pincode) =
            ("Female", "1998-04-12", "India", "Karnataka", "Bengaluru", "12 Park Road", "Near City Library", "560001");
        foreach (var d in new[] { 1, 2, 3, 6 }) s.StreakDays.Add(today.AddDays(-d));
        s.LastActive = DateTime.SpecifyKind(today.AddDays(-1).AddHours(19), DateTimeKind.Unspecified);
        var first = Courses[0];
        s.Views[first.Id] = new CourseView { LastCh = first.Contents[1].ChapterId, LastCont = first.Contents[1].Id,
            Viewed = { first.Contents[0].Id, first.Contents[1].Id }, LastAt = DateTime.UtcNow.AddDays(-1) };
        // Learn ended 5 days ago (Renewable), Grow ended 120 days ago (Expired): no paid course is open yet.
        foreach (var (key, ago) in new[] { ("Learn", -5), ("Grow", -120) })
            Subs.Add(new StudentSub { Id = NextId(), StudentId = s.Id, PlanKey = key, Start = now.AddDays(ago).AddMonths(-1), End = now.AddDays(ago), AddedOn = now.AddDays(ago).AddMonths(-1) });
        void N(string type, string title, string msg, string kvp, TimeSpan ago, bool read = false) =>
            Notifications.Add(new Notification { Id = NextId(), StudentId = s.Id, Type = type, Title = title, Message = msg, Kvp = kvp, IsRead = read, AddedOn = now - ago });
        N("General", "Welcome!", "Thanks for joining. Start with a free course today.", "{}", TimeSpan.FromDays(10), true);
        N("NewCourseAdded", "New course: Machine Learning Foundations", "A new Grow course is live.", "{\"NotificationType\":\"NewCourseAdded\",\"CourseId\":\"8\"}", TimeSpan.FromDays(3));
        N("NewVideoAdded", "New lesson in Python Basics for Beginners", "Lesson 2.1 has been added.",
            "{\"NotificationType\":\"NewVideoAdded\",\"CourseId\":\"1\",\"ContentHeadingId\":\"12\",\"ContentId\":\"121\"}", TimeSpan.FromDays(1));
        N("NewCourseAdded", "New course: Data Visualization with Python", "Turn numbers into pictures.", "{\"NotificationType\":\"NewCourseAdded\",\"CourseId\":\"12\"}", TimeSpan.FromHours(2));

        var b = AddStudent("Rahul", "Verma", BlockedEmail, "9123456780", Password);
        b.Blocked = true;
    }
}
