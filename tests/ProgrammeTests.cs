/*
 * Runs the JobRunner end to end against a backend server started in process on a fixed local port.
 * It logs in, queues a type-2 job whose option cannot be parsed, and waits for the runner to pick
 * the job up and finish it. It then checks the result returned by the API and the job's log file.
 * Both waits are capped polling loops.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Lordaren.Backend.StandIn;
using Microsoft.Extensions.Hosting;

namespace Lordaren.Apps.JobRunner.Tests;

public class ProgrammeTests
{
	[Fact]
	public async Task Un_job_mis_en_file_est_demarre_execute_termine_et_journalise()
	{
		const string Url = "http://127.0.0.1:5181";
		string logs = Directory.CreateTempSubdirectory("jobrunner-logs-").FullName;
		TestDatabases.CreateFresh();
		await using var backend = BackendServer.Build(["--urls", Url, "--ConnectionStrings:InfraElevage=Host=127.0.0.1;Port=5432;Username=postgres;Database=TEST_INFRA_ELEVAGE"]);
		await backend.StartAsync();
		using var runner = TestHost.Build($"--HttpClients:0:BaseUri={Url}", $"--JobRunnerSettings:LogsDirectory={logs}",
			"--JobRunnerSettings:NbSecondsBeforeNewJobSearch=1");
		await runner.StartAsync();

		using var client = new HttpClient { BaseAddress = new Uri(Url + "/api/") };
		var login = await client.PostAsJsonAsync("auth/login", new { application = "test", login = "SYS_JOBRUNNER", password = "jobrunner" });
		string token = (await login.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("token").GetString()!;
		client.DefaultRequestHeaders.Authorization = new("Bearer", token);
		HttpResponseMessage created = new(System.Net.HttpStatusCode.NotFound);
		// created starts as NotFound, so at least one POST is made. The cap of 100 attempts, 100
		// ms apart, allows roughly ten seconds.
		for (int i = 0; i < 100 && !created.IsSuccessStatusCode; i++) // le type 2 existe une fois que le JobRunner a publié ses types
		{
			await Task.Delay(100);
			created = await client.PostAsJsonAsync("process/jobs", new { jobTypeId = 2, logLevel = 2, options = "abc" });
		}
		string id = (await created.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetString()!;

		JsonElement job = default;
		// The finished list is polled every 500 ms, up to 60 times. job keeps its default value,
		// whose ValueKind is Undefined, until the queued ID appears.
		for (int i = 0; i < 60 && job.ValueKind == JsonValueKind.Undefined; i++)
		{
			await Task.Delay(500);
			var finished = await client.GetFromJsonAsync<JsonElement[]>("process/jobs?status=Finished&from=2024-03-01");
			job = finished!.FirstOrDefault(j => j.GetProperty("id").GetString() == id);
		}
		await runner.StopAsync();

		Assert.Equal(4, job.GetProperty("resultCode").GetInt32());
		Assert.Contains("'abc' n'a pas pu être convertie en un nombre de jours", job.GetProperty("resultMessage").GetString());
		string log = await File.ReadAllTextAsync(Path.Combine(logs, $"Job_{id}.log"));
		// (?s) lets .* span line breaks, so the pattern checks that the header, the start line,
		// the error, the end banner and the result code appear in that order.
		Assert.Matches(@"(?s)Identifiant du job    : " + id + ".*Démarrage du job.*n'a pas pu être convertie.*FIN DE TRAITEMENT DU JOB.*Code résultat         : Failed", log);
	}
}
