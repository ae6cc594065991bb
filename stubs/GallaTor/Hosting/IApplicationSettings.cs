// Tient lieu du framework GallaTor (non publié) : marque des classes de paramètres de l'application.
namespace GallaTor.Hosting;

/// <summary>
/// Une classe de paramètres de l'application : <see cref="LoggedHostApplicationBuilder"/> la lie à la section
/// de la configuration qui porte son nom et l'enregistre comme <c>IOptions&lt;T&gt;</c>.
/// </summary>
public interface IApplicationSettings
{
}
