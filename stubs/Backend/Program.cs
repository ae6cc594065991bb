// Stand-in de l'API back-end de Lordaren : démarrage.
using Lordaren.Backend.StandIn;

await BackendServer.Build(args).RunAsync();
