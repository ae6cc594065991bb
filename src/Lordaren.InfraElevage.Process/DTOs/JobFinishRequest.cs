namespace Lordaren.InfraElevage.Process.DTOs;

/// <summary>
/// Demande de fin d'un job, avec son résultat.
/// </summary>
public sealed record JobFinishRequest(JobResultCode JobResultCode, string ResultMessage);
