// Tient lieu du framework GallaTor (non publié) : écriture de blocs encadrés dans un fichier texte.
namespace GallaTor.Text;

/// <summary>
/// Extensions de <see cref="StreamWriter"/> pour écrire un cadre de caractères.
/// </summary>
public static class StreamWriterBorderExtensions
{
	/// <summary>
	/// Écrit une bordure horizontale de <paramref name="width"/> caractères.
	/// </summary>
	public static void WriteHorizontalBorder(this StreamWriter writer, char borderChar, int width) =>
		writer.WriteLine(new string(borderChar, width));

	/// <summary>
	/// Écrit une ligne vide encadrée.
	/// </summary>
	public static void WriteNothingWithBorder(this StreamWriter writer, char borderChar, int width) =>
		writer.WriteLine(borderChar + new string(' ', width - 2) + borderChar);

	/// <summary>
	/// Écrit les textes mis bout à bout dans le cadre, après <paramref name="leftPadding"/> espaces ;
	/// un texte trop long ou sur plusieurs lignes continue sur les lignes suivantes du cadre.
	/// </summary>
	public static void WriteDataWithBorder(this StreamWriter writer, char borderChar, int leftPadding, int width, params string?[] texts)
	{
		int inner = width - 2 - leftPadding;
		foreach (string line in string.Concat(texts).ReplaceLineEndings("\n").Split('\n'))
		{
			for (int start = 0; start == 0 || start < line.Length; start += inner)
			{
				string part = line.Substring(start, Math.Min(inner, line.Length - start));
				writer.WriteLine(borderChar + new string(' ', leftPadding) + part.PadRight(inner) + borderChar);
			}
		}
	}
}
