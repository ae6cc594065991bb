// Stand-in de l'API back-end de Lordaren : les routes que construit LordarenApiCallBuilder, avec les types de jobs
// et les jobs en mémoire. La connexion est vérifiée contre l'utilisateur système configuré (section SystemUser de backend.json) et
// renvoie un jeton bearer exigé par les autres routes ; les erreurs sont des problem+json.
using System.Collections.Concurrent;

namespace Lordaren.Backend.StandIn;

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
		var jobs = new ConcurrentDictionary<Guid, StoredJob>();
		var gate = new object();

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

		api.MapPost("/process/jobs", (JobBody body, HttpContext context) =>
		{
			if (!jobTypes.ContainsKey(body.JobTypeId))
				return Results.Problem(title: "Type de job inconnu.", detail: $"Le type de job {body.JobTypeId} n'existe pas.", statusCode: 400, instance: context.Request.Path);
			var job = new StoredJob
			{
				Id = Guid.NewGuid(),
				JobTypeId = body.JobTypeId,
				UserCreation = tokens[context.Request.Headers.Authorization.ToString()[7..]],
				DtCreation = DateTimeOffset.Now,
				LogLevel = body.LogLevel,
				Options = body.Options,
				MailIfSuccess = body.MailIfSuccess,
				MailIfFailure = body.MailIfFailure,
			};
			jobs[job.Id] = job;
			return Results.Ok(job);
		});

		api.MapGet("/process/jobs", (string status, DateTime from) => jobs.Values
			.Where(j => j.DtCreation >= from && status switch
			{
				"NotStarted" => j.StartTime is null,
				"Started" => j.StartTime is not null && j.EndTime is null,
				_ => j.EndTime is not null,
			})
			.OrderBy(j => jobTypes[j.JobTypeId].Priority).ThenBy(j => j.DtCreation));

		api.MapGet("/process/jobs/stale", (Guid runnerId) =>
			jobs.Values.Where(j => j.StartTime is not null && j.EndTime is null && j.RunnerId != runnerId).OrderBy(j => j.DtCreation));

		api.MapPost("/process/jobs/{id:guid}/start", (Guid id, Guid runnerId, HttpContext context) =>
		{
			lock (gate)
			{
				if (!jobs.TryGetValue(id, out var job))
					return NotFound(id, context);
				if (job.StartTime is not null)
					return Results.Problem(title: "Job déjà démarré.", detail: $"Le job {id} a été démarré le {job.StartTime}.", statusCode: 409, instance: context.Request.Path);
				job.RunnerId = runnerId;
				job.StartTime = DateTimeOffset.Now;
				return Results.Ok(job);
			}
		});

		api.MapGet("/process/jobs/{id:guid}/view", (Guid id, HttpContext context) =>
		{
			if (!jobs.TryGetValue(id, out var job))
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

		api.MapPost("/process/jobs/{id:guid}/finish", (Guid id, FinishBody body, HttpContext context) =>
		{
			if (!jobs.TryGetValue(id, out var job))
				return NotFound(id, context);
			job.EndTime = DateTimeOffset.Now;
			job.ResultCode = body.JobResultCode;
			job.ResultMessage = body.ResultMessage;
			return Results.Ok(job);
		});

		return app;
	}

	private static IResult NotFound(Guid id, HttpContext context) =>
		Results.Problem(title: "Job introuvable.", detail: $"Le job {id} n'existe pas.", statusCode: 404, instance: context.Request.Path);
}
