using Lordaren.InfraElevage.MajIC.StrongIds;

namespace Lordaren.InfraElevage.MajIC.DataModels;

/// <summary>
/// Un élément MajIC : un ensemble de tables de l'infocentre rechargées ensemble.
/// </summary>
public sealed class Element
{
	public ElementId Id { get; set; }
	public string Libelle { get; set; } = string.Empty;
	public DateTime? DateMaj { get; set; }
	public long? NombreEnregistrements { get; set; }
	public int? TempsExecution { get; set; }
}
