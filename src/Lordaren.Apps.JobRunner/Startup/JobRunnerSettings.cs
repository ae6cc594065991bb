using GallaTor.Hosting;

namespace Lordaren.Apps.JobRunner.Startup;

/// <summary>
/// Settings of the job runner. Both delay values are counted in whole seconds.
/// </summary>
public class JobRunnerSettings : IApplicationSettings
{
    public string LogsDirectory { get; set; }
    public string JobDefaultMail { get; set; }

    /// <summary>
    /// Le nombre de seconde a attendre avant de relancer une
    /// vérification de nouvelles tâches à traiter.
    /// </summary>
    public int NbSecondsBeforeNewJobSearch { get; set; }

    /// <summary>
    /// Le nombre de secondes à attendre avant de rytenter une action
    /// après une exception.
    /// </summary>
    public int NbSecondsDelayAfterException { get; set; }
}
