/*
 * Reads, lists and deletes rows of process.JOBS in the InfraElevage database. Both reads share one
 * SELECT and one mapping helper, which fills only the id, type, options, times and result. The
 * creator, creation date, log level, mail addresses and runner keep their defaults.
 */
using GallaTor.Data;
using GallaTor.Data.SqlServer;
using Lordaren.Core.Data;
using Lordaren.InfraElevage.Process.DataModels;
using Lordaren.InfraElevage.Process.StrongIds;

namespace Lordaren.InfraElevage.Process.Repositories;

/// <summary>
/// Dépôt des jobs (table <c>process.JOBS</c> de la base INFRA_ELEVAGE).
/// </summary>
public sealed class JobsRepository(IDbStore dbStore) : IJobsRepository
{
	private const string Select = "SELECT Id, JobTypeId, Options, StartTime, EndTime, ResultCode, ResultMessage FROM process.JOBS";

	/// <inheritdoc />
	public Task<IReadOnlyCollection<Job>> GetAllFinishedJobsAsync(DateTime finishedBefore, CancellationToken cancellationToken = default) =>
		QueryAsync($"{Select} WHERE EndTime < @FinishedBefore;", new { FinishedBefore = finishedBefore.ToUniversalTime() }, cancellationToken);

	/// <inheritdoc />
	public async Task<Job?> GetByIdAsync(JobId id, CancellationToken cancellationToken = default) =>
		(await QueryAsync($"{Select} WHERE Id = @JId;", new { id.JId }, cancellationToken)).SingleOrDefault();

	/// <inheritdoc />
	public async Task<bool> DeleteAsync(JobId id, CancellationToken cancellationToken = default)
	{
		using var dbInfra = dbStore.NewWorker<SqlServerDapperWorker>(LordarenDatabases.InfraElevage);
		// Returns true only when exactly one row was deleted, so an unknown id gives false.
		return await dbInfra.ExecuteAsync("DELETE FROM process.JOBS WHERE Id = @JId;", new { id.JId }, cancellationToken: cancellationToken) == 1;
	}

	/// <summary>
	/// GetAllFinishedJobsAsync uses this helper with the cutoff converted to UTC, and rows whose
	/// EndTime is NULL never match its &lt; comparison. GetByIdAsync uses it too and throws if two
	/// rows share an id.
	/// </summary>
	private async Task<IReadOnlyCollection<Job>> QueryAsync(string sql, object param, CancellationToken cancellationToken)
	{
		using var dbInfra = dbStore.NewSelectOnlyWorker<SqlServerDapperWorker>(LordarenDatabases.InfraElevage);
		// Start and end times are read as DateTime and converted implicitly to DateTimeOffset,
		// which takes the offset from the DateTime's Kind. ResultCode is cast from the stored
		// integer.
		var lignes = await dbInfra.QueryAsync<(Guid Id, int JobTypeId, string? Options, DateTime? StartTime, DateTime? EndTime, int? ResultCode, string? ResultMessage)>(
			sql, param, cancellationToken);

		return [.. lignes.Select(l => new Job
		{
			Id = new(l.Id),
			JobTypeId = new(l.JobTypeId),
			Options = l.Options,
			StartTime = l.StartTime,
			EndTime = l.EndTime,
			ResultCode = (JobResultCode?)l.ResultCode,
			ResultMessage = l.ResultMessage,
		})];
	}
}
