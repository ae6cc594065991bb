// Tient lieu du framework GallaTor (non publié) : chaîne de connexion PostgreSQL.
namespace GallaTor.Data.PostgreSql;

/// <summary>
/// Chaîne de connexion d'une base PostgreSQL.
/// </summary>
public sealed record PostgreSqlConnectionString(string Value) : DbConnectionString(Value);
