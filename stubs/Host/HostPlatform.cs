// Stand-in for the phone's MAUI platform: it starts the app as a platform does (UI thread, Essentials,
// IPlatformApplication.Current, MauiProgram.CreateMauiApp(), handlers and the window with AppShell),
// keeps the shown page appearing, and answers alerts and screenshots, which a phone would draw.
using System.Reflection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Media;
using Mopups.Services;

namespace Host;

public sealed class HostPlatform : IPlatformApplication
{
    Page shownPage;

    HostPlatform() { }

    public UiThread Ui { get; } = new();
    public IServiceProvider Services { get; private set; }
    public IApplication Application { get; private set; }
    public Window Window { get; private set; }
    public Shell Shell => Window.Page as Shell;
    public IMauiContext Context { get; private set; }

    /// <summary>
    /// Alerts the app is waiting on, oldest first.
    /// </summary>
    public List<Alert> Alerts { get; } = new();

    /// <summary>
    /// The app's data folder, in the local application data that also holds its SQLite file (made
    /// here when missing: the app's database path is empty without it).
    /// </summary>
    public static string DataDirectory =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "EvriRex");

    public static async Task<HostPlatform> StartAsync()
    {
        var host = new HostPlatform();
        await host.Ui.InvokeAsync(host.Start);
        return host;
    }

    void Start()
    {
        DispatcherProvider.SetCurrent(Ui);
        Essentials.Install(DataDirectory);
        var mauiApp = EvriRex.MauiProgram.CreateMauiApp();
        Services = mauiApp.Services;
        IPlatformApplication.Current = this;
        Context = new MauiContext(new HostServices(mauiApp.Services, this));

        var app = (Microsoft.Maui.Controls.Application)Services.GetRequiredService<IApplication>();
        Application = app;
        Attach(app);
        // Every page the app opens gets a handler, as a platform gives it a native view.
        app.DescendantAdded += (s, e) =>
        {
            if (e.Element is Page page)
                Attach(page);
        };
        Window = (Window)((IApplication)app).CreateWindow(new ActivationState(Context));
        Attach(Window);
        // A platform's window subscribes its alert manager when its native window is made.
        var alerts = typeof(Window).GetProperty("AlertManager", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(Window);
        alerts!.GetType().GetMethod("Subscribe", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!.Invoke(alerts, null);
        ((IWindow)Window).Created();
        ((IWindow)Window).Activated();
        Attach(Window.Page);
        Shell.Navigated += (s, e) => Ui.Dispatch(Show);
        Window.ModalPushed += (s, e) => Show();
        Window.ModalPopped += (s, e) => Show();
        Show();
    }

    void Attach(Element element)
    {
        if (element == null || element.Handler != null)
            return;
        IElementHandler handler = element is IView ? new HostViewHandler() : new HostElementHandler();
        handler.SetMauiContext(Context);
        element.Handler = handler;
    }

    /// <summary>
    /// The page on screen below any popup: the top modal page, else the shell's current page.
    /// </summary>
    public Page BasePage
    {
        get
        {
            var modal = Window.Navigation.ModalStack;
            if (modal.Count > 0)
                return modal[^1];
            if (Shell?.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content)
                content.GetOrCreateContent();
            return Shell?.CurrentPage ?? Window.Page;
        }
    }

    /// <summary>
    /// What is on screen: the top popup, else the base page.
    /// </summary>
    public Page CurrentPage => MopupService.Instance.PopupStack.LastOrDefault() ?? BasePage;

    /// <summary>
    /// Makes the base page appear (and the one it replaced disappear), as a platform does when a page is shown.
    /// </summary>
    public void Show()
    {
        var page = BasePage;
        if (page == shownPage)
            return;
        Attach(page);
        shownPage?.SendDisappearing();
        shownPage = page;
        page.SendAppearing();
    }

    Task<bool> ShowAlert(Page page, AlertArguments arguments)
    {
        var alert = new Alert(arguments.Title, arguments.Message, arguments.Accept, arguments.Cancel);
        Alerts.Add(alert);
        Console.WriteLine($"[alert] {alert}");
        return alert.Answer.Task;
    }

    /// <summary>
    /// Answers the oldest open alert with the button of that text.
    /// </summary>
    public bool AnswerAlert(string button)
    {
        var alert = Alerts.FirstOrDefault();
        if (alert == null || (button != alert.Accept && button != alert.Cancel))
            return false;
        Alerts.Remove(alert);
        alert.Answer.SetResult(button == alert.Accept && alert.Accept != null);
        return true;
    }

    public sealed record Alert(string Title, string Message, string Accept, string Cancel)
    {
        public TaskCompletionSource<bool> Answer { get; } = new();
        public override string ToString() =>
            $"{Title}: {Message}" + (Accept != null ? $" [{Accept}]" : "") + (Cancel != null ? $" [{Cancel}]" : "");
    }

    /// <summary>
    /// The app's services, plus the two a platform adds: alerts and screenshots.
    /// </summary>
    sealed class HostServices(IServiceProvider services, HostPlatform host) : IKeyedServiceProvider
    {
        public object GetService(Type serviceType) => services.GetService(serviceType);

        public object GetKeyedService(Type serviceType, object serviceKey) => serviceKey switch
        {
            "Microsoft.Maui.Controls.DisplayAlert" => (Func<Page, AlertArguments, Task<bool>>)host.ShowAlert,
            "Microsoft.Maui.ViewCapture" => (Func<object, Task<IScreenshotResult>>)Capture,
            _ => (services as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey),
        };

        public object GetRequiredKeyedService(Type serviceType, object serviceKey) =>
            GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service for {serviceType} {serviceKey}");

        // The screenshot of a text screen is its text.
        static Task<IScreenshotResult> Capture(object platformView) =>
            Task.FromResult<IScreenshotResult>(new TextScreenshot(Screen.Of((Element)((PlatformView)platformView).View).ToString()));
    }

    sealed class TextScreenshot(string text) : IScreenshotResult
    {
        public int Width => text.Split('\n').Max(l => l.Length);
        public int Height => text.Split('\n').Length;
        public Task<Stream> OpenReadAsync(ScreenshotFormat format = ScreenshotFormat.Png, int quality = 100) =>
            Task.FromResult<Stream>(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(text)));
        public async Task CopyToAsync(Stream destination, ScreenshotFormat format = ScreenshotFormat.Png, int quality = 100) =>
            await (await OpenReadAsync()).CopyToAsync(destination);
    }

    public sealed record PlatformView(IView View);

    sealed class HostElementHandler() : ElementHandler<IElement, object>(new PropertyMapper<IElement, IElementHandler>(), null)
    {
        protected override object CreatePlatformElement() => new();
    }

    sealed class HostViewHandler() : ViewHandler<IView, PlatformView>(ViewHandler.ViewMapper, null)
    {
        protected override PlatformView CreatePlatformView() => new(VirtualView);
    }
}
