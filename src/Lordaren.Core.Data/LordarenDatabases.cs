/*
 * Static database identifiers passed to the data store when a worker is opened. Each wraps the key
 * string that selects a database, and the repositories here refer to these fields rather than
 * repeating the strings.
 */
using GallaTor.Data;

namespace Lordaren.Core.Data;

/// <summary>
/// Les identifiants des bases de données de Lordaren.
/// </summary>
public static class LordarenDatabases
{
	public static readonly DBId InfraElevage = new("INFRA_ELEVAGE");
	public static readonly DBId Elevage = new("ELEVAGE");
	public static readonly DBId BelterexIpg = new("BELTEREX_IPG");
	public static readonly DBId BelterexIpg2 = new("BELTEREX_IPG2");
	public static readonly DBId BelterexCpb = new("BELTEREX_CPB");
	public static readonly DBId BelterexPerf = new("BELTEREX_PERF");
	/// <summary>
	/// EdeNew and InterServicesNew use the plain keys, while their older counterparts carry an _OLD
	/// suffix.
	/// </summary>
	public static readonly DBId EdeNew = new("EDE");
	public static readonly DBId InterServicesNew = new("INTER_SERVICES");
	public static readonly DBId OctagriProd = new("OCTAGRI");
	public static readonly DBId MuseCaia = new("MUSE_CAIA");
	public static readonly DBId InterServicesOld = new("INTER_SERVICES_OLD");
	public static readonly DBId EdeOld = new("EDE_OLD");
}
