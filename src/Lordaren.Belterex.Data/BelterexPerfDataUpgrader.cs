using GallaTor.Data;
using Lordaren.Core.Data;

namespace Lordaren.Belterex.Data;

/// <summary>
/// Upgrader de la base BELTEREX_PERF.
/// </summary>
public sealed class BelterexPerfDataUpgrader(VersionDbDictionary dic, IServiceProvider serviceProvider) : BaseDapperDBUpgrader(dic, serviceProvider, LordarenDatabases.BelterexPerf);
