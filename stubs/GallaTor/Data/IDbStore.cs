// Tient lieu du framework GallaTor (non publié) : magasin des bases de données de l'application.
namespace GallaTor.Data;

/// <summary>
/// Les bases de données de l'application : chacune est enregistrée avec son type de worker, puis ouverte à la demande.
/// </summary>
public interface IDbStore
{
	/// <summary>
	/// Enregistre une base avec son worker et son vérificateur.
	/// </summary>
	/// <param name="options">Les options des workers de la base ; aucun worker de ce stand-in ne s'en sert.</param>
	void RegisterDB<TWorker, TChecker>(DBId dbId, DbConnectionString connectionString, object? options = null)
		where TWorker : DapperWorker, new()
		where TChecker : BaseDataChecker, new();

	/// <summary>
	/// Enregistre une base avec son worker.
	/// </summary>
	void RegisterDB<TWorker>(DBId dbId, DbConnectionString connectionString)
		where TWorker : DapperWorker, new();

	/// <summary>
	/// Le vérificateur de la base, <see langword="null"/> si elle n'en a pas.
	/// </summary>
	BaseDataChecker? GetChecker(DBId dbId);

	/// <summary>
	/// Crée un worker sur la base.
	/// </summary>
	/// <param name="dbId">La base.</param>
	/// <param name="commandTimeout">Délai d'exécution des commandes en secondes (0 : sans limite).</param>
	T NewWorker<T>(DBId dbId, int commandTimeout = 30) where T : DapperWorker;

	/// <summary>
	/// Crée un worker en lecture seule sur la base.
	/// </summary>
	T NewSelectOnlyWorker<T>(DBId dbId) where T : DapperWorker;
}
