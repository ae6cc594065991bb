using Lordaren.InfraElevage.Process;
using Lordaren.InfraElevage.Process.DataModels;
using GallaTor.Domain.Authorization.StrongIds;
using GallaTor.Logging;
using GallaTor.Monitoring;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Lordaren.InfraElevage.JobProcessing;

/// <summary>
/// Classe de base pour les définitions de jobs utilisée par le JobRunner. Elle fournit une implémentation de base pour exécuter un job en gérant les journaux et les exceptions.
/// </summary>
public abstract partial class BaseJobDefinition : BaseMessageLogging, IJobDefinition
{
	/// <summary>
	/// Constructeur de la classe <see cref="BaseJobDefinition"/>.
	/// </summary>
	protected BaseJobDefinition(JobType jobType)
	{
		// The store reads JobType.Id.JtId from an instance as its registration key, so each
		// concrete definition must pass a JobType with its own id.
		JobType = jobType;
	}

	/// <summary>
	/// Le type de job associé à cette définition de job.
	/// </summary>
	public JobType JobType { get; }

	/// <inheritdoc />
	public async Task<JobResult> RunJobAsync(Job job, IServiceScope scope, TickProgress progress, CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(job);
		ArgumentNullException.ThrowIfNull(scope);

		// The logger category is "Job_" plus the job id. SetLogger routes the inherited logging
		// helpers to this per-job logger.
		ILoggerFactory loggerFactory = scope.ServiceProvider.GetRequiredService<ILoggerFactory>();
		ILogger logger = loggerFactory.CreateLogger($"Job_{job.Id}");
		SetLogger(logger);

		// Every exception becomes an Error result instead of propagating, including
		// OperationCanceledException raised by the token.
		try
		{
			return await ProcessJobAsync(scope.ServiceProvider, job.UserCreation, job.Options, progress, cancellationToken);
		}
		catch (JobException ex)
		{
			LogError_JobException(logger, job.Id.JId, ex);
			// The message embeds ex.ToString(), so the stack trace and inner exceptions are stored
			// with the result.
			return new JobResult(JobResultCode.Error, $"Une erreur s'est produite dans l'exécution du job.\nDetails : {ex}");
		}
		catch (Exception ex)
		{
			LogError_UnhandledException(logger, job.Id.JId, ex);
			return new JobResult(JobResultCode.Error, $"Une exception non gérée s'est produite dans l'exécution du job.\nDetails : {ex}");
		}
	}

	/// <summary>
	/// Méthode abstraite qui doit être implémentée par les classes filles pour définir le comportement d'exécution du job.
	/// </summary>
	/// <param name="serviceProvider">Le fournisseur de services pour résoudre les dépendances.</param>
	/// <param name="userId">L'utilisateur qui a créé le job.</param>
	/// <param name="jobOptions">Les options du job sous forme de chaîne de caractères, souvent sérialisées au format JSON, qui peuvent être utilisées pour configurer le comportement du job.</param>
	/// <param name="progress">Le suivi de progression du job.</param>
	/// <param name="cancellationToken">Un jeton d'annulation pour permettre l'annulation de l'exécution du job.</param>
	/// <returns>Une tâche représentant l'exécution du job.</returns>
	protected abstract Task<JobResult> ProcessJobAsync(IServiceProvider serviceProvider, UserId userId, string jobOptions, TickProgress progress, CancellationToken cancellationToken);

	/// <summary>
	/// LoggerMessage methods are source-generated, which is why the class is partial.
	/// </summary>
	[LoggerMessage(Level = LogLevel.Error, Message = "Une erreur s'est produite dans l'exécution du job '{jId}'.")]
	private static partial void LogError_JobException(ILogger logger, Guid jId, JobException ex);

	[LoggerMessage(Level = LogLevel.Error, Message = "Une exception non gérée s'est produite dans l'exécution du job '{jId}'.")]
	private static partial void LogError_UnhandledException(ILogger logger, Guid jId, Exception ex);
}
