namespace Lordaren.ApiCalls;

/// <summary>
/// Appels du domaine des traitements.
/// </summary>
public sealed class ProcessApiCalls
{
	/// <summary>
	/// Les types de jobs.
	/// </summary>
	public JobTypesApiCalls JobTypes { get; } = new();

	/// <summary>
	/// Les jobs.
	/// </summary>
	public JobsApiCalls Jobs { get; } = new();
}
