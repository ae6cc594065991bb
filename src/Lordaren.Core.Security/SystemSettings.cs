using GallaTor.Hosting;

namespace Lordaren.Core.Security;

/// <summary>
/// Le compte système avec lequel l'application se connecte à l'API.
/// </summary>
public class SystemSettings : IApplicationSettings
{
	public string SysUserLogin { get; set; } = string.Empty;
	public string SysUserPassword { get; set; } = string.Empty;
}
