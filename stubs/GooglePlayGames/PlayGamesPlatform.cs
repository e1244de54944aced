// Stand-in for Google Play Games services (GooglePlayGames): Social stays on its local platform
namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		/// <summary>
		/// Does not make itself Social.Active, unlike the real Activate.
		/// </summary>
		public static PlayGamesPlatform Activate() { return new PlayGamesPlatform(); }
	}
}
