// Stand-in for the backend: starts the in-memory server. Address from --urls (e.g.
// --urls http://127.0.0.1:5080); the seed from seed.json beside the program.
using StandIn.Server;

var app = ServerApp.Build(args, Store.Load());
app.Run();
