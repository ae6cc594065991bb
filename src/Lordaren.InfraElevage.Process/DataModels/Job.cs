/*
 * Holds one job's request (type, creator, creation time, log level, options, mail addresses) and
 * its run data (runner, start and end times, result code and message). The run fields are
 * nullable.
 */
using GallaTor.Domain.Authorization.StrongIds;
using Lordaren.InfraElevage.Process.StrongIds;
using Serilog.Events;

namespace Lordaren.InfraElevage.Process.DataModels;

/// <summary>
/// Un job : sa demande, son exécution et son résultat.
/// </summary>
public sealed class Job
{
	public JobId Id { get; set; }
	public JobTypeId JobTypeId { get; set; }
	public UserId UserCreation { get; set; }
	public DateTimeOffset DtCreation { get; set; }
	public LogEventLevel LogLevel { get; set; }
	public string? Options { get; set; }
	public string? MailIfSuccess { get; set; }
	public string? MailIfFailure { get; set; }
	public JobRunnerId? RunnerId { get; set; }
	public DateTimeOffset? StartTime { get; set; }
	public DateTimeOffset? EndTime { get; set; }
	public JobResultCode? ResultCode { get; set; }
	public string? ResultMessage { get; set; }
}
