// Stand-in de l'API back-end de Lordaren : corps de la création d'un job.
namespace Lordaren.Backend.StandIn;

public sealed record JobBody(int JobTypeId, int LogLevel, string? Options, string? MailIfSuccess, string? MailIfFailure);
