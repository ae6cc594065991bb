using GallaTor.Data;
using Lordaren.Core.Data;

namespace Lordaren.InfraElevage.Data;

/// <summary>
/// Upgrader de la base INFRA_ELEVAGE.
/// </summary>
public sealed class InfraElevageDataUpgrader(VersionDbDictionary dic, IServiceProvider serviceProvider) : BaseDapperDBUpgrader(dic, serviceProvider, LordarenDatabases.InfraElevage);
