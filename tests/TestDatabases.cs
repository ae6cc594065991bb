using System.Diagnostics;
using Microsoft.Extensions.Configuration;

namespace Lordaren.Apps.JobRunner.Tests;

/// <summary>
/// Les bases des tests : celles de appsettings.json préfixées par TEST_, pour ne pas toucher aux bases de l'utilisateur.
/// </summary>
internal static class TestDatabases
{
	/// <summary>
	/// Les arguments qui dirigent l'hôte vers les bases de test.
	/// </summary>
	public static string[] Args { get; } = new ConfigurationBuilder()
		.AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json")).Build()
		.GetSection("DatabaseSettings").GetChildren()
		.Select(s => $"--DatabaseSettings:{s.Key}={s.Value!.Replace("Database=", "Database=TEST_", StringComparison.Ordinal)}")
		.ToArray();

	/// <summary>
	/// Démarre PostgreSQL si besoin et recrée les bases de test vides (stubs/db/start.sh TEST_).
	/// </summary>
	public static void CreateFresh()
	{
		var root = new DirectoryInfo(AppContext.BaseDirectory);
		// This walks up from the output folder. If no parent holds the script, root becomes null
		// and the loop throws NullReferenceException.
		while (!File.Exists(Path.Combine(root.FullName, "stubs/db/start.sh")))
		{
			root = root.Parent!;
		}
		using var script = Process.Start("bash", [Path.Combine(root.FullName, "stubs/db/start.sh"), "TEST_"]);
		script.WaitForExit();
		// A failed script stops the test before it uses half-made databases.
		Assert.Equal(0, script.ExitCode);
		Npgsql.NpgsqlConnection.ClearAllPools(); // les connexions gardées vers les bases recréées sont coupées
	}
}
