using System.Net;
using System.Net.Sockets;
using System.Reflection;
using BackendApi;
using Microsoft.AspNetCore.Builder;
using PhoneHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LorbeTo.Tests;

/// <summary>
/// The server stand-in on a free loopback port in this process, and the app on the phone
/// stand-in pointed at it, with a data folder of its own.
/// </summary>
public sealed class TestApp : IDisposable
{
    public const string Email = Store.StudentEmail, Password = Store.Password;

    public WebApplication Server { get; }
    public string ServerUrl { get; }
    public string DataFolder { get; } = Directory.CreateTempSubdirectory("lorbeto-phone-").FullName;
    public Phone Phone { get; private set; }

    TestApp(string[] serverArgs)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        ServerUrl = $"http://127.0.0.1:{port}/";
        Server = BackendServer.Build(new[] { "--urls", ServerUrl }.Concat(serverArgs).ToArray());
        Server.StartAsync().GetAwaiter().GetResult();
        Environment.SetEnvironmentVariable("LORBETO_BaseUrl", ServerUrl + "api/v1/");
        Environment.SetEnvironmentVariable("LORBETO_WebHostUrl", ServerUrl);
    }

    /// <summary>Starts the server with the given settings and the phone on it.</summary>
    public static TestApp Start(bool online = true, params string[] serverArgs)
    {
        var app = new TestApp(serverArgs);
        app.Restart(online);
        return app;
    }

    /// <summary>Switches the phone off and on again, keeping its stored data.</summary>
    public Phone Restart(bool online = true)
    {
        Phone?.Dispose();
        return Phone = Phone.Start(DataFolder, online);
    }

    public Page Page => Phone.CurrentPage;

    /// <summary>Signs in from the login page with the seeded student and waits for Home.</summary>
    public async Task SignIn(string email = Email, string password = Password)
    {
        await Phone.WaitForPage<Views.StartViews.LoginPage>();
        await Type("Email", email);
        await Type("Password", password);
        await Click("signInBtn");
        await Phone.WaitForPage<Views.MainViews.HomePage>();
    }

    public T Find<T>(string name) where T : Element =>
        (Phone.UiThread.IsCurrent ? Page.FindByName<T>(name) : Phone.Run(() => Page.FindByName<T>(name)).GetAwaiter().GetResult())
        ?? throw new InvalidOperationException($"{Page?.GetType().Name} has no {name}");

    public Task Type(string entryName, string text) => Phone.Run(() => { Find<InputView>(entryName).Text = text; });

    public Task Click(string buttonName) => Click(Find<Element>(buttonName));

    /// <summary>Presses a button, or taps a view as a finger on the screen would.</summary>
    public Task Click(Element element) => Phone.Run(() =>
    {
        switch (element)
        {
            case Button button: button.SendClicked(); break;
            case ImageButton imageButton: imageButton.SendClicked(); break;
            case View view:
                var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().First();
                typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)!
                    .Invoke(tap, new object[] { view, null });
                break;
        }
    });

    /// <summary>
    /// The row a list shows for one of its items, made from its item template as the platform
    /// realizes it on screen.
    /// </summary>
    public View ItemView(string listName, object item) => Phone.Run(() =>
    {
        var list = Find<ItemsView>(listName);
        var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate;
        var view = (View)template.CreateContent();
        view.BindingContext = item;
        return view;
    }).GetAwaiter().GetResult();

    public static IEnumerable<Element> Descendants(Element root) =>
        new[] { root }.Concat(((IElementController)root).LogicalChildren.SelectMany(Descendants));

    public void Dispose()
    {
        Phone?.Dispose();
        Server.StopAsync().GetAwaiter().GetResult();
        Server.DisposeAsync().AsTask().GetAwaiter().GetResult();
        try { Directory.Delete(DataFolder, true); } catch (IOException) { }
    }
}
