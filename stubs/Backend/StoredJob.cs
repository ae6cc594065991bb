// Stand-in de l'API back-end de Lordaren : une ligne de process.JOBS, sérialisée telle que l'API la renvoie.
namespace Lordaren.Backend.StandIn;

public sealed class StoredJob
{
	public Guid Id { get; init; }
	public int JobTypeId { get; init; }
	public Guid UserCreation { get; init; }
	public DateTime DtCreation { get; init; }
	public int LogLevel { get; init; }
	public string? Options { get; init; }
	public string? MailIfSuccess { get; init; }
	public string? MailIfFailure { get; init; }
	public Guid? RunnerId { get; init; }
	public DateTime? StartTime { get; init; }
	public DateTime? EndTime { get; init; }
	public int? ResultCode { get; init; }
	public string? ResultMessage { get; init; }
}
