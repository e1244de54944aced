// Stand-in for Unity's Social API on its local platform (UnityEngine.Social, UnityEngine.SocialPlatforms)
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string userName { get; }
		string id { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		void Authenticate( Action<bool> callback );
		bool authenticated { get; }
	}

	public interface IAchievement
	{
		string id { get; }
	}
}

namespace UnityEngine
{
	public static class Social
	{
		class LocalUser : ILocalUser
		{
			public bool authenticated { get; set; }
			public string userName { get { return authenticated ? "Local Player" : ""; } }
			public string id { get { return authenticated ? "1" : "0"; } }

			public void Authenticate( Action<bool> callback )
			{
				authenticated = true;
				callback( true );
			}
		}

		class Achievement : IAchievement
		{
			public string id { get; set; }
		}

		static LocalUser User = new LocalUser();
		static Dictionary<string, long> Scores = new Dictionary<string, long>();
		static Dictionary<string, Achievement> Achievements = new Dictionary<string, Achievement>();

		static Social()
		{
			EngineHost.OnReset += () => { User = new LocalUser(); Scores.Clear(); Achievements.Clear(); };
		}

		public static ILocalUser localUser { get { return User; } }

		public static void ReportScore( long score, string board, Action<bool> callback )
		{
			bool ok = User.authenticated;
			if ( ok )
			{
				Scores[board] = score;
			}
			callback( ok );
		}

		public static void ReportProgress( string achievementID, double progress, Action<bool> callback )
		{
			bool ok = User.authenticated;
			if ( ok )
			{
				// The progress value is dropped and only the id is kept, where Unity's
				// IAchievement also records percentCompleted.
				Achievements[achievementID] = new Achievement { id = achievementID };
			}
			callback( ok );
		}

		public static void LoadAchievements( Action<IAchievement[]> callback ) { callback( new List<IAchievement>( Achievements.Values ).ToArray() ); }

		public static void ShowAchievementsUI() { Debug.Log( "Social: the achievements screen would open" ); }
		public static void ShowLeaderboardUI() { Debug.Log( "Social: the leaderboard screen would open" ); }
	}
}
