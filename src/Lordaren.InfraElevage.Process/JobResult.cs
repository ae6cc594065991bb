namespace Lordaren.InfraElevage.Process;

/// <summary>
/// Résultat de l'exécution d'un job.
/// </summary>
/// <param name="Code">Le code résultat.</param>
/// <param name="Message">Le message de fin.</param>
public sealed record JobResult(JobResultCode Code, string Message);
