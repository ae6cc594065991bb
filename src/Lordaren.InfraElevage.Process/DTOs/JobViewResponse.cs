namespace Lordaren.InfraElevage.Process.DTOs;

/// <summary>
/// La vue d'un job telle que l'API la renvoie.
/// </summary>
public sealed record JobViewResponse(
	Guid Id,
	int JobTypeId,
	string JobTypeName,
	int JobTypePriority,
	Guid UserCreation,
	string UserCreationLogin,
	DateTimeOffset DtCreation,
	int LogLevel,
	string? Options,
	DateTimeOffset? StartTime);
