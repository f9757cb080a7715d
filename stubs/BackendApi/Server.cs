// Part of the stand-in for the app's REST server: builds the web application, the envelopes and the
// Bearer check shared by every area file.
using System.Text.Json.Serialization;

namespace BackendApi;

/// <summary>ResponseDTO envelope of the app: {isSuccess, message, result, responseCode}.</summary>
public record Envelope(bool IsSuccess, string Message, object? Result, int ResponseCode);

public static class BackendServer
{
    /// <summary>Settings come from args/environment/appsettings through the normal builder; --urls sets the address.</summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        // Nulls are left out, so no int/bool/DateTime member of the app's models ever receives null.
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull);
        builder.Services.AddSingleton<Store>();
        var app = builder.Build();
        var db = app.Services.GetRequiredService<Store>();

        // One request at a time per server: the store is plain collections. Errors answer a JSON envelope.
        app.Use(async (ctx, next) =>
        {
            await db.Lock.WaitAsync();
            try { await next(); }
            catch (Exception ex) when (!ctx.Response.HasStarted)
            {
                ctx.Response.Clear();
                ctx.Response.StatusCode = 500;
                await ctx.Response.WriteAsJsonAsync(new Envelope(false, "Server error: " + ex.Message, null, 500));
            }
            finally { db.Lock.Release(); }
        });

        var api = app.MapGroup("/api/v1");
        var secure = api.MapGroup("").AddEndpointFilter(async (ctx, next) =>
        {
            var s = Auth.FromBearer(ctx.HttpContext, db, validateLifetime: true);
            if (s == null) return Api.Fail(401, "Unauthorized");
            ctx.HttpContext.Items["student"] = s;
            return await next(ctx);
        });
        Health.Map(api);
        Auth.Map(api, secure);
        Courses.Map(api, secure);
        Students.Map(secure);
        Subscriptions.Map(app, api, secure);
        Notifications.Map(secure);
        WebPages.Map(app);
        return app;
    }
}

public static class Api
{
    public static IResult Ok(object? result, string message = "Success") => Results.Json(new Envelope(true, message, result, 200));
    public static IResult Fail(int code, string message, object? result = null) => Results.Json(new Envelope(false, message, result, code), statusCode: code);
    /// <summary>APIResponse envelope used by healthcheck/* and the device-token calls.</summary>
    public static IResult Status(string message, object? data = null) => Results.Json(new { statusCode = 200, statusMessage = message, data });
    public static string Base(HttpContext c) => $"{c.Request.Scheme}://{c.Request.Host}{c.Request.PathBase}";
    public static Student Me(HttpContext c) => (Student)c.Items["student"]!;
    public static string Esc(string? s) => System.Net.WebUtility.HtmlEncode(s ?? "");
    public static IResult Html(string title, string body, int code = 200) => Results.Content(
        $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><meta name=\"viewport\" content=\"width=device-width,initial-scale=1\">" +
        $"<title>{Esc(title)}</title><style>body{{font-family:sans-serif;margin:16px;color:#222}}a{{color:#3559c7}}</style></head>" +
        $"<body><h2>{Esc(title)}</h2>{body}</body></html>", "text/html; charset=utf-8", null, code);
}
