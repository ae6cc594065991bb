using GallaTor.Domain.Authorization.StrongIds;
using Lordaren.InfraElevage.Process.StrongIds;
using Serilog.Events;

namespace Lordaren.InfraElevage.Process.DataModels;

/// <summary>
/// Vue d'un job, complétée du nom et de la priorité de son type et du login de son demandeur.
/// </summary>
public sealed class JobView
{
	public JobId Id { get; set; }
	public JobTypeId JobTypeId { get; set; }
	public string JobTypeName { get; set; } = string.Empty;
	public int JobTypePriority { get; set; }
	public UserId UserCreation { get; set; }
	public string UserCreationLogin { get; set; } = string.Empty;
	public DateTimeOffset DtCreation { get; set; }
	public LogEventLevel LogLevel { get; set; }
	public string? Options { get; set; }
	public DateTimeOffset? StartTime { get; set; }
}
