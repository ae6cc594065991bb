/*
 * Runs job 1 through a test host and checks its JobResult. On fresh databases the first run
 * succeeds, a read-only query finds zero rows, and a second run reports nothing to migrate. If one
 * connection cannot be reached, the run ends in error.
 */
using Dapper;
using GallaTor.Data;
using GallaTor.Data.SqlServer;
using Lordaren.Core.Data;
using Lordaren.InfraElevage.Process;
using Microsoft.Extensions.DependencyInjection;

namespace Lordaren.Apps.JobRunner.Tests;

public class DbMigrationJobTests
{
	[Fact]
	public async Task Le_job_1_migre_les_bases_neuves_puis_n_a_plus_rien_a_migrer()
	{
		TestDatabases.CreateFresh();
		using var host = TestHost.Build();

		Assert.Equal(new JobResult(JobResultCode.Success, "Le processus de migration des bases de données s'est terminé avec succès."), await host.RunJobAsync(1));
		using (var infra = host.Services.GetRequiredService<IDbStore>().NewSelectOnlyWorker<SqlServerDapperWorker>(LordarenDatabases.InfraElevage))
		{
			// A cross join counts the product of both row counts, so any empty table gives 0 (3 ×
			// 0 = 0).
			Assert.Equal(0, await infra.ExecuteScalarAsync<long>("SELECT count(*) FROM process.JOBS, progs.MAJIC_INSTRUCTIONSQL;"));
		}

		Assert.Equal(new JobResult(JobResultCode.Success, "Aucune migration des bases de données n'a été nécessaire car toutes les bases sont à jour."),
			await host.RunJobAsync(1));
	}

	[Fact]
	public async Task Le_job_1_echoue_si_une_base_ne_repond_pas()
	{
		// The command-line override points the Elevage connection at port 1 on loopback, where
		// this test expects no answer.
		using var host = TestHost.Build("--DatabaseSettings:Elevage=Host=127.0.0.1;Port=1;Username=postgres;Database=ELEVAGE");

		Assert.Equal(new JobResult(JobResultCode.Error, "Le processus de migration des bases de données n'a pas pu aboutir."), await host.RunJobAsync(1));
	}
}
