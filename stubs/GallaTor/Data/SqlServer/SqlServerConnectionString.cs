// Tient lieu du framework GallaTor (non publié) : chaîne de connexion SQL Server.
namespace GallaTor.Data.SqlServer;

/// <summary>
/// Chaîne de connexion d'une base SQL Server (ici servie par PostgreSQL, voir <see cref="SqlServerDapperWorker"/>).
/// </summary>
public sealed record SqlServerConnectionString(string Value) : DbConnectionString(Value);
