// Stand-in de l'API back-end de Lordaren : corps de la connexion.
namespace Lordaren.Backend.StandIn;

public sealed record LoginBody(string Application, string Login, string Password);
