using GallaTor.Data;
using Lordaren.Core.Data;

namespace Lordaren.Belterex.Data;

/// <summary>
/// Upgrader de la base BELTEREX_CPB.
/// </summary>
public sealed class BelterexCpbDataUpgrader(VersionDbDictionary dic, IServiceProvider serviceProvider) : BaseDapperDBUpgrader(dic, serviceProvider, LordarenDatabases.BelterexCpb);
