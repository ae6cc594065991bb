namespace Lordaren.InfraElevage.Process.DTOs;

/// <summary>
/// Un type de job tel que l'API le renvoie.
/// </summary>
public sealed record JobTypeResponse(int Id, int Priority, string Name, string Description);
