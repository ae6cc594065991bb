using Lordaren.Core.Security;

namespace Lordaren.InfraElevage.Data;

/// <summary>
/// Options des workers de la base INFRA_ELEVAGE : le login du compte système, auteur des écritures.
/// </summary>
public sealed class InfraElevageDBWorkerOptions(SystemSettings systemSettings)
{
	/// <summary>
	/// Le login du compte système.
	/// </summary>
	public string SysUserLogin { get; } = systemSettings.SysUserLogin;
}
