using GallaTor.Data;
using Lordaren.Core.Data;

namespace Lordaren.Belterex.Data;

/// <summary>
/// Upgrader de la base BELTEREX_IPG.
/// </summary>
public sealed class BelterexIpgDataUpgrader(VersionDbDictionary dic, IServiceProvider serviceProvider) : BaseDapperDBUpgrader(dic, serviceProvider, LordarenDatabases.BelterexIpg);
