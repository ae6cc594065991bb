// Tient lieu du framework GallaTor (non publié) : chaîne de connexion typée par le moteur.
namespace GallaTor.Data;

/// <summary>
/// Chaîne de connexion à une base de données.
/// </summary>
public abstract record DbConnectionString(string Value);
