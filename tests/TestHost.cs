using GallaTor.Hosting;
using Lordaren.Apps.JobRunner.Startup;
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
}
