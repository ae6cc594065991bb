// Tient lieu du framework GallaTor (non publié) : service de correspondance d'objets.
namespace GallaTor.Mapping;

/// <summary>
/// Convertit un objet en un autre type selon les correspondances enregistrées.
/// </summary>
public interface IMapper
{
	/// <summary>
	/// Convertit <paramref name="source"/> en <typeparamref name="TDestination"/>.
	/// </summary>
	TDestination Map<TDestination>(object source);

	/// <summary>
	/// Convertit chaque élément de <paramref name="source"/> en <typeparamref name="TDestination"/>.
	/// </summary>
	List<TDestination> MapList<TDestination>(System.Collections.IEnumerable source);
}
