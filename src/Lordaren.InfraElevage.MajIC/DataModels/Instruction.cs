using Lordaren.InfraElevage.MajIC.StrongIds;

namespace Lordaren.InfraElevage.MajIC.DataModels;

/// <summary>
/// Une instruction SQL d'une table MajIC, exécutée dans l'ordre.
/// </summary>
public sealed class Instruction
{
	public TableId TableId { get; set; }
	public int Ordre { get; set; }
	public string InstructionSql { get; set; } = string.Empty;
	public DateTime? DateMaj { get; set; }
	public long? NombreEnregistrements { get; set; }
	public int? TempsExecution { get; set; }
}
