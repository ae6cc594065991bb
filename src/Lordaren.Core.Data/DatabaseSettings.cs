/*
 * Settings object that holds one connection string per database. Every property defaults to an
 * empty string, so an entry missing from the configuration gives an empty string rather than null.
 */
using GallaTor.Hosting;

namespace Lordaren.Core.Data;

/// <summary>
/// Les chaînes de connexion des bases de données.
/// </summary>
public class DatabaseSettings : IApplicationSettings
{
	public string InfraElevage { get; set; } = string.Empty;
	public string Elevage { get; set; } = string.Empty;
	public string BelterexIpg { get; set; } = string.Empty;
	public string BelterexIpg2 { get; set; } = string.Empty;
	public string BelterexCpb { get; set; } = string.Empty;
	public string BelterexPerf { get; set; } = string.Empty;
	public string EdeNew { get; set; } = string.Empty;
	public string InterServicesNew { get; set; } = string.Empty;
	public string Octagri { get; set; } = string.Empty;
	public string MuseCaia { get; set; } = string.Empty;
	public string InterServicesOld { get; set; } = string.Empty;
	public string EdeOld { get; set; } = string.Empty;
}
