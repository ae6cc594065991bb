/*
 * Registry of job definition types, added either generically or by Type, that creates
 * BaseJobDefinition instances, either one for a numeric job type id or all of them together.
 */
using Lordaren.InfraElevage.JobProcessing;

namespace Lordaren.JobProcessing;

public interface IJobDefinitionsStore
{
    int NombreDefinitionsJobs { get; }

    void RegisterJobDefinition<T>() where T : BaseJobDefinition;

    void RegisterJobDefinition(Type jobDefinitionType);

    BaseJobDefinition InstanciateJobDefinition(int jobTypeId);

    IEnumerable<BaseJobDefinition> InstanciateAllJobDefinition();
}
