namespace Lordaren.InfraElevage.Process.DTOs;

/// <summary>
/// Demande de création d'un job.
/// </summary>
public sealed record JobRequest(int JobTypeId, int LogLevel, string? Options, string? MailIfSuccess, string? MailIfFailure);
