// Tient lieu du framework GallaTor (non publié) : booléen à trois états.
namespace GallaTor.Objets.Core;

/// <summary>
/// Vrai, faux ou indéterminé.
/// </summary>
public enum TriState
{
	Undefined = 0,
	True = 1,
	False = 2,
}
