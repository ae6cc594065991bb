// Tient lieu du framework GallaTor (non publié) : versions courantes des bases à migrer.
namespace GallaTor.Data;

/// <summary>
/// La version courante de chaque base à migrer.
/// </summary>
public sealed class VersionDbDictionary : Dictionary<DBId, int>
{
}
