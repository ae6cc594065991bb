using GallaTor.Data;

namespace Lordaren.Belterex.Data;

/// <summary>
/// Vérificateur de la base BELTEREX_IPG2.
/// </summary>
public sealed class BelterexIpg2DapperDataChecker : BaseDataChecker;
