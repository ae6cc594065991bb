namespace Lordaren.InfraElevage.Process.DTOs;

/// <summary>
/// Un job tel que l'API le renvoie.
/// </summary>
public sealed record JobResponse(
	Guid Id,
	int JobTypeId,
	Guid UserCreation,
	DateTimeOffset DtCreation,
	int LogLevel,
	string? Options,
	string? MailIfSuccess,
	string? MailIfFailure,
	Guid? RunnerId,
	DateTimeOffset? StartTime,
	DateTimeOffset? EndTime,
	JobResultCode? ResultCode,
	string? ResultMessage);
