/*
 * Tests job 2, which deletes old jobs together with their log files. The first test inserts four
 * type-2 jobs created 41 days ago with different end times. It writes a log for each job, plus an
 * orphan log and a file whose name holds no GUID. It then runs job 2 with option "30" and checks
 * which jobs and files remain. The second test checks the Failed results for options that are not
 * a positive number of days.
 */
using GallaTor.Data;
using GallaTor.Data.SqlServer;
using Lordaren.Core.Data;
using Lordaren.InfraElevage.Process;
using Lordaren.InfraElevage.Process.StrongIds;
using Microsoft.Extensions.DependencyInjection;

namespace Lordaren.Apps.JobRunner.Tests;

public class OldJobsCleanupTests
{
	[Fact]
	public async Task Le_job_2_supprime_les_jobs_anciens_leurs_logs_et_les_logs_orphelins()
	{
		TestDatabases.CreateFresh();
		string logs = Directory.CreateTempSubdirectory("jobrunner-logs-").FullName;
		using var host = TestHost.Build($"--JobRunnerSettings:LogsDirectory={logs}");
		Assert.Equal(JobResultCode.Success, (await host.RunJobAsync(1)).Code);
		Guid[] ids = [Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid()];
		using (var infra = host.Services.GetRequiredService<IDbStore>().NewWorker<SqlServerDapperWorker>(LordarenDatabases.InfraElevage))
		{
			await infra.ExecuteAsync("""
				INSERT INTO process.JOBS (Id, JobTypeId, UserCreation, DtCreation, LogLevel, StartTime, EndTime)
				SELECT i, 2, i, now() - interval '41 days', 2, now() - interval '41 days', now() - f * interval '1 day'
				FROM unnest(@Ids, @Fins) AS t(i, f);
				""", new { Ids = ids, Fins = new int?[] { 40, 40, 1, null } });
		}
		string orphelin = $"Job_{Guid.NewGuid()}.log";
		foreach (string name in ids.Select(i => $"Job_{i}.log").Append(orphelin).Append("Job_notaguid.log"))
			await File.WriteAllTextAsync(Path.Combine(logs, name), "log");

		Assert.Equal(new JobResult(JobResultCode.Success, "Le processus de nettoyage des anciens jobs s'est terminé avec succès."), await host.RunJobAsync(2, "30"));

		var repo = host.Services.CreateScope().ServiceProvider.GetRequiredService<Lordaren.InfraElevage.Process.Repositories.IJobsRepository>();
		bool[] restants = await Task.WhenAll(ids.Select(async i => await repo.GetByIdAsync(new JobId(i)) is not null));
		// With a 30-day limit, the two jobs that ended 40 days ago are deleted, while the job that
		// ended a day ago and the job with no end time remain.
		Assert.Equal([false, false, true, true], restants);
		// The deleted jobs' logs go with them, as does the orphan log whose GUID matches no job.
		// Job_notaguid.log stays. Ordinal ordering makes the comparison independent of the order
		// in which the directory is listed.
		Assert.Equal(new[] { $"Job_{ids[2]}.log", $"Job_{ids[3]}.log", "Job_notaguid.log" }.Order(StringComparer.Ordinal),
			Directory.GetFiles(logs).Select(Path.GetFileName).Order(StringComparer.Ordinal));
	}

	[Fact]
	public async Task Le_job_2_refuse_une_option_qui_n_est_pas_un_nombre_de_jours_positif()
	{
		using var host = TestHost.Build();

		Assert.Equal(new JobResult(JobResultCode.Failed, "Le processus de nettoyage des anciens jobs n'a pas pu se faire car la valeur de l'option "
			+ "du job 'abc' n'a pas pu être convertie en un nombre de jours."), await host.RunJobAsync(2, "abc"));
		// "0" and "-3" are integers, so they pass parsing and fail on the positivity rule instead,
		// with a different message from "abc".
		foreach (string option in new[] { "0", "-3" })
		{
			Assert.Equal(new JobResult(JobResultCode.Failed, "Le processus de nettoyage des anciens jobs n'a pas pu se faire car le nombre de jours "
				+ $"({option}) n'est pas un entier supérieur strict à 0."), await host.RunJobAsync(2, option));
		}
	}
}
