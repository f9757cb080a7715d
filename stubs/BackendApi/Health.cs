// Part of the stand-in for the app's REST server: healthcheck/* (server status, version check, error log).
// Settings: Maintenance (bool), MaintenanceMessage, LatestVersion (default 1.0), MinSupportedVersion
// (default 1.0), ApkLink. Everything answers HTTP 200 with the APIResponse envelope.
namespace BackendApi;

public static class Health
{
    public record LogReq(string? Loc, string? Exception);

    /// <summary>2 to 4 numeric parts ("1", "1.0", "1.0.3", "1.0.3.7"), padded with zeros so 1.0 == 1.0.0.</summary>
    static Version? Parse(string? v)
    {
        var parts = (v ?? "").Trim().Split('.', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length is 0 or > 4) return null;
        var n = new int[4];
        for (int i = 0; i < parts.Length; i++) if (!int.TryParse(parts[i], out n[i]) || n[i] < 0) return null;
        return new Version(n[0], n[1], n[2], n[3]);
    }

    public static void Map(RouteGroupBuilder api)
    {
        api.MapGet("healthcheck/get-server-status", (IConfiguration cfg) =>
        {
            bool down = cfg.GetValue("Maintenance", false);
            return Api.Status(down ? "Server is under maintenance" : "Server is Up", new
            {
                id = 1,
                statusCode = down ? 503 : 200,
                statusMessage = down ? "Under Maintenance" : "OK",
                descTittle = down ? "We'll be back soon" : "",
                descMessage = down ? cfg["MaintenanceMessage"] ?? "We are performing scheduled maintenance. Please try again later." : "",
                lastUpdated = DateTime.UtcNow
            });
        });

        IResult Check(string? appVersion, IConfiguration cfg)
        {
            string latestText = cfg["LatestVersion"] ?? "1.0";
            var latest = Parse(latestText) ?? new Version(1, 0, 0, 0);
            var min = Parse(cfg["MinSupportedVersion"] ?? "1.0") ?? latest;
            var app = Parse(appVersion);
            bool current = app != null && app >= latest;
            var data = new
            {
                id = 1, applicationDisplayVersion = latestText, applicationVersion = latestText, dotNetVersion = "10.0",
                isMandatory = !current && (app == null || app < min),
                descTittle = current ? "" : "A new version is available",
                descMessage = current ? "" : $"Version {latestText} brings fixes and improvements.",
                releaseDate = DateTime.UtcNow.Date,
                apkLink = cfg["ApkLink"] ?? "https://downloads.example/app-latest.apk",
                status = current ? "Current" : "Outdated"
            };
            return Api.Status(current ? "App is Up-to-Date" : "Update Available", data);
        }
        api.MapGet("healthcheck/check-version", Check);
        api.MapGet("healthcheck/check-ios-version", Check);

        api.MapPost("healthcheck/add-log", (LogReq? req, Store db) =>
        {
            db.Logs.Add(new LogEntry(DateTime.UtcNow, req?.Loc, req?.Exception));
            return Api.Status("Log added");
        });
        api.MapGet("healthcheck/add-log", (Store db) => Api.Status("Logs", db.Logs));
    }
}
