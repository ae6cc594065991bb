// Stand-in de l'API back-end de Lordaren : les routes que construit LordarenApiCallBuilder, avec les types de jobs
// en mémoire et les jobs dans la table process.JOBS de la base INFRA_ELEVAGE (ConnectionStrings:InfraElevage de backend.json).
// La connexion est vérifiée contre l'utilisateur système configuré (section SystemUser de backend.json) et
// renvoie un jeton bearer exigé par les autres routes ; les erreurs sont des problem+json.
using System.Collections.Concurrent;
using Dapper;
using Npgsql;

namespace Lordaren.Backend.StandIn;

/// <summary>
/// Any status other than NotStarted or Started is filtered as finished. Issued tokens never expire.
/// Every token maps to one user id, which is made anew at each start. A job's view always gives the
/// configured login as its creator. Starting a job updates the row only while StartTime is null, so
/// a second start returns 409, or 404 if the id is unknown. Finishing a job sets EndTime even if
/// the job was never started.
/// </summary>
public static class BackendServer
{
	public static WebApplication Build(string[] args)
	{
		var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
		builder.Configuration.AddJsonFile("backend.json").AddCommandLine(args);
		builder.Services.AddProblemDetails();
		var app = builder.Build();

		string login = app.Configuration["SystemUser:Login"]!;
		string password = app.Configuration["SystemUser:Password"]!;
		var userId = Guid.NewGuid();
		var tokens = new ConcurrentDictionary<string, Guid>();
		var jobTypes = new ConcurrentDictionary<int, StoredJobType>();
		var db = NpgsqlDataSource.Create(app.Configuration.GetConnectionString("InfraElevage")!);

		app.UseExceptionHandler();
		app.UseStatusCodePages();
		app.Use(async (context, next) =>
		{
			string auth = context.Request.Headers.Authorization.ToString();
			if (context.Request.Path.StartsWithSegments("/api/auth") || (auth.StartsWith("Bearer ", StringComparison.Ordinal) && tokens.ContainsKey(auth[7..])))
			{
				await next();
				return;
			}
			await Results.Problem(title: "Authentification requise.", statusCode: 401, instance: context.Request.Path).ExecuteAsync(context);
		});

		var api = app.MapGroup("/api");
		api.MapPost("/auth/login", (LoginBody body, HttpContext context) =>
		{
			if (body.Login != login || body.Password != password)
				return Results.Problem(title: "Identifiants invalides.", detail: $"La connexion de '{body.Login}' ({body.Application}) est refusée.", statusCode: 401, instance: context.Request.Path);
			string token = Convert.ToHexString(Guid.NewGuid().ToByteArray());
			tokens[token] = userId;
			return Results.Ok(new { token });
		});

		api.MapPut("/process/job-types/{id:int}", (int id, JobTypeBody body) =>
			Results.Ok(jobTypes[id] = new StoredJobType(id, body.Priority, body.Name, body.Description)));

		api.MapPost("/process/jobs", async (JobBody body, HttpContext context) =>
		{
			if (!jobTypes.ContainsKey(body.JobTypeId))
				return Results.Problem(title: "Type de job inconnu.", detail: $"Le type de job {body.JobTypeId} n'existe pas.", statusCode: 400, instance: context.Request.Path);
			var job = new StoredJob
			{
				Id = Guid.NewGuid(),
				JobTypeId = body.JobTypeId,
				UserCreation = tokens[context.Request.Headers.Authorization.ToString()[7..]],
				LogLevel = body.LogLevel,
				Options = body.Options,
				MailIfSuccess = body.MailIfSuccess,
				MailIfFailure = body.MailIfFailure,
			};
			await using var connection = db.CreateConnection();
			return Results.Ok(await connection.QuerySingleAsync<StoredJob>("""
				INSERT INTO process.JOBS (Id, JobTypeId, UserCreation, DtCreation, LogLevel, Options, MailIfSuccess, MailIfFailure)
				VALUES (@Id, @JobTypeId, @UserCreation, now(), @LogLevel, @Options, @MailIfSuccess, @MailIfFailure) RETURNING *;
				""", job));
		});

		api.MapGet("/process/jobs", async (string status, DateTime from) =>
		{
			string filter = status switch
			{
				"NotStarted" => "StartTime IS NULL",
				"Started" => "StartTime IS NOT NULL AND EndTime IS NULL",
				_ => "EndTime IS NOT NULL",
			};
			await using var connection = db.CreateConnection();
			return (await connection.QueryAsync<StoredJob>($"SELECT * FROM process.JOBS WHERE DtCreation >= @from AND {filter};", new { from }))
				.OrderBy(j => jobTypes[j.JobTypeId].Priority).ThenBy(j => j.DtCreation);
		});

		api.MapGet("/process/jobs/stale", async (Guid runnerId) =>
		{
			await using var connection = db.CreateConnection();
			return await connection.QueryAsync<StoredJob>(
				"SELECT * FROM process.JOBS WHERE StartTime IS NOT NULL AND EndTime IS NULL AND RunnerId <> @runnerId ORDER BY DtCreation;", new { runnerId });
		});

		api.MapPost("/process/jobs/{id:guid}/start", async (Guid id, Guid runnerId, HttpContext context) =>
		{
			await using var connection = db.CreateConnection();
			var job = await connection.QuerySingleOrDefaultAsync<StoredJob>(
				"UPDATE process.JOBS SET RunnerId = @runnerId, StartTime = now() WHERE Id = @id AND StartTime IS NULL RETURNING *;", new { id, runnerId });
			if (job is not null)
				return Results.Ok(job);
			job = await connection.QuerySingleOrDefaultAsync<StoredJob>("SELECT * FROM process.JOBS WHERE Id = @id;", new { id });
			if (job is null)
				return NotFound(id, context);
			return Results.Problem(title: "Job déjà démarré.", detail: $"Le job {id} a été démarré le {job.StartTime}.", statusCode: 409, instance: context.Request.Path);
		});

		api.MapGet("/process/jobs/{id:guid}/view", async (Guid id, HttpContext context) =>
		{
			await using var connection = db.CreateConnection();
			var job = await connection.QuerySingleOrDefaultAsync<StoredJob>("SELECT * FROM process.JOBS WHERE Id = @id;", new { id });
			if (job is null)
				return NotFound(id, context);
			var type = jobTypes[job.JobTypeId];
			return Results.Ok(new
			{
				job.Id,
				job.JobTypeId,
				JobTypeName = type.Name,
				JobTypePriority = type.Priority,
				job.UserCreation,
				UserCreationLogin = login,
				job.DtCreation,
				job.LogLevel,
				job.Options,
				job.StartTime,
			});
		});

		api.MapPost("/process/jobs/{id:guid}/finish", async (Guid id, FinishBody body, HttpContext context) =>
		{
			await using var connection = db.CreateConnection();
			var job = await connection.QuerySingleOrDefaultAsync<StoredJob>(
				"UPDATE process.JOBS SET EndTime = now(), ResultCode = @JobResultCode, ResultMessage = @ResultMessage WHERE Id = @id RETURNING *;",
				new { id, body.JobResultCode, body.ResultMessage });
			if (job is null)
				return NotFound(id, context);
			return Results.Ok(job);
		});

		return app;
	}

	private static IResult NotFound(Guid id, HttpContext context) =>
		Results.Problem(title: "Job introuvable.", detail: $"Le job {id} n'existe pas.", statusCode: 404, instance: context.Request.Path);
}
