/*
 * Runs as a hosted background loop that drives a job queue held by a backend API. On each pass it
 * logs in with system credentials, publishes the job types it can run and closes jobs left started
 * by earlier runner instances. It then queues a database migration job and polls for not-started
 * jobs, running them one at a time. Each job is marked started under this runner's identifier, its
 * full view is fetched, and it runs in its own DI scope with its own log file before the result is
 * sent back. Any API, HTTP or other exception ends the polling loop, and after a configured pause
 * the whole sequence starts again from login.
 */
using GallaTor.Domain.Authentication.DTOs;
using GallaTor.Extensions;
using GallaTor.Hosting;
using GallaTor.Mapping;
using GallaTor.Net.Http;
using GallaTor.Net.Http.Authentication.Jwt;
using GallaTor.Net.Http.Exceptions;
using GallaTor.Serilog;
using Lordaren.ApiCalls;
using Lordaren.Core.Security;
using Lordaren.InfraElevage.Process.DTOs;
using Lordaren.InfraElevage.Process;
using Lordaren.InfraElevage.Process.DataModels;
using Lordaren.InfraElevage.Process.StrongIds;
using Lordaren.InfraElevage.JobProcessing;
using GallaTor.Monitoring;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Serilog;
using Serilog.Events;
using System.Globalization;
using System.Net.Http;
using Lordaren.Apps.JobRunner.Jobs;
using Lordaren.Apps.JobRunner.Startup;
using Microsoft.Extensions.DependencyInjection;
using Exception = System.Exception;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Http;

namespace Lordaren.Apps.JobRunner
{
    /// <summary>
    /// Hosted service whose ExecuteAsync holds the whole runner lifecycle. The private helpers
    /// below are only called from it, and only after a successful login.
    /// </summary>
    internal sealed class Programme : BackgroundService
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly IMapper _mapper;
        /// <summary>
        /// Read once at construction. It supplies the polling interval, the retry delay, the logs
        /// directory and the default mail address used below.
        /// </summary>
        private readonly JobRunnerSettings _jobRunnerSettings;
        /// <summary>
        /// Assigned at the start of ExecuteAsync, before any helper that builds a request runs.
        /// Helpers used earlier than that would find it null.
        /// </summary>
        private LordarenApiCallBuilder _apiCallBuilder;

        public Programme(
            IServiceProvider serviceProvider,
            IMapper mapper
        )
        {
            _serviceProvider = serviceProvider;
            _mapper = mapper;
            _jobRunnerSettings = _serviceProvider.GetService<IOptions<JobRunnerSettings>>().Value;

            // Sets the current culture, which governs culture-sensitive formatting such as the "G"
            // timestamps logged in the loop.
            CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
        }

        /// <summary>
        /// This method is called when the <see cref="T:Microsoft.Extensions.Hosting.IHostedService"></see> starts. The implementation should return a task that represents
        /// the lifetime of the long running operation(s) being performed.
        /// </summary>
        /// <param name="stoppingToken">Triggered when <see cref="M:Microsoft.Extensions.Hosting.IHostedService.StopAsync(System.Threading.CancellationToken)"></see> is called.</param>
        /// <returns>A <see cref="T:System.Threading.Tasks.Task"></see> that represents the long running operations.</returns>
        protected override async Task ExecuteAsync(
            CancellationToken stoppingToken
        )
        {
            _apiCallBuilder = _serviceProvider.GetRequiredService<LordarenApiCallBuilder>();
            var loggerFactory = _serviceProvider.GetRequiredService<ILoggerFactory>();
            var logger = loggerFactory.CreateLogger<Programme>();
            // A fresh identifier is created on every start. It is passed both to the stale-job
            // search and to StartJob.
            var runnerId = new JobRunnerId(Guid.NewGuid());
            logger.LogInformation("JobRunner initialisé avec l'identifiant {runnerId}.", runnerId);

            // Each outer pass logs in again. After a failed login or a caught exception,
            // processing resumes from authentication once the delay has passed.
            do
            {
                // When LoginAsync returns false, the processing block is skipped, the error is
                // logged by this callback, and control goes straight to the retry delay.
                if (await LoginAsync(
                    onError: onError =>
                    {
                        var problemDetails = onError.Problem;
                        logger.LogError(
                            "Echec {Status} suite à l'appel {instance}\n" +
                            "Titre : {Title}\n" +
                            "{Details}",
                            problemDetails.Status, problemDetails.Instance, problemDetails.Title, onError.DetailledMessage);
                    }
                ))
                {
                    try
                    {
                        // Job types are pushed before any search, so every type this runner can
                        // instantiate is declared to the backend before its jobs are started.
                        await UpdateJobTypesAsync();

                        // On recherche d'éventuels jobs qui seraient en cours (début renseigné, fin non renseignée) car on suppose qu'ils ont été démarrés par d'autres instances qui sont maintenant arrêtées.
                        // S'il y en a, il faudra les finaliser avec un statut exceptionnel, ou les mettre en attente s'il existe des tentatives non terminées.
                        logger.LogInformation("Recherche de jobs commencés et non terminés par de précédentes instances du JobRunner.");
                        // Returns null rather than an empty sequence when nothing is found, so the
                        // warning and loop below run only when stale jobs exist.
                        var staleJobs = await SearchForStaleJobsAsync(runnerId);
                        if (staleJobs is not null)
                        {
                            logger.LogWarning("{Count} jobs commencés et non terminés ont été trouvés et doivent être finalisés avant de traiter de nouveaux jobs.", staleJobs.Count());
                            foreach (var jobStale in staleJobs)
                            {
                                // Each stale job is finished as Failed. A null return only means
                                // the finish response carried no data; the loop goes on with the
                                // remaining jobs.
                                var job = await CloseStaleJobAsync(jobStale);
                                if (job is null)
                                {
                                    logger.LogError("Une erreur s'est produite lors de la finalisation du job {Jid}.", jobStale.Id.JId);
                                }
                                else
                                {
                                    logger.LogInformation("Le job {Jid} a été finalisé en statut '{ResultCode}'.", job.Id.JId, job.ResultCode);
                                }
                            }
                        }

                        // Queues a DatabaseMigration job on every successful login pass, at
                        // Information level. It has no options and no success mail, and failures
                        // are mailed to the default address.
                        var jobRequest = new JobRequest(
                            (int)JobTypes.DatabaseMigration,
                            (int)LogLevel.Information,
                            null, 
                            null,
                            _jobRunnerSettings.JobDefaultMail
                        );
                        await AddNewJob(jobRequest);

                        logger.LogInformation("Entrée dans la boucle de recherche de jobs à {time}",
                            DateTimeOffset.Now.ToLocalTime().ToCustomString("G"));

                        // Each iteration handles at most one job, then waits before the next
                        // search.
                        while (!stoppingToken.IsCancellationRequested)
                        {
                            var job = await SearchForJobsAsync();
                            if (job != null)
                            {
                                // The order matters. StartJob runs first, and the view is fetched
                                // only afterwards, because RunJob reads StartTime from the mapped
                                // view with .Value and needs the start time that call sets.
                                var apiClient = NewJwtApiClient();
                                var reqStartJob = _apiCallBuilder.Process.Jobs.StartJob(job.Id, runnerId);
                                await apiClient.RequestSingleAsync<JobResponse>(reqStartJob);
                                var reqJobView = _apiCallBuilder.Process.Jobs.GetViewById(job.Id);
                                var respJobView = await apiClient.RequestSingleAsync<JobViewResponse>(reqJobView);
                                var jobView = _mapper.Map<JobView>(respJobView.Data);
                                // The finish request is sent whatever the result code, so success,
                                // cancellation and failure are all reported back.
                                var reqEndJob = await RunJob(jobView, stoppingToken);
                                var reqFinishJob = _apiCallBuilder.Process.Jobs.FinishJob(job.Id, reqEndJob);
                                await apiClient.RequestSingleAsync<JobFinishRequest, JobResponse>(reqFinishJob);

                                // Si le job s'est correctement terminé et nécessite qu'un nouveau job soit relancé, on l'ajoute.
                                if (reqEndJob.JobResultCode == JobResultCode.RestartRequired)
                                {
                                    // Le type de job à exécuter. C'est possible à croire que cela puisse
                                    // être selon les sociétés, auquel cas il faudra s'adapter en fonction
                                    // des types de jobs renvoyés. Monitorer le log pour vérifier cela.
                                    var jobRequestAgain = new JobRequest(
                                        job.JobTypeId.JtId,
                                        (int)job.LogLevel,
                                        job.Options,
                                        job.MailIfSuccess,
                                        job.MailIfFailure
                                    );
                                    // A RestartRequired result queues a new job copying the type,
                                    // log level, options and both mail addresses of the one just
                                    // run.
                                    await AddNewJob(jobRequestAgain);
                                }
                            }

                            // For example, a setting of 30 waits 30000 ms. On shutdown the delay
                            // throws a cancellation exception, which the generic catch below logs;
                            // the outer delay then throws again and leaves ExecuteAsync.
                            await Task.Delay(_jobRunnerSettings.NbSecondsBeforeNewJobSearch * 1000, stoppingToken);
                            logger.LogInformation("Nouvelle recherche de jobs à {time}",
                                DateTimeOffset.Now.ToLocalTime().ToCustomString("G"));
                        }
                    }
                    catch (ProblemDetailsException pdex)
                    {
                        // Raised when the API answers with a problem-details error body. It is
                        // logged in the same format as a login failure.
                        logger.LogError(
                            "Echec {Status} suite à l'appel {instance}\n" +
                            "Titre : {Title}\n" +
                            "{Details}",
                        pdex.Details.Status, pdex.Details.Instance, pdex.Details.Title, pdex.ToDetailledMessage());
                    }
                    catch (HttpRequestException httpex)
                    {
                        // Transport-level failures are only a warning, since the outer loop
                        // retries after the delay.
                        logger.LogWarning("Un appel vers l'API a échoué : {Message}", httpex.Message);
                    }
                    catch (Exception ex)
                    {
                        // Any other exception, including a job that throws, ends the polling loop
                        // and leads to a reconnection attempt.
                        logger.LogCritical(ex, "Une erreur inattendue s'est produite : {Message}", ex.Message);
                    }
                }
                // Reached both after a failed login and after any caught exception.
                logger.LogInformation(
                    "Attente de {nbSec} secondes avant une nouvelle tentative de reconnexion et la poursuite de la boucle de traitement des jobs.",
                    _jobRunnerSettings.NbSecondsDelayAfterException);
                // The setting is in seconds: 60 gives a 60000 ms pause before the next login
                // attempt.
                await Task.Delay(
                    _jobRunnerSettings.NbSecondsDelayAfterException * 1000,
                    stoppingToken);
            } 
            while (!stoppingToken.IsCancellationRequested);
        }

        /// <summary>
        /// Executes one job. It builds the job definition for the job's type, points the logger
        /// factory at a per-job file, runs the job in a fresh DI scope, logs the outcome by result
        /// code and returns the request that FinishJob will send.
        /// </summary>
        private async Task<JobFinishRequest> RunJob(JobView jobView,
            CancellationToken stoppingToken)
        {
            var jobTypeId = jobView.JobTypeId;
            var jobDefinitionsStore = _serviceProvider.GetService<IJobDefinitionsStore>();
            // The definition is created from the numeric type id carried by the view.
            var jobDefinition = jobDefinitionsStore.InstanciateJobDefinition(jobTypeId.JtId);
            // The cast requires the registered ILoggerFactory to be a SerilogFactory. Otherwise an
            // InvalidCastException reaches the generic catch in ExecuteAsync.
            var logFactory = (SerilogFactory)_serviceProvider.GetRequiredService<ILoggerFactory>();

            // Configuration du logger du job à partir des options renseignées pour ce job.
            var logFile = new JobProcessingLogFile(_serviceProvider, jobView);
            // The log file is placed in the configured logs directory and named after the job, for
            // example Job_<JId>.log.
            logFile.Prepare(_jobRunnerSettings.LogsDirectory, $"Job_{jobView.Id.JId}.log");
            // Registers a named configuration that writes to the job file at the job's own minimum
            // level. The template includes Entete1 and Entete2 properties ahead of the message.
            logFactory.RegisterFromDefaultConfiguration("RunJob", lc => lc.WriteTo.File(
                logFile.FileName,
                jobView.LogLevel,
                outputTemplate: "[{Timestamp:yyyy-MM-dd HH:mm:ss} {Level:u3}] {Entete1}{Entete2}{Message:lj}{NewLine}{Exception}"));
            // The configuration is switched before CreateLogger, so that the logger created next
            // writes to the job file.
            logFactory.SetCurrentConfigurationTo("RunJob");
            var logger = logFactory.CreateLogger($"Job_{jobView.Id}");

            var scopeFactory =
                _serviceProvider.GetRequiredService<IServiceScopeFactory>();
            // Scoped services live only for this job and are disposed when the method returns.
            using var scope = scopeFactory.CreateScope();

            logger.LogInformation("Démarrage du job '{Id}' de type '{Name}'", jobView.Id, jobView.JobTypeName);
            var job = _mapper.Map<Job>(jobView);
            var result = await jobDefinition.RunJobAsync(job, scope, new TickProgress(), stoppingToken);

            var jobFinishRequest = _mapper.Map<JobFinishRequest>(result);
            // Duration is measured from the job's start time. For example, a start at 10:00:00Z
            // read at 10:02:30Z gives 2 min 30 s.
            var duration = (DateTimeOffset.UtcNow - job.StartTime).Value;
            switch (jobFinishRequest.JobResultCode)
            {
                case JobResultCode.Success:
                    logger.LogInformation("Fin de traitement avec succès du job '{Id}'. Durée : {duree}", job.Id, duration.ToDurationString());
                    break;
                case JobResultCode.RestartRequired:
                    logger.LogWarning("Fin de traitement du job '{Id}' avec succès et nécessité de redémarrage. Durée : {duree}", job.Id, duration.ToDurationString());
                    break;
                case JobResultCode.UserRequestCancel:
                    logger.LogWarning("Arrêt de traitement du job '{Id}' demandé explicitement. Durée : {duree}", job.Id, duration.ToDurationString());
                    break;
                // Covers Failed and any other result code, logging both the code and the result
                // message.
                default:
                    logger.LogError("Echec du traitement du job '{Id}'. Durée : {duree}. Détails : [{JobResultCode}] {ResultMessage}",
                        job.Id, duration.ToDurationString(), jobFinishRequest.JobResultCode, jobFinishRequest.ResultMessage);
                    break;
            }

            // The named configuration is removed before the log file is finalised with the result
            // and duration.
            logFactory.UnregisterConfiguration("RunJob");
            logFile.Terminate(result, duration);

            return jobFinishRequest;
        }

        /// <summary>
        /// Every API call goes through a client resolved from the container, with HttpClientName
        /// set to "backend" each time.
        /// </summary>
        private JwtApiClient NewJwtApiClient()
        {
            var apiClient = _serviceProvider.GetRequiredService<JwtApiClient>();
            apiClient.HttpClientName = "backend";
            return apiClient;
        }

        private async Task<bool> LoginAsync(Action<ApiError> onError)
        {
            // Credentials come from SystemSettings, and the login is sent with "JOB_RUNNER" as its
            // first argument.
            var loginSettings = _serviceProvider.GetService<IOptions<SystemSettings>>()!.Value;
            var apiClient = NewJwtApiClient();
            var loginRequest = new LoginRequest("JOB_RUNNER", loginSettings.SysUserLogin, loginSettings.SysUserPassword);
            // The onError callback is handed to LogInAsync, and its boolean result decides whether
            // ExecuteAsync proceeds.
            return await apiClient.LogInAsync(_apiCallBuilder.Auth.Login(loginRequest), onError);
        }

        private async Task UpdateJobTypesAsync()
        {
            var jobDefinitionsStore = _serviceProvider.GetService<IJobDefinitionsStore>();
            // One API call is made per definition, keyed by the type's Id and carrying its
            // priority, name and description.
            var jobDefinitions = jobDefinitionsStore.InstanciateAllJobDefinition();
            foreach (var jobDefinition in jobDefinitions)
            {
                var jobType = jobDefinition.JobType;
                var jobTypeRequest = new JobTypeRequest(
                    jobType.Priority,
                    jobType.Name,
                    jobType.Description);
                var apiClient = NewJwtApiClient();
                var req = _apiCallBuilder.Process.JobTypes.CreateOrUpdate(jobType.Id, jobTypeRequest);
                // The response is not inspected. A failure here surfaces as an exception to the
                // catch blocks in ExecuteAsync.
                await apiClient.RequestSingleAsync(req);
            }
        }

        private async Task<Job?> SearchForJobsAsync()
        {
            // This fixed lower bound is sent with the NotStarted status, so only jobs after it are
            // searched for.
            var from = new DateTime(2024, 03, 01);
            var status = JobStatus.NotStarted;
            var apiClient = NewJwtApiClient();
            var req = _apiCallBuilder.Process.Jobs.SearchJobsFromStatus(status, from);
            var response = await apiClient.RequestManyAsync<JobResponse>(req);
            if (response.Data.Count == 0)
            {
                return null;
            }

            // Only the first job returned is taken; any others wait for later iterations of the
            // polling loop.
            return _mapper.Map<Job>(response.Data.First());
        }

        private async Task AddNewJob(JobRequest jobRequest)
        {
            var apiClient = NewJwtApiClient();
            var req = _apiCallBuilder.Process.Jobs.Create(jobRequest);
            // The response body is ignored, and errors propagate to the caller.
            await apiClient.RequestSingleAsync(req);
        }

        private async Task<IEnumerable<Job>?> SearchForStaleJobsAsync(JobRunnerId runnerId)
        {
            var apiClient = NewJwtApiClient();
            var req = _apiCallBuilder.Process.Jobs.GetAllStale(runnerId);
            var response = await apiClient.RequestManyAsync<JobResponse>(req);
            if (response.Data.Count == 0)
            {
                return null;
            }

            // Returns the whole list, which ExecuteAsync finishes one by one.
            return _mapper.MapList<Job>(response.Data);
        }

        /// <summary>
        /// Ferme un job considéré comme obsolète, et le renvoi.
        /// S'il n'est pas trouvé, la méthode renvoi <see langword="null"/>.
        /// </summary>
        /// <exception cref="HttpRequestException"></exception>
        private async Task<Job?> CloseStaleJobAsync(Job staleJob)
        {
            // Stale jobs are always closed as Failed, with a fixed message stating that their
            // runner stopped before completing them.
            var jobFinishRequest = new JobFinishRequest(JobResultCode.Failed, "Le JobRunner qui démarré ce job a eu un problème et s'est arrêté avant d'avoir terminé ce job.");
            var apiClient = NewJwtApiClient();
            var req = _apiCallBuilder.Process.Jobs.FinishJob(staleJob.Id, jobFinishRequest);
            var result = await apiClient.RequestSingleAsync(req);
            // A response without data is reported as null, which ExecuteAsync logs as a
            // finalisation error.
            if (result.Data == null)
                return null;

            return _mapper.Map<Job>(result.Data);
        } 
    }
}
