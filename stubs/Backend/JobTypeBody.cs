// Stand-in de l'API back-end de Lordaren : corps de la création ou mise à jour d'un type de job.
namespace Lordaren.Backend.StandIn;

public sealed record JobTypeBody(int Priority, string Name, string Description);
