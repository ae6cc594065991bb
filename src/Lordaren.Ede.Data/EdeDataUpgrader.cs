using GallaTor.Data;
using Lordaren.Core.Data;

namespace Lordaren.Ede.Data;

/// <summary>
/// Upgrader de la base EDE.
/// </summary>
public sealed class EdeDataUpgrader(VersionDbDictionary dic, IServiceProvider serviceProvider) : BaseDapperDBUpgrader(dic, serviceProvider, LordarenDatabases.EdeNew);
