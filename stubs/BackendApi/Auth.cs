// Part of the stand-in for the app's REST server: student login, registration, password reset, JWT
// access tokens (HS256, with exp) and rotating refresh tokens. Settings: AccessTokenMinutes (default
// 10080 = 7 days; may be fractional or negative to get an expiring/expired token), RefreshTokenDays
// (default 30), JwtKey (signing key, at least 32 characters).
using System.IdentityModel.Tokens.Jwt;
using System.Security.Cryptography;
using System.Text;
using Microsoft.IdentityModel.Tokens;

namespace BackendApi;

public static class Auth
{
    public record LoginReq(string? Email, string? Password);
    public record RegisterReq(string? FirstName, string? LastName, string? EmailAddress, string? PhoneNo, string? Country, string? Pwd, string? ReferalCode);
    public record RefreshReq(string? RefreshToken);

    const string Issuer = "backend-stand-in", Audience = "phone-app";
    const string DefaultKey = "stand-in-signing-key-for-local-use-only-0123456789";
    static SymmetricSecurityKey Key(IConfiguration c) => new(Encoding.UTF8.GetBytes(c["JwtKey"] ?? DefaultKey));

    /// <summary>CustomerLoginResponseDTO: a signed access token and a fresh refresh token.</summary>
    public static object Issue(Store db, Student s)
    {
        var now = DateTime.UtcNow;
        var exp = now.AddMinutes(db.Cfg.GetValue("AccessTokenMinutes", 10080.0));
        var handler = new JwtSecurityTokenHandler { SetDefaultTimesOnTokenCreation = false };
        var jwt = handler.CreateEncodedJwt(new SecurityTokenDescriptor
        {
            Issuer = Issuer, Audience = Audience, IssuedAt = now, Expires = exp,
            NotBefore = (exp < now ? exp : now).AddMinutes(-1),
            Claims = new Dictionary<string, object> { ["sub"] = s.Guid, ["email"] = s.Email, ["name"] = s.FullName, ["jti"] = Guid.NewGuid().ToString() },
            SigningCredentials = new SigningCredentials(Key(db.Cfg), SecurityAlgorithms.HmacSha256)
        });
        var rt = new RefreshToken { Token = Base64UrlEncoder.Encode(RandomNumberGenerator.GetBytes(48)), StudentId = s.Id, Expires = now.AddDays(db.Cfg.GetValue("RefreshTokenDays", 30.0)) };
        db.RefreshTokens.Add(rt);
        return new { userName = s.FullName, accessToken = jwt, refreshToken = rt.Token, status = "Active" };
    }

    /// <summary>The student named by a valid Bearer token, or null (missing, "Invalid", malformed, bad signature, expired).</summary>
    public static Student? FromBearer(HttpContext c, Store db, bool validateLifetime)
    {
        var h = c.Request.Headers.Authorization.ToString();
        if (!h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return null;
        try
        {
            new JwtSecurityTokenHandler().ValidateToken(h[7..].Trim(), new TokenValidationParameters
            {
                ValidIssuer = Issuer, ValidAudience = Audience, IssuerSigningKey = Key(db.Cfg),
                ValidateLifetime = validateLifetime, RequireExpirationTime = true, ClockSkew = TimeSpan.Zero
            }, out var token);
            var sub = ((JwtSecurityToken)token).Subject;
            return db.Students.FirstOrDefault(s => s.Guid == sub && !s.Blocked);
        }
        catch (Exception) { return null; }
    }

    public static void Map(RouteGroupBuilder api, RouteGroupBuilder secure)
    {
        api.MapPost("student/login", (LoginReq? req, Store db) =>
        {
            var s = db.Students.FirstOrDefault(x => x.Email.Equals(req?.Email?.Trim() ?? "", StringComparison.OrdinalIgnoreCase));
            if (s == null || string.IsNullOrEmpty(req?.Password) || Store.Hash(s.Salt, req.Password) != s.PwdHash)
                return Api.Fail(401, "Invalid Username or Password");
            if (s.Blocked) return Api.Ok(null, "User is Blocked");
            return Api.Ok(Issue(db, s), "Login successful");
        });

        api.MapPost("student/register", (RegisterReq? req, Store db) =>
        {
            var email = req?.EmailAddress?.Trim() ?? "";
            if (req == null || string.IsNullOrWhiteSpace(req.FirstName) || !System.Text.RegularExpressions.Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
                return Api.Fail(400, "Please provide your name and a valid email address.");
            if (string.IsNullOrEmpty(req.Pwd) || req.Pwd.Length < 6) return Api.Fail(400, "Password must be at least 6 characters.");
            if (db.Students.Any(x => x.Email.Equals(email, StringComparison.OrdinalIgnoreCase)))
                return Api.Fail(409, "Email already registered. Please login to access the courses.");
            Student? referrer = null;
            if (!string.IsNullOrWhiteSpace(req.ReferalCode))
            {
                referrer = db.Students.FirstOrDefault(x => x.RefCode.Equals(req.ReferalCode.Trim(), StringComparison.OrdinalIgnoreCase));
                if (referrer == null) return Api.Fail(400, "Invalid referral code.");
            }
            var s = db.AddStudent(req.FirstName.Trim(), req.LastName?.Trim() ?? "", email, req.PhoneNo?.Trim() ?? "", req.Pwd);
            s.ReferredBy = referrer?.RefCode;
            if (!string.IsNullOrWhiteSpace(req.Country)) s.Country = req.Country;
            db.Notify(s, "General", "Welcome!", "Thanks for joining. Start with a free course today.");
            return Api.Ok(s.Guid, "Registration successful. Please verify your email to continue.");
        });

        api.MapPost("student/send-password-reset-link", (string? email, Store db) =>
            db.Students.Any(x => x.Email.Equals(email?.Trim() ?? "", StringComparison.OrdinalIgnoreCase))
                ? Api.Ok("sent", "Password reset link has been sent to your email.")
                : Api.Fail(404, "Email is not registered."));

        // The app sends its EXPIRED access token here: the signature is checked, the lifetime is not.
        api.MapPost("student/auth/refresh-token", (RefreshReq? req, HttpContext c, Store db) =>
        {
            var rt = db.RefreshTokens.FirstOrDefault(x => x.Token == req?.RefreshToken && !x.Revoked && x.Expires > DateTime.UtcNow);
            var s = rt == null ? null : db.Students.FirstOrDefault(x => x.Id == rt.StudentId && !x.Blocked);
            if (rt == null || s == null) return Api.Fail(401, "Invalid or expired refresh token");
            if (c.Request.Headers.Authorization.Count > 0 && FromBearer(c, db, validateLifetime: false) is { } bearer && bearer.Id != s.Id)
                return Api.Fail(401, "Refresh token does not belong to this user");
            rt.Revoked = true;
            return Api.Ok(Issue(db, s), "Token refreshed");
        });

        secure.MapPost("student/auth/logout", (HttpContext c, Store db) =>
        {
            var me = Api.Me(c);
            db.RefreshTokens.Where(x => x.StudentId == me.Id).ToList().ForEach(x => x.Revoked = true);
            return Api.Ok("ok", "Logged out successfully");
        });
    }
}
