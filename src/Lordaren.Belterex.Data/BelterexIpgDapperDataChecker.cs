using GallaTor.Data;

namespace Lordaren.Belterex.Data;

/// <summary>
/// Vérificateur de la base BELTEREX_IPG.
/// </summary>
public sealed class BelterexIpgDapperDataChecker : BaseDataChecker;
