using Dapper;
using GallaTor.Data;
using GallaTor.Data.SqlServer;
using GallaTor.Monitoring;
using Lordaren.Core.Data;
using Lordaren.InfraElevage.JobProcessing;
using Lordaren.InfraElevage.Process;
using Lordaren.InfraElevage.Process.DataModels;
using Lordaren.InfraElevage.Process.StrongIds;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Lordaren.Apps.JobRunner.Tests;

public class DbMigrationJobTests
{
	[Fact]
	public async Task Le_job_1_migre_les_bases_neuves_puis_n_a_plus_rien_a_migrer()
	{
		TestDatabases.CreateFresh();
		using var host = TestHost.Build();

		Assert.Equal(new JobResult(JobResultCode.Success, "Le processus de migration des bases de données s'est terminé avec succès."), await RunJob1Async(host));
		using (var infra = host.Services.GetRequiredService<IDbStore>().NewSelectOnlyWorker<SqlServerDapperWorker>(LordarenDatabases.InfraElevage))
		{
			Assert.Equal(0, await infra.ExecuteScalarAsync<long>("SELECT count(*) FROM process.JOBS, progs.MAJIC_INSTRUCTIONSQL;"));
		}

		Assert.Equal(new JobResult(JobResultCode.Success, "Aucune migration des bases de données n'a été nécessaire car toutes les bases sont à jour."),
			await RunJob1Async(host));
	}

	[Fact]
	public async Task Le_job_1_echoue_si_une_base_ne_repond_pas()
	{
		using var host = TestHost.Build("--DatabaseSettings:Elevage=Host=127.0.0.1;Port=1;Username=postgres;Database=ELEVAGE");

		Assert.Equal(new JobResult(JobResultCode.Error, "Le processus de migration des bases de données n'a pas pu aboutir."), await RunJob1Async(host));
	}

	private static async Task<JobResult> RunJob1Async(IHost host)
	{
		using var scope = host.Services.CreateScope();
		var job = new Job { Id = new JobId(Guid.NewGuid()), JobTypeId = new JobTypeId(1) };
		return await host.Services.GetRequiredService<IJobDefinitionsStore>().InstanciateJobDefinition(1).RunJobAsync(job, scope, new TickProgress(), CancellationToken.None);
	}
}
