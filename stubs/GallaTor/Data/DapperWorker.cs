// Tient lieu du framework GallaTor (non publié) : accès Dapper à une base de données enregistrée.
using System.Data;
using Dapper;

namespace GallaTor.Data;

/// <summary>
/// Accès à une base de données par Dapper, créé par <see cref="IDbStore"/> ; il se ferme à sa libération.
/// </summary>
public abstract class DapperWorker : IDisposable
{
	/// <summary>
	/// La base de données de ce worker.
	/// </summary>
	public DBId DbId { get; private set; }

	/// <summary>
	/// Les options données à l'enregistrement de la base, <see langword="null"/> si aucune.
	/// </summary>
	public object? Options { get; private set; }

	/// <summary>
	/// Vrai si le worker ne doit faire que des lectures.
	/// </summary>
	public bool IsSelectOnly { get; private set; }

	/// <summary>
	/// Délai d'exécution des commandes, en secondes (0 : sans limite).
	/// </summary>
	public int CommandTimeout { get; private set; }

	/// <summary>
	/// La chaîne de connexion.
	/// </summary>
	protected DbConnectionString ConnectionString { get; private set; } = null!;

	internal void Initialize(DBId dbId, DbConnectionString connectionString, object? options, bool selectOnly, int commandTimeout)
	{
		DbId = dbId;
		ConnectionString = connectionString;
		Options = options;
		IsSelectOnly = selectOnly;
		CommandTimeout = commandTimeout;
	}

	/// <inheritdoc />
	public abstract void Dispose();
}
