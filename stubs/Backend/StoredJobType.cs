// Stand-in de l'API back-end de Lordaren : un type de job en mémoire.
namespace Lordaren.Backend.StandIn;

public sealed record StoredJobType(int Id, int Priority, string Name, string Description);
