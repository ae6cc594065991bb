/*
 * Tracking row for one table of an element: its id, its owning element, its name, and the last
 * reload's date, row count and duration.
 */
using Lordaren.InfraElevage.MajIC.StrongIds;

namespace Lordaren.InfraElevage.MajIC.DataModels;

/// <summary>
/// Une table MajIC d'un élément.
/// </summary>
public sealed class Table
{
	public TableId Id { get; set; }
	public ElementId ElementId { get; set; }
	public string Nom { get; set; } = string.Empty;
	public DateTime? DateMaj { get; set; }
	public long? NombreEnregistrements { get; set; }
	public int? TempsExecution { get; set; }
}
