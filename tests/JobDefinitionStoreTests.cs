/*
 * Checks the job definitions store that the host registers. It verifies the nine job type IDs the
 * store instantiates, the exception raised when a job type is registered a second time, and the
 * exception raised for an unknown ID.
 */
using Lordaren.Apps.JobRunner.Jobs;
using Lordaren.InfraElevage.JobProcessing;
using Microsoft.Extensions.DependencyInjection;

namespace Lordaren.Apps.JobRunner.Tests;

public class JobDefinitionStoreTests
{
	[Fact]
	public void Le_store_du_programme_tient_les_neuf_jobs_et_refuse_doublons_et_inconnus()
	{
		using var host = TestHost.Build();
		var store = host.Services.GetRequiredService<IJobDefinitionsStore>();

		var ids = store.InstanciateAllJobDefinition().Select(d => d.JobType.Id.JtId).Order();
		// Order() sorts the IDs, so the assertion does not depend on the order in which the store
		// registered them.
		Assert.Equal([1, 2, 101, 102, 111, 112, 501, 502, 503], ids);

		var duplicate = Assert.Throws<DuplicateJobDefinitionException>(() => store.RegisterJobDefinition<OldJobsCleanupJob>());
		Assert.Equal("Une définition du job ID '2' existe déjà.", duplicate.Message);

		var missing = Assert.Throws<MissingJobDefinitionException>(() => store.InstanciateJobDefinition(999));
		Assert.Equal(999, missing.JobTypeId);
	}
}
