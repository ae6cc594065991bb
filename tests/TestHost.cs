using GallaTor.Hosting;
using GallaTor.Monitoring;
using Lordaren.Apps.JobRunner.Startup;
using Lordaren.InfraElevage.JobProcessing;
using Lordaren.InfraElevage.Process;
using Lordaren.InfraElevage.Process.DataModels;
using Lordaren.InfraElevage.Process.StrongIds;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;

namespace Lordaren.Apps.JobRunner.Tests;

/// <summary>
/// L'hôte du JobRunner construit comme le fait Program.cs, sans le démarrer, sur les bases de test (<see cref="TestDatabases"/>).
/// </summary>
internal static class TestHost
{
	public static IHost Build(params string[] args)
	{
		var builder = new LoggedHostApplicationBuilder([.. TestDatabases.Args, .. args], lc => lc.WriteTo.Console());
		builder.RegisterServicesForJobRunner();
		return builder.Build().ConfigureJobRunner();
	}

	/// <summary>
	/// Exécute un job par le store des définitions de jobs, comme le fait le Programme.
	/// </summary>
	public static async Task<JobResult> RunJobAsync(this IHost host, int jobTypeId, string? options = null)
	{
		// The scope is disposed only after the awaited job finishes, so scoped services stay alive
		// for the whole run.
		using var scope = host.Services.CreateScope();
		// A new Guid gives every run its own job id.
		var job = new Job { Id = new JobId(Guid.NewGuid()), JobTypeId = new JobTypeId(jobTypeId), Options = options };
		// Passing CancellationToken.None means the test cannot cancel the job midway.
		return await host.Services.GetRequiredService<IJobDefinitionsStore>().InstanciateJobDefinition(jobTypeId).RunJobAsync(job, scope, new TickProgress(), CancellationToken.None);
	}
}
