// Tient lieu du framework GallaTor (non publié) : résultat d'une migration de bases de données.
namespace GallaTor.Data.Migration;

/// <summary>
/// Résultat de <see cref="BaseDBMigrator.Migrate"/>.
/// </summary>
public enum MigrationResult
{
	/// <summary>Au moins une base a été migrée, sans erreur.</summary>
	Done,
	/// <summary>Toutes les bases étaient à jour.</summary>
	NoNeed,
	/// <summary>La migration d'une base a échoué.</summary>
	OneErrorOccured,
	/// <summary>La migration n'a pas pu commencer (base injoignable).</summary>
	CouldntMigrate,
	/// <summary>L'application doit redémarrer pour poursuivre.</summary>
	ApplicationMustRestart,
}
