// Stand-in de l'API back-end de Lordaren : un job en mémoire, sérialisé tel que l'API le renvoie.
namespace Lordaren.Backend.StandIn;

public sealed class StoredJob
{
	public Guid Id { get; init; }
	public int JobTypeId { get; init; }
	public Guid UserCreation { get; init; }
	public DateTimeOffset DtCreation { get; init; }
	public int LogLevel { get; init; }
	public string? Options { get; init; }
	public string? MailIfSuccess { get; init; }
	public string? MailIfFailure { get; init; }
	public Guid? RunnerId { get; set; }
	public DateTimeOffset? StartTime { get; set; }
	public DateTimeOffset? EndTime { get; set; }
	public int? ResultCode { get; set; }
	public string? ResultMessage { get; set; }
}
