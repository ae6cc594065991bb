// Tient lieu du framework GallaTor (non publié) : chaîne de connexion Oracle.
namespace GallaTor.Data.Oracle;

/// <summary>
/// Chaîne de connexion d'une base Oracle.
/// </summary>
public sealed record OracleConnectionString(string Value) : DbConnectionString(Value);
