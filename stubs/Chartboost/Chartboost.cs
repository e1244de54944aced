// Stand-in for the Chartboost ad SDK (ChartboostSDK): interstitials are cached and shown as log lines
using UnityEngine;

namespace ChartboostSDK
{
	public class CBLocation
	{
		public static readonly CBLocation LevelComplete = new CBLocation( "Level Complete" );

		readonly string Name;

		CBLocation( string name ) { Name = name; }

		public override string ToString() { return Name; }
	}

	public static class Chartboost
	{
		public static void cacheInterstitial( CBLocation location ) { Debug.Log( "Chartboost: interstitial cached at " + location ); }
		/// <summary>
		/// Only logs; the real SDK displays the ad.
		/// </summary>
		public static void showInterstitial( CBLocation location ) { Debug.Log( "Chartboost: interstitial shown at " + location ); }
	}
}
