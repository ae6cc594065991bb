using GallaTor.Data;
using Lordaren.Core.Data;

namespace Lordaren.InterServices.Data;

/// <summary>
/// Upgrader de la base INTER_SERVICES.
/// </summary>
public sealed class InterServicesDataUpgrader(VersionDbDictionary dic, IServiceProvider serviceProvider) : BaseDapperDBUpgrader(dic, serviceProvider, LordarenDatabases.InterServicesNew);
