// Starts the stand-in servers (see ServersApp).
Servers.ServersApp.Build(args).Run();
