/*
 * Spaces Chartboost interstitial ads at the level-complete location using a frame timer. Update
 * adds frame time while ads are enabled and asks for a cache once the timer passes the separation
 * time minus the cache lead. ShowVideoAd only presents an ad once the separation time has passed.
 */
using UnityEngine;
using ChartboostSDK;

public class AdsInterface : MonoBehaviour {

	public bool EnableAds;
	public float AdSeperationTime = 60.0f;
	public float CacheTime = 10.0f;
	private float AdsTimer;
	private bool Cached;
	
	//public static property
	public static AdsInterface instance { get; private set; }
	
	public void CacheVideoAd() {

		if(CanShowAd()) {
			Chartboost.cacheInterstitial(CBLocation.LevelComplete);
			Cached = true;
		}
	}
	
	public void ShowVideoAd() {

		if(CanShowAd()) {
			// present the ad
			Chartboost.showInterstitial(CBLocation.LevelComplete);
			// Setting the timer back to zero restarts the full separation wait, and clearing
			// Cached lets Update request a cache again.
			AdsTimer = 0.0f;
			Cached = false;
		}
	}
	
	private bool CanShowAd() {
		if(EnableAds && AdsTimer >= AdSeperationTime) {
			return true;
		}
		return false;
	}

	// Use this for initialization
	void Awake () {
		instance = this;
	}
	
	// Update is called once per frame
	void Update () {
		if(EnableAds)
		{
			AdsTimer += Time.deltaTime;

			if(!Cached && AdsTimer > (AdSeperationTime - CacheTime))
			{
				CacheVideoAd();
			}
		}
	}
}
