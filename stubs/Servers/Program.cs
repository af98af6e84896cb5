// Stand-in for the servers the app talks to: starts them where --urls says.
Servers.ServersApp.Build(args).Run();
