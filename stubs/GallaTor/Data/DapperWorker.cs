// Tient lieu du framework GallaTor (non publié) : accès Dapper à une base de données enregistrée.
using Npgsql;

namespace GallaTor.Data;

/// <summary>
/// Accès à une base de données par Dapper, créé par <see cref="IDbStore"/> ; il se ferme à sa libération.
/// </summary>
public abstract class DapperWorker : IDisposable
{
	private NpgsqlConnection? _connection;

	/// <summary>
	/// La base de données de ce worker.
	/// </summary>
	public DBId DbId { get; private set; }

	/// <summary>
	/// Délai d'exécution des commandes, en secondes (0 : sans limite).
	/// </summary>
	public int CommandTimeout { get; private set; }

	/// <summary>
	/// La chaîne de connexion.
	/// </summary>
	protected DbConnectionString ConnectionString { get; private set; } = null!;

	/// <summary>
	/// Le magasin qui a créé ce worker (source des copies en masse).
	/// </summary>
	internal IDbStore Store { get; private set; } = null!;

	/// <summary>
	/// La connexion, ouverte au premier usage : chaque base est ici servie par PostgreSQL.
	/// </summary>
	internal NpgsqlConnection Connection
	{
		get
		{
			if (_connection is null)
			{
				_connection = new NpgsqlConnection(ConnectionString.Value);
				_connection.Open();
			}
			return _connection;
		}
	}

	internal void Initialize(IDbStore store, DBId dbId, DbConnectionString connectionString, int commandTimeout)
	{
		Store = store;
		DbId = dbId;
		ConnectionString = connectionString;
		CommandTimeout = commandTimeout;
	}

	/// <inheritdoc />
	public virtual void Dispose()
	{
		_connection?.Dispose();
		_connection = null;
		GC.SuppressFinalize(this);
	}
}
