/*
 * Deletes finished jobs older than a given number of days along with their log files, then removes
 * log files whose job no longer exists. The constructor resolves the jobs repository and the file
 * system, and builds the logs directory from the configured path relative to the application base
 * directory. NettoyerAnciensJobs runs two steps in order: each old job goes through CleanupJob,
 * which deletes the database row and then its Job_{guid}.log file through DeleteLog; then each
 * Job_*.log file goes through CleanupStaleLogFiles. The three counters are only incremented and
 * never reset, so a second call on the same instance reports cumulative totals.
 */
using System.Globalization;
using Lordaren.InfraElevage.Process.Repositories;
using Lordaren.InfraElevage.Process.StrongIds;
using Lordaren.Apps.JobRunner.Startup;
using GallaTor.Logging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.IO.Abstractions;
using Lordaren.InfraElevage.Process;
using Microsoft.Extensions.Options;

namespace Lordaren.InfraElevage.JobProcessing;

/// <summary>
/// Cleaner des jobs terminés trop vieux
/// </summary>
public sealed class OldJobsCleaner : BaseMessageLogging
{
	private readonly IJobsRepository _jobRepo;
	private readonly IFileSystem _fileSystem;
	private readonly IDirectoryInfo _logsDir;

	private int _nbJobsRemoved;
	private int _nbJobLogsRemoved;
	private int _nbStaleLogsRemoved;

	/// <summary>
	/// Constructeur de <see cref="OldJobsCleaner"/>
	/// </summary>
	/// <param name="serviceProvider">Le service provider nécessaire pour récupérer les dépendances nécessaire au fonctionnement du cleaner</param>
	/// <param name="logger">Le logger à utiliser pour les traces</param>
	public OldJobsCleaner(IServiceProvider serviceProvider, ILogger logger) : base(logger)
	{
		ArgumentNullException.ThrowIfNull(serviceProvider);

		_jobRepo = serviceProvider.GetRequiredService<IJobsRepository>();
		_fileSystem = serviceProvider.GetRequiredService<IFileSystem>();

		// Forward slashes in the setting become the platform separator. If the setting is a rooted
		// path, Path.Combine discards the base directory and uses the setting alone.
		string logDirSetting = serviceProvider.GetRequiredService<IOptions<JobRunnerSettings>>().Value.LogsDirectory.Replace('/', _fileSystem.Path.DirectorySeparatorChar);
		var baseDir = AppDomain.CurrentDomain.BaseDirectory;
		string path = _fileSystem.Path.Combine(baseDir, logDirSetting);
		_logsDir = _fileSystem.DirectoryInfo.New(path);
	}

	/// <summary>
	/// Efface les jobs terminés depuis plus de N jours.
	/// </summary>
	/// <param name="nbJours">Nombre de jours d'ancienneté minimum pour les jobs à effacer.</param>
	/// <param name="cancellationToken">Jeton d'annulation.</param>
	public async Task<bool> NettoyerAnciensJobs(int nbJours, CancellationToken cancellationToken)
	{
		// Zero or a negative value is rejected before any deletion, and the method returns false.
		if (nbJours <= 0)
		{
			Logger?.LogError("Le nombre de jours ({NbJours}) doit être une valeur entière positive supérieure à 0.", nbJours);
			return false;
		}

		// The cutoff is computed in local time; with nbJours = 30, jobs finished more than 30 days
		// before now are selected.
		DateTime dtRech = DateTime.Now.AddDays(nbJours * -1);
		Logger?.LogInformation("Etape 1 - Suppression des jobs terminés depuis plus de {NbJours} jours, soit avant le {DtRech}.", nbJours, dtRech.ToString(CultureInfo.CurrentCulture));

		IReadOnlyCollection<InfraElevage.Process.DataModels.Job> oldJobs = await _jobRepo.GetAllFinishedJobsAsync(dtRech, cancellationToken);

		if (oldJobs is not null && oldJobs.Count > 0)
		{
			Logger?.LogInformation("Recherche d'anciens jobs : {Count} anciens jobs trouvés.", oldJobs.Count);

			foreach (InfraElevage.Process.DataModels.Job oldJob in oldJobs)
			{
				// The first job that cannot be deleted stops the run and returns false, which also
				// skips step 2. Jobs already deleted in this loop stay deleted.
				if (!await CleanupJob(oldJob, cancellationToken))
				{
					Logger?.LogError("Une erreur s'est produite lors de la suppression du job {Id}.", oldJob.Id.JId);
					return false;
				}
			}

			Logger?.LogInformation("=> {NbJobsRemoved} anciens jobs supprimés ainsi que {NbJobLogsRemoved} fichiers de logs associés.", _nbJobsRemoved, _nbJobLogsRemoved);
		}
		else
		{
			LogWarning("Recherche d'anciens jobs : Aucun ancien job trouvé.");
		}

		LogInformation("Etape 2 - Suppression des fichiers de log encore présents alors que le job associé n'existe plus.");
		// The pattern matches the Job_{guid}.log names built by DeleteLog, so orphaned logs left
		// by earlier runs are found here.
		var logFiles = _logsDir.GetFiles("Job_*.log");
		if (logFiles.Length != 0)
		{
			Logger?.LogInformation("Recherche des fichiers de logs : {Length} fichiers trouvés.", logFiles.Length);
			foreach (IFileInfo logFile in logFiles)
			{
				bool isCleaned = await CleanupStaleLogFiles(logFile, cancellationToken);
				if (isCleaned)
				{
					_nbStaleLogsRemoved++;
				}
			}

			Logger?.LogInformation("=> {NbStaleLogsRemoved} fichiers de log orphelins supprimés.", _nbStaleLogsRemoved);
		}
		else
		{
			LogWarning("Recherche des fichiers de logs : Aucun fichier trouvé.");
		}

		LogInformation("Nettoyage terminé avec succès.");
		return true;
	}

	private async Task<bool> CleanupJob(InfraElevage.Process.DataModels.Job j, CancellationToken cancellationToken)
	{
		// This relies on every finished job returned by the repository having an EndTime.
		Logger?.LogDebug("Suppression du job {JId} terminé le {EndTime}.", j.Id.JId, j.EndTime!.Value.ToString(CultureInfo.CurrentCulture));

		if (!await _jobRepo.DeleteAsync(j.Id, cancellationToken))
		{
			LogWarning("=> La suppression du job a échouée.");
			return false;
		}

		// The log file is removed only after the row is deleted. A missing file is not a failure:
		// the job still counts as removed.
		if (!DeleteLog(j))
		{
			LogDebug("=> Job supprimé sans son fichier associé qui n'existe plus.");
		}
		else
		{
			LogDebug("=> Job supprimé avec son fichier associé.");
			_nbJobLogsRemoved++;
		}

		_nbJobsRemoved++;
		return true;
	}

	private async Task<bool> CleanupStaleLogFiles(IFileInfo logFile, CancellationToken cancellationToken)
	{
		string fileName = logFile.Name;
		// Every occurrence of "Job_" and ".log" is stripped before parsing. A name whose remainder
		// is not a GUID is skipped and never deleted.
		if (!Guid.TryParse(fileName.Replace("Job_", string.Empty).Replace(".log", string.Empty), out Guid jobGuid))
		{
			Logger?.LogDebug("=> Fichier {LogName} ignoré car son nom ne correspond pas à un identifiant de job.", fileName);
			return false;
		}

		JobId jId = new(jobGuid);
		Logger?.LogDebug("Vérification du fichier {LogName}.", fileName);

		// The file is deleted only when the repository returns no job for the parsed identifier.
		if (await _jobRepo.GetByIdAsync(jId, cancellationToken) == null)
		{
			logFile.Delete();
			LogDebug("=> Fichier supprimé car son job associé n'existe plus dans la base de données.");
			return true;
		}

		LogDebug("=> Fichier conservé car son job associé est encore répertorié dans la base de données.");
		return false;
	}

	private bool DeleteLog(InfraElevage.Process.DataModels.Job j)
	{
		string fich = _fileSystem.Path.Combine(_logsDir.FullName, $"Job_{j.Id.JId}.log");
		var file = _fileSystem.FileInfo.New(fich);
		if (file.Exists)
		{
			file.Delete();
			return true;
		}

		return false;
	}
}
