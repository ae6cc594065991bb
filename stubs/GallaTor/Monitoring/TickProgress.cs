// Tient lieu du framework GallaTor (non publié) : suivi d'avancement d'un traitement par « tops ».
namespace GallaTor.Monitoring;

/// <summary>
/// Compteur d'avancement : chaque étape d'un traitement long signale un top.
/// </summary>
public sealed class TickProgress
{
	private long _ticks;

	/// <summary>
	/// Nombre de tops signalés.
	/// </summary>
	public long Ticks => Interlocked.Read(ref _ticks);

	/// <summary>
	/// Signale un top d'avancement.
	/// </summary>
	public void Report() => Interlocked.Increment(ref _ticks);
}
