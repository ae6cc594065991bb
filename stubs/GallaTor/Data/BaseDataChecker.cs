// Tient lieu du framework GallaTor (non publié) : vérificateur d'une base de données enregistrée.
using Dapper;
using Npgsql;

namespace GallaTor.Data;

/// <summary>
/// Vérifie qu'une base de données est utilisable avant un traitement qui la modifie.
/// </summary>
public abstract class BaseDataChecker
{
	/// <summary>
	/// Vrai si la base répond par le worker donné.
	/// </summary>
	public virtual bool Check(DapperWorker worker)
	{
		ArgumentNullException.ThrowIfNull(worker);
		try
		{
			return worker.Connection.ExecuteScalar<int>("SELECT 1;") == 1;
		}
		catch (NpgsqlException)
		{
			return false;
		}
	}
}
