using GallaTor.Data;
using Lordaren.Core.Data;

namespace Lordaren.Elevage.Data;

/// <summary>
/// Upgrader de la base ELEVAGE.
/// </summary>
public sealed class ElevageDataUpgrader(VersionDbDictionary dic, IServiceProvider serviceProvider) : BaseDapperDBUpgrader(dic, serviceProvider, LordarenDatabases.Elevage);
