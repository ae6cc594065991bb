namespace Lordaren.InfraElevage.Process.DTOs;

/// <summary>
/// Demande de création ou de mise à jour d'un type de job.
/// </summary>
public sealed record JobTypeRequest(int Priority, string Name, string Description);
