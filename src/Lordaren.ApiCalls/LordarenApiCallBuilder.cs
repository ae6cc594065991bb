namespace Lordaren.ApiCalls;

/// <summary>
/// Construit les appels de l'API back-end de Lordaren, regroupés par domaine.
/// </summary>
public sealed class LordarenApiCallBuilder
{
	/// <summary>
	/// Les appels d'authentification.
	/// </summary>
	public AuthApiCalls Auth { get; } = new();

	/// <summary>
	/// Les appels du domaine des traitements (jobs).
	/// </summary>
	public ProcessApiCalls Process { get; } = new();
}
