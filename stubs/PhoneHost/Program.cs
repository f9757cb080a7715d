// Stand-in for the phone (the Android platform's part): switches the phone on with the app on it and keeps
// it running, printing each page shown (PAGE:), alert (ALERT:) and snackbar (SNACKBAR:), until Ctrl+C or
// until standard input closes.
//   dotnet run --project stubs/PhoneHost -- [--data <folder>] [--offline]
// Lines typed on standard input: "offline", "online", "back", "quit".
using PhoneHost;

string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".lorbeto-phone");
bool online = true;
for (int i = 0; i < args.Length; i++)
{
    switch (args[i])
    {
        case "--data" when i + 1 < args.Length: data = args[++i]; break;
        case "--offline": online = false; break;
        default:
            Console.Error.WriteLine("usage: PhoneHost [--data <folder>] [--offline]");
            return 2;
    }
}

using var phone = Phone.Start(data, online);
var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
_ = Task.Run(() =>
{
    while (Console.In.ReadLine() is { } line)
    {
        switch (line.Trim())
        {
            case "offline": phone.Online = false; break;
            case "online": phone.Online = true; break;
            case "back": phone.Back().Wait(); break;
            case "quit": stop.TrySetResult(); return;
            case "": break;
            default: Console.WriteLine("commands: offline, online, back, quit"); break;
        }
    }
    stop.TrySetResult();
});
await stop.Task;
return 0;
