using GallaTor.Data;
using Lordaren.Core.Data;

namespace Lordaren.Belterex.Data;

/// <summary>
/// Upgrader de la base BELTEREX_IPG2.
/// </summary>
public sealed class BelterexIpg2DataUpgrader(VersionDbDictionary dic, IServiceProvider serviceProvider) : BaseDapperDBUpgrader(dic, serviceProvider, LordarenDatabases.BelterexIpg2);
