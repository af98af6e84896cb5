// Stand-in for the phone: starts the app, shows its screen as text and takes one command a line
// from standard input (so a file of commands can be piped in).
using Host;

var host = await HostPlatform.StartAsync();
var commands = new Commands(host);
await host.Ui.Settle();
Console.Write(await commands.RunAsync("flyout"));
Console.Write(await host.Ui.InvokeAsync(commands.Show));
Console.WriteLine(Commands.Help);
while (Console.ReadLine() is string line && line.Trim() != "quit")
{
    Console.WriteLine($"> {line}");
    Console.Write(await commands.RunAsync(line));
}
