// Tient lieu du framework GallaTor (non publié) : modes de compactage d'une base.
namespace GallaTor.Data.SqlServer;

/// <summary>
/// Mode de compactage d'une base de données.
/// </summary>
public enum DatabaseShrinkMode
{
	NotTruncated,
	Truncate,
	TrimFile,
	FullCompact,
}
