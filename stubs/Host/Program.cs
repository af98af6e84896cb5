// Stand-in for the phone: starts the app and shows its screen as text.
using Host;

var host = await HostPlatform.StartAsync();
await Task.Delay(1500);
Console.WriteLine(await host.Ui.InvokeAsync(() => Screen.Flyout(host.Shell).ToString() + Screen.Of(host.CurrentPage)));
