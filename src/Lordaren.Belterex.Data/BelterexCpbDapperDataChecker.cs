using GallaTor.Data;

namespace Lordaren.Belterex.Data;

/// <summary>
/// Vérificateur de la base BELTEREX_CPB.
/// </summary>
public sealed class BelterexCpbDapperDataChecker : BaseDataChecker;
