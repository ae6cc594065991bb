// Tient lieu du framework GallaTor (non publié) : recherche des assemblys et des classes à enregistrer.
using System.IO.Enumeration;
using System.Reflection;

namespace GallaTor.Extensions;

/// <summary>
/// Extensions de <see cref="Assembly"/> pour les enregistrements par analyse des assemblys.
/// </summary>
public static class AssemblyExtensions
{
	/// <summary>
	/// Les assemblys du dossier de <paramref name="assembly"/> dont le nom de fichier répond à l'un des filtres (joker <c>*</c>).
	/// Une assembly déjà chargée est reprise telle quelle.
	/// </summary>
	public static IEnumerable<Assembly> GetSameDirectoryAssemblies(this Assembly assembly, params string[] fileNameFilters)
	{
		string directory = Path.GetDirectoryName(assembly.Location) ?? AppContext.BaseDirectory;
		Dictionary<string, Assembly> loaded = AppDomain.CurrentDomain.GetAssemblies()
			.Where(a => !a.IsDynamic)
			.GroupBy(a => a.GetName().Name!)
			.ToDictionary(g => g.Key, g => g.First());
		List<Assembly> result = [];
		foreach (string file in Directory.GetFiles(directory, "*.dll").Order())
		{
			string fileName = Path.GetFileName(file);
			if (!fileNameFilters.Any(f => FileSystemName.MatchesSimpleExpression(f, fileName)))
				continue;
			AssemblyName name = AssemblyName.GetAssemblyName(file);
			result.Add(loaded.TryGetValue(name.Name!, out Assembly? known) ? known : Assembly.LoadFrom(file));
		}
		return result;
	}

	/// <summary>
	/// Le nom court de l'assembly.
	/// </summary>
	public static string GetCompactName(this Assembly assembly) => assembly.GetName().Name ?? assembly.FullName ?? string.Empty;

	/// <summary>
	/// Les classes de l'assembly qui implémentent ou dérivent de <typeparamref name="T"/>.
	/// </summary>
	public static IEnumerable<Type> DiscoverClasses<T>(this Assembly assembly) =>
		assembly.GetTypes().Where(t => t.IsClass && typeof(T).IsAssignableFrom(t));
}
