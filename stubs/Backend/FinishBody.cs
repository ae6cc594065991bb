// Stand-in de l'API back-end de Lordaren : corps de la fin d'un job.
namespace Lordaren.Backend.StandIn;

public sealed record FinishBody(int JobResultCode, string ResultMessage);
