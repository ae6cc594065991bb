using Lordaren.Core.StrongIds;

namespace Lordaren.Elevage.Octagri;

/// <summary>
/// Résultat du contrôle d'un tiers BELTEREX dans OCTAGRI.
/// </summary>
public sealed record TiersOctagriCheckResult(TiersId TiersId, bool Passed, string? CodeAnomalie = null, string? Libelle = null);
