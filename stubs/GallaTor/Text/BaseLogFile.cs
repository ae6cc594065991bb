// Tient lieu du framework GallaTor (non publié) : fichier de log encadré d'un en-tête et d'un pied.
using System.IO.Abstractions;
using Microsoft.Extensions.DependencyInjection;

namespace GallaTor.Text;

/// <summary>
/// Fichier de log dont l'en-tête est écrit à sa préparation et le pied à sa terminaison ;
/// entre les deux, d'autres écrivains (un logger) y ajoutent leurs lignes.
/// </summary>
public abstract class BaseLogFile
{
	private readonly IFileSystem _fileSystem;

	/// <summary>
	/// Constructeur de <see cref="BaseLogFile"/>.
	/// </summary>
	/// <param name="serviceProvider">Pour accéder au service <see cref="IFileSystem"/>.</param>
	protected BaseLogFile(IServiceProvider serviceProvider)
	{
		_fileSystem = serviceProvider.GetRequiredService<IFileSystem>();
	}

	/// <summary>
	/// Le chemin complet du fichier, connu après <see cref="Prepare"/>.
	/// </summary>
	public string FileName { get; private set; } = string.Empty;

	/// <summary>
	/// Crée le fichier (et son dossier, relatif au dossier du programme) et y écrit l'en-tête.
	/// </summary>
	public void Prepare(string directory, string fileName)
	{
		string dir = _fileSystem.Path.Combine(AppContext.BaseDirectory, directory);
		_fileSystem.Directory.CreateDirectory(dir);
		FileName = _fileSystem.Path.Combine(dir, fileName);
		using var writer = new StreamWriter(_fileSystem.File.Create(FileName));
		WriteLogHeader(writer);
	}

	/// <summary>
	/// Ajoute le pied du fichier.
	/// </summary>
	/// <param name="additionnalData">Les données propres au pied.</param>
	protected void InternalTerminate(object additionnalData)
	{
		using var writer = new StreamWriter(_fileSystem.File.Open(FileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
		WriteLogFooter(writer, additionnalData);
	}

	/// <summary>
	/// Écrit l'en-tête.
	/// </summary>
	protected abstract void WriteLogHeader(StreamWriter writer);

	/// <summary>
	/// Écrit le pied.
	/// </summary>
	protected abstract void WriteLogFooter(StreamWriter writer, object additionnalData);
}
