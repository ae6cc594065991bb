namespace Lordaren.InfraElevage.Process;

/// <summary>
/// Code résultat d'un job.
/// </summary>
public enum JobResultCode
{
	/// <summary>
	/// Values are explicit, so reordering the members never changes the number a code is stored as.
	/// </summary>
	Success = 0,
	RestartRequired = 1,
	Warning = 2,
	UserRequestCancel = 3,
	Failed = 4,
	Error = 5,
}
