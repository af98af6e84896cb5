using System.Text;
using Host;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvriRex.Tests;

/// <summary>
/// Starts the app once, as the host stand-in starts it, in a fresh data folder.
/// </summary>
public sealed class AppFixture : IAsyncLifetime
{
    public HostPlatform Host { get; private set; }
    public Commands Commands { get; private set; }
    public ConsoleLog Log { get; } = new();

    public async Task InitializeAsync()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("evrirex-").FullName);
        Console.SetOut(Log);
        await StartServers();
        Host = await HostPlatform.StartAsync();
        Commands = new Commands(Host);
        await Host.Ui.Settle();
    }

    /// <summary>
    /// The stand-in servers on this machine, and the app's settings pointed at them. Access tokens
    /// live two seconds, so that posting again later goes through the token's refresh.
    /// </summary>
    static async Task StartServers()
    {
        var servers = Servers.ServersApp.Build(["--urls", "http://127.0.0.1:0", "--Yeka:User", "demo", "--Yeka:Password", "demo", "--Yeka:TokenSeconds", "2"]);
        await servers.StartAsync();
        ServersUrl = servers.Urls.First();
        Environment.SetEnvironmentVariable("REGISTER_API_URL", ServersUrl + "/register/");
        Environment.SetEnvironmentVariable("ERGANI_API_URL", ServersUrl + "/ergani/");
        Environment.SetEnvironmentVariable("PUNCH_API_URL", ServersUrl + "/punch/");
    }

    public static string ServersUrl { get; private set; }

    public Task DisposeAsync() => Task.CompletedTask;
}

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<AppFixture>;

/// <summary>
/// What the app wrote to the console: snackbars, toasts, notifications, alerts, e-mails and shares.
/// </summary>
public sealed class ConsoleLog : TextWriter
{
    readonly StringBuilder text = new();
    public override Encoding Encoding => Encoding.UTF8;
    public override void Write(char value) { lock (text) text.Append(value); }
    public override void Write(string value) { lock (text) text.Append(value); }
    public int Mark { get { lock (text) return text.Length; } }
    public string Since(int mark) { lock (text) return text.ToString(mark, text.Length - mark); }
}

[Collection("app")]
public abstract class AppTest(AppFixture app) : IAsyncLifetime
{
    /// <summary>
    /// Each test starts on the card scanner with nothing open over it.
    /// </summary>
    public Task InitializeAsync() => Home();

    public Task DisposeAsync() => Task.CompletedTask;

    protected HostPlatform Host => app.Host;
    protected ConsoleLog Log => app.Log;

    /// <summary>
    /// A host command, as a user types it; gives the screen after it.
    /// </summary>
    protected Task<string> Do(string command) => app.Commands.RunAsync(command);

    /// <summary>
    /// A host command on the first numbered line of the screen (or of the flyout) that holds the text
    /// (the first after the line that holds <paramref name="after"/>, when given).
    /// </summary>
    protected async Task<string> On(string verb, string text, string value = null, bool flyout = false, string after = "")
    {
        var screen = flyout ? await Do("flyout") : await Ui(ScreenNow);
        var line = screen.Split('\n').SkipWhile(l => !l.Contains(after))
            .FirstOrDefault(l => l.TrimStart().StartsWith('[') && l.Contains(text))
            ?? throw new Xunit.Sdk.XunitException($"no '{text}' on the screen:\n{screen}");
        return await Do($"{verb} {line.Trim()[1..line.Trim().IndexOf(']')]} {value}".TrimEnd());
    }

    /// <summary>
    /// The numbers of the screen's lines that hold the text.
    /// </summary>
    protected static List<int> Numbers(string screen, string text) =>
        screen.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith('[') && l.Contains(text))
            .Select(l => int.Parse(l[1..l.IndexOf(']')])).ToList();

    /// <summary>
    /// The screen as it is now (on the UI thread).
    /// </summary>
    protected string ScreenNow() => app.Commands.Show();

    protected Task<T> Ui<T>(Func<T> work) => Host.Ui.InvokeAsync(work);
    protected Task<T> Ui<T>(Func<Task<T>> work) => Host.Ui.InvokeAsync(work);
    protected Task Ui(Func<Task> work) => Host.Ui.InvokeAsync(work);

    protected T Service<T>() => Host.Services.GetRequiredService<T>();

    /// <summary>
    /// Opens a page from the app's services over the current section, as its section would.
    /// </summary>
    protected async Task<string> Open(Page page)
    {
        await Ui(() => Host.Shell.Navigation.PushAsync(page));
        await Host.Ui.InvokeAsync(Host.Show);
        await Host.Ui.Settle();
        return await Ui(ScreenNow);
    }

    /// <summary>
    /// The popup the app opens when its work is done.
    /// </summary>
    protected async Task<string> Popup()
    {
        await WaitFor(() => Mopups.Services.MopupService.Instance.PopupStack.Count > 0, "a popup");
        return await Ui(ScreenNow);
    }

    protected async Task WaitFor(Func<bool> condition, string what)
    {
        for (int i = 0; i < 100; i++)
        {
            if (await Ui(condition))
                return;
            await Task.Delay(100);
        }
        throw new Xunit.Sdk.XunitException($"timed out waiting for {what}");
    }

    /// <summary>
    /// Back to the card scanner with nothing open over it.
    /// </summary>
    protected async Task Home()
    {
        while (Host.Alerts.Count > 0)
            await Ui(() => Host.AnswerAlert(Host.Alerts[0].Cancel ?? Host.Alerts[0].Accept));
        while (Mopups.Services.MopupService.Instance.PopupStack.Count > 0)
            await Ui(() => Mopups.Services.MopupService.Instance.PopAsync());
        await Do("go main");
    }
}
