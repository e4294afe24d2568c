// Stand-in for the GameSparks SDK's server messages (GameSparks.Api.Messages). SplashScreen and
// ViewLeaderboard import the namespace and use nothing from it; offline the server sends nothing.
namespace GameSparks.Api.Messages
{
	public class ScriptMessage
	{
	}
}
