// Tient lieu du framework GallaTor (non publié) : IMapper confié à Mapster.
using Mapster;

namespace GallaTor.Mapping;

/// <summary>
/// <see cref="IMapper"/> qui passe par une configuration Mapster.
/// </summary>
public sealed class MapsterMapper(TypeAdapterConfig config) : IMapper
{
	/// <inheritdoc />
	public TDestination Map<TDestination>(object source) => source.Adapt<TDestination>(config);

	/// <inheritdoc />
	public List<TDestination> MapList<TDestination>(System.Collections.IEnumerable source) =>
		source.Cast<object>().Select(Map<TDestination>).ToList();
}
