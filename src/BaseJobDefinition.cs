using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using GallaTor.Extensions;
using Lordaren.InfraElevage.Process;
using Lordaren.InfraElevage.Process.Entities;

namespace Lordaren.JobProcessing
{
	/// <summary>
	///   Représente la définition abstraite d'un job.
	/// </summary>
	public abstract class BaseJobDefinition : IJobDefinition
	{
		private readonly JobType _jobType;

		/// <summary>
		///   Code pour identifier le type de job ainsi que ses principales caractéristiques (Priorité, capacité, ...).
		/// </summary>
		public JobType JobType => _jobType;

		/// <summary>
		///   Execute le job.
		/// </summary>
		/// <remarks>
		///   DANS CETTE METHODE, LES EXCEPTIONS NE SONT PAS INTERCEPTEES! Le gestionnaire des jobs en cours d'execution
		///   intercepte toutes les exceptions
		///   et marque le job en erreur. C'est à l'implementeur d'intercepter les erreurs qu'il souhaite gerer et de definir les JobResult.
		/// </remarks>
		/// <returns>Résultat du job appelant.</returns>
		protected abstract Task<JobResult> ProcessJobAsync(
			IServiceProvider serviceProvider,
			GallaTor.Domain.Authorization.StrongIds.UserId userId,
			string? jobOptions,
			ILogger logger,
			CancellationToken cancellationToken);

		/// <summary>
		///   Initialise l'instance avec le type de job passé en paramètre.
		/// </summary>
		/// <param name="jobType">Type du job ainsi que ses principales caractéristiques (Priorité, capacité, ...).</param>
		protected BaseJobDefinition(JobType jobType)
		{
			_jobType = jobType;
		}

		/// <summary>
		///   Demande l'execution du job.
		/// </summary>
		/// <param name="job">Description du job à executer.</param>
		/// <param name="scope">Scope de création relatif à ce job (nécessaire pour DbContext).</param>
		/// <remarks>
		///   NE PAS appeler la méthode ProcessJobAsync().
		///   DANS CETTE METHODE, LES EXCEPTIONS SONT INTERCEPTEES ET TRANSFORMEES EN JOBRESULT. C'est l'implementeur
		///   d'intercepter les erreurs
		///   qu'il souhaite gerer et de definir les JobResult.
		/// </remarks>
		/// <returns>Résultat du job appelant.</returns>
		public async Task<JobResult> RunJobAsync(Job job, IServiceScope scope, CancellationToken cancellationToken)
		{
			// The null checks sit outside the try block, so a missing job or scope throws to the
			// caller instead of becoming a JobResult.
			ArgumentNullException.ThrowIfNull(job);
			ArgumentNullException.ThrowIfNull(scope);

			var loggerFactory = scope.ServiceProvider.GetRequiredService<ILoggerFactory>();

			// The logger category carries the job id, so job 42 logs under "Job_42" and each run's
			// entries can be filtered apart.
			var logger = loggerFactory.CreateLogger($"Job_{job.Id}");

			// No exception from ProcessJobAsync escapes, including OperationCanceledException:
			// every failure becomes a returned JobResult.
			try
			{
				// Appel polymorphique de la méthode ProcessJobAsync().
				var jobResult = await ProcessJobAsync(scope.ServiceProvider, job.UserCreation, job.Options, logger, cancellationToken);

				return jobResult;
			}
			catch (JobException ex)
			{
				logger.LogError(ex, "Une erreur s'est produite dans l'exécution du job '{JobId}'.", job.Id);
				// Both catch branches return the same JobCorrelationError code; only the log and
				// message text tell a JobException from any other exception. The message embeds
				// ex.ToString(), stack trace included.
				return new JobResult(JobResultCode.JobCorrelationError, $"Une erreur s'est produite dans l'exécution du job.\nDetails : {ex}");
			}
			catch (Exception ex)
			{
				logger.LogError(ex, "Une exception non gérée s'est produite dans l'exécution du job '{JobId}'.", job.Id);
				return new JobResult(JobResultCode.JobCorrelationError, $"Une exception non gérée s'est produite dans l'exécution du job.\nDetails : {ex}");
			}
		}
	}
}
