// Part of the stand-in for the app's REST server: the process entry. Everything is built in Server.cs,
// so tests can start the same server inside their own process through BackendServer.Build(args).
BackendApi.BackendServer.Build(args).Run();
