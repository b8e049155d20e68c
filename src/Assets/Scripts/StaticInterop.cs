/*
 * Wraps a Google Mobile Ads interstitial and banner in static calls, and forwards their events to
 * delegate fields that game code assigns. CallLoadMainAd and CallLoadBannerAd create the ad
 * object, subscribe the Handle* methods and send a request. If an ad is already usable, they
 * report ready at once instead. Each Handle* method routes through a UnityOn* method, which
 * invokes the matching delegate only when one is set. Clear* drops the listeners, and CallDestroy*
 * releases the ad and nulls its field so the next load builds a new one. The remaining methods
 * open store or profile pages through URLs and Android JNI.
 */
using UnityEngine;
using System;
using GoogleMobileAds;
using GoogleMobileAds.Api;

public class StaticInterop
{
	/// <summary>
	/// The callback fields hold one listener each, and assigning with = replaces the previous one;
	/// ClearMainAds and ClearBannerAds set them back to null.
	/// </summary>
	public delegate void CallbackArg0();
	public static CallbackArg0 _onMainAdReady;
	public static CallbackArg0 _onMainAdClosed;
	public static CallbackArg0 _onMainAdNavigated;
	public static CallbackArg0 _onBannerAdReady;
	public static CallbackArg0 _onBannerAdClosed;
	/// <summary>
	/// Null until a load call creates it, and null again after the matching destroy call; every
	/// show, hide and load method checks for null first.
	/// </summary>
	private static InterstitialAd _mainAd;
	private static BannerView _bannerAd;
	
	public static void ClearMainAds()
	{
	  _onMainAdNavigated = null;
	  _onMainAdClosed = null;
	  _onMainAdReady = null;
	}
	
	public static void ClearBannerAds()
	{
	  _onBannerAdReady = null;
	  _onBannerAdClosed = null;
	}

	public static void CallShowMainAd()
	{
		// Calling this before the ad has loaded does nothing, so callers should wait for
		// _onMainAdReady.
		if(_mainAd != null && _mainAd.IsLoaded())
		{
			_mainAd.Show();
		}
	}

	public static void CallShowBannerAd()
	{
		if(_bannerAd != null)
		{
			_bannerAd.Show();
		}
	}
	
	public static void CallHideBannerAd()
	{
		if(_bannerAd != null)
		{
			_bannerAd.Hide();
		}
	}
	
	public static void CallLoadMainAd()
	{
		// An interstitial that is already loaded is reported ready immediately and no new request
		// is sent, so a caller waiting on _onMainAdReady still gets the callback.
		if(_mainAd != null && _mainAd.IsLoaded())
		{
			UnityOnMainAdReady();
			return;
		}
		_mainAd = new InterstitialAd("YOUR_INTERSTITIAL_AD_UNIT_ID");
		_mainAd.OnAdLoaded += HandleInterstitialLoaded;
		_mainAd.OnAdClosed += HandleInterstitialClosed;
		_mainAd.OnAdLeavingApplication += HandleInterstitialLeftApplication;
		_mainAd.LoadAd(createAdRequest());
	}
	
	public static void CallLoadBannerAd()
	{
		// Any existing banner counts as ready here, whether or not its own load has completed.
		if(_bannerAd != null)
		{
			UnityOnBannerAdReady();
			return;
		}
		_bannerAd = new BannerView("YOUR_BANNER_AD_UNIT_ID",
			AdSize.Banner, AdPosition.Top);
		_bannerAd.OnAdLoaded += HandleBannerLoaded;
		_bannerAd.OnAdClosed += HandleBannerClosed;
		_bannerAd.LoadAd(createAdRequest());
	}
	
	public static void CallOpenFacebookProfile()
	{
		// Asks the current activity's PackageManager for all installed packages and checks each
		// name in turn. On the first match it opens the app URL scheme; otherwise it falls back to
		// the web page.
		AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		
		AndroidJavaObject PackageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager");
		AndroidJavaObject pckInfo = PackageManager.Call<AndroidJavaObject>("getInstalledPackages",0);
		int count = pckInfo.Call<int>("size");
		for(int i=0; i<count; i++)
		{
			AndroidJavaObject pckInfo2 = pckInfo.Call<AndroidJavaObject>("get", i);
			string packageName = pckInfo2.Get<string>("packageName");
			if(packageName.CompareTo("com.facebook.katana") == 0)
			{
				Application.OpenURL("fb://page/YOUR_FACEBOOK_PAGE_ID");
				return;
			}
			
		}
		Application.OpenURL("https://facebook.com/ExampleGamePage");
	}
	
	/// <summary>
	/// Subscribed in CallLoadMainAd; the SDK raises these events, and each handler only forwards to
	/// the matching UnityOn* method.
	/// </summary>
	public static void HandleInterstitialLoaded(object sender, EventArgs args)
	{
		UnityOnMainAdReady();
	}
	public static void HandleInterstitialClosed(object sender, EventArgs args)
	{
		UnityOnMainAdClosed();
	}
	public static void HandleInterstitialLeftApplication(object sender, EventArgs args)
	{
		UnityOnMainAdNavigated();
	}
	private static AdRequest createAdRequest()
	{
		// Every interstitial and banner request carries this same fixed set of keywords, targeting
		// flags and extras.
		return new AdRequest.Builder().AddKeyword("game").AddKeyword("racing").AddKeyword("simulation").SetGender(Gender.Male).TagForChildDirectedTreatment(false).AddExtra("color_bg", "000000").Build();
	}
	
	
	public static void HandleBannerLoaded(object sender, EventArgs args)
	{
		UnityOnBannerAdReady();
	}
	public static void HandleBannerClosed(object sender, EventArgs args)
	{
		UnityOnBannerAdClosed();
	}
	
	public static void CallDestroyMainAd()
	{
		if(_mainAd != null)
		{
			_mainAd.Destroy();
			// Clearing the field makes the next CallLoadMainAd build a fresh interstitial instead
			// of checking a destroyed one.
			_mainAd = null;
		}
	}
	public static void CallDestroyBannerAd()
	{
		if(_bannerAd != null)
		{
			_bannerAd.Destroy();
			_bannerAd = null;
		}
	}

	public static void CallShowDetailStorePage()
	{	
		// The global store flag picks which store's URL scheme opens the same package's detail
		// page.
		if(PTSGlobals.GooglePlay)
		{
			Application.OpenURL("market://details?id=com.jallerel.pts");
		}
		else
		{
			Application.OpenURL("amzn://apps/android?p=com.jallerel.pts");
		}
	}

	public static void UnityOnMainAdReady()
	{
	  // The null check lets ad events that arrive with no listener assigned be dropped silently.
	  if (StaticInterop._onMainAdReady != null)
	  {
	    StaticInterop._onMainAdReady();
	  }
	}
	
	public static void UnityOnMainAdClosed()
	{
	  if (StaticInterop._onMainAdClosed != null)
	  {
	    StaticInterop._onMainAdClosed();
	  }
	}

	public static void UnityOnMainAdNavigated()
	{
	  if (StaticInterop._onMainAdNavigated != null)
	  {
	    StaticInterop._onMainAdNavigated();
	  }
	}
	
	public static void UnityOnBannerAdReady()
	{
	  if (StaticInterop._onBannerAdReady != null)
	  {
	    StaticInterop._onBannerAdReady();
	  }
	}
	
	public static void UnityOnBannerAdClosed()
	{
	  if (StaticInterop._onBannerAdClosed != null)
	  {
	    StaticInterop._onBannerAdClosed();
	  }
	}
}
