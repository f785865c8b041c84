/*
 * Drives the Heyzap ad SDK: on wake it starts the SDK and registers video display listeners, and
 * it shows or hides a bottom banner, interstitials and plain or rewarded video. It also keeps
 * countdown counters that callers step to decide when a prompt or ad is due. The static This lets
 * the static listener delegates reach the listener object and callback name that ShowVideoAd and
 * ShowRewardedVideoAd store. Banner and interstitial calls do nothing while Settings.adsDisabled
 * is set; the video calls do not check it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Heyzap;

public class PlatformAdsManager : MonoBehaviour
{
	/// <summary>
	/// Set in Awake; the listener delegates read everything through it, so they depend on Awake
	/// having run.
	/// </summary>
	public static PlatformAdsManager This;

	public string publisherID = "YOUR_HEYZAP_PUBLISHER_ID";
	int curInterstitialCounter = 0;
	public int interstitialCounter = 5; 
	int curVideoCounter = 0;
	public int videoCoounter = 7; 
	public int rateCounter = 1;
	/// <summary>
	/// Starts at zero and Awake leaves it there, so the first StepVideoCounter call past the 60
	/// gate drives it below zero; only ResetVideoCounterAfterNo raises it again, to 3.
	/// </summary>
	int curVideoCounterAfterNo = 0;
	int curRateCounter = 0;
	public int screenCounter = 2;
	int curScreenCounter = 0;

	public int videoLevelThreshold = 7;
	public float videoProgressThreshold = 80;

	[HideInInspector]
	public GameObject videoAdsListener = null;
	public string videoAdsCallback;

    /// <summary>
    /// A completed rewarded view calls the stored callback with true, and an incomplete one calls
    /// it with false and clears videoAdsPlaying. A failed fetch starts a new fetch, and an
    /// available ad sends OnVideoAdsAvailable when a listener is set. The first two cases expect
    /// ShowRewardedVideoAd to have stored a listener.
    /// </summary>
    HZIncentivizedAd.AdDisplayListener hzVideoListener = delegate(string adState, string adTag)
    {
		if(adState.Equals("incentivized_result_complete")) 
		{
			This.videoAdsListener.SendMessage(This.videoAdsCallback, true);
		}
		if(adState.Equals("incentivized_result_incomplete"))
		{
			This.videoAdsListener.SendMessage(This.videoAdsCallback, false);
			This.videoAdsPlaying = false;
		}
		if(adState.Equals("fetch_failed"))
		{
			HZIncentivizedAd.Fetch();
		}

		if(adState.Equals("available") && This.videoAdsListener != null)
		{
			This.videoAdsListener.SendMessage("OnVideoAdsAvailable");
		}
    };

    /// <summary>
    /// Registered on the plain video ad type, in InitAds: a closed video clears videoAdsPlaying
    /// and reaches the listener as a shown one.
    /// </summary>
    HZVideoAd.AdDisplayListener hzPlainVideoListener = delegate(string adState, string adTag)
    {
		if(adState.Equals("hide"))
		{
			This.videoAdsPlaying = false;
			This.videoAdsListener.SendMessage(This.videoAdsCallback, true);
		}
    };

	[HideInInspector]
	public bool videoAdsPlaying = false;


	/// <summary>
	/// Decrements first, then fires only on reaching exactly zero and refills from rateCounter;
	/// with rateCounter 1, every call returns true.
	/// </summary>
	public bool StepRateCounter()
	{
		curRateCounter--;
		if(curRateCounter == 0)
		{
			curRateCounter = rateCounter;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Counts down even on tutorial levels, which always return false, so the first call after the
	/// tutorial can fire at once. Example: screenCounter 2 and three tutorial calls leave -1; the
	/// next call leaves -2, returns true and refills to 2.
	/// </summary>
	public bool StepScreenCounter()
	{
		curScreenCounter--;
		if(Settings.level <= Settings.tutorialLevels)
		{
			return false;
		}
		if(curScreenCounter <= 0)
		{
			curScreenCounter = screenCounter;
			return true;
		}
		return false;
	}

	public void ResetInterstitialCounter()
	{
		curInterstitialCounter = interstitialCounter;
	}

	public bool StepInterstitialCounter()
	{
		curInterstitialCounter--;
		if(curInterstitialCounter == 0)
		{
			curInterstitialCounter = interstitialCounter;
			return true;
		}
		return false;
	}

	public void ResetVideoCounterAfterNo()
	{
		curVideoCounterAfterNo = 3;
		ResetVideoCounter();
	}

	public void ResetVideoCounter()
	{
		curVideoCounter = videoCoounter;
	}

	/// <summary>
	/// Progress is score as a percentage of curLevel, and below 60 nothing is counted. A result of
	/// 85 or more fires once the after-no countdown is at or below zero, and 60 or more fires once
	/// the regular countdown is. Both need curLevel at least videoLevelThreshold and refill only
	/// curVideoCounter. Example: level 10 and score 9 give 90, so it returns true if the after-no
	/// counter is at or below zero.
	/// </summary>
	public bool StepVideoCounter(int curLevel, int curScore)
	{
		float progress = curScore*100f/curLevel;
		if(progress < 60)
		{
			return false;
		}
		curVideoCounter--;
		curVideoCounterAfterNo--;

		if(progress >= 85 && curLevel >= videoLevelThreshold && curVideoCounterAfterNo <= 0)
		{
			curVideoCounter = videoCoounter;
			return true;
		}

		if(progress >= 60 && curVideoCounter <= 0 && curLevel >= videoLevelThreshold)
		{
			curVideoCounter = videoCoounter;
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Waits two seconds after Awake starts the SDK, registers both listeners, then requests an
	/// interstitial and a rewarded video through the availability checks with caching on.
	/// </summary>
	public IEnumerator InitAds()
	{
		yield return new WaitForSeconds(2);
		HZIncentivizedAd.SetDisplayListener(hzVideoListener);
		HZVideoAd.SetDisplayListener(hzPlainVideoListener);
		videoAdsPlaying = false;
		InterstitialAvailable(true);
		RewardedVideoAdAvailable(true);
	}

	public void RemoveAds()
	{
		HideBanner();
	}

	public void ShowBannerDelayed(float delay)
	{
		StartCoroutine(ShowBannerCoroutine(delay));
	}

	IEnumerator ShowBannerCoroutine(float delay){
		yield return new WaitForSeconds(delay);
		ShowBanner();
	}

	public void ShowBanner()
	{
		if(Settings.adsDisabled)
			return;

		HZBannerShowOptions showOptions = new HZBannerShowOptions();
		showOptions.Position = HZBannerShowOptions.POSITION_BOTTOM;
		HZBannerAd.ShowWithOptions(showOptions);
	}

	public void HideBanner()
	{
		if(Settings.adsDisabled)
			return;

		HZBannerAd.Hide();
	}

	public void ShowInterstitialDelayed(float delay)
	{
		StartCoroutine(ShowInterstitialCoroutine(delay));
	}
	
	IEnumerator ShowInterstitialCoroutine(float delay){
		yield return new WaitForSeconds(delay);
		ShowInterstitial();
	}

	public void ShowInterstitial()
	{
		if(Settings.adsDisabled)
			return;

		if(HZInterstitialAd.IsAvailable ()){
			// Show the ad when it's convenient for the user to take a break from the game.
			HZInterstitialAd.Show ();
			Settings.instance.TryToLockInput(1);
		}
	}

	/// <summary>
	/// Returns whether an interstitial is ready; when it is not and cache is true, it also starts a
	/// fetch so a later call can succeed.
	/// </summary>
	public bool InterstitialAvailable(bool cache)
	{
		if(Settings.adsDisabled)
			return false;

		if(!HZInterstitialAd.IsAvailable ()){
			// None ready yet, check again.
			if(cache)
			{
				HZInterstitialAd.Fetch ();
			}
			return false;
		}
		return true;
	}


	
	/// <summary>
	/// When no video is ready, nothing is shown and no listener is stored, so the caller never gets
	/// a callback.
	/// </summary>
	public void ShowVideoAd(GameObject listener, string callback)
	{
		if (HZVideoAd.IsAvailable ()){
			// Plays ads in-game.
			HZVideoAd.Show ();
			videoAdsListener = listener;
			videoAdsPlaying = true;
			videoAdsCallback = callback;
		}
	}
	
	public void ShowRewardedVideoAd(GameObject listener, string callback)
	{
		if (HZIncentivizedAd.IsAvailable ()){
			// Plays video ad. User recieves reward.
			HZIncentivizedAd.Show ();
			videoAdsListener = listener;
			videoAdsPlaying = true;
			videoAdsCallback = callback;
		}
	}

	public bool VideoAdAvailable(bool cache)
	{
		if(!HZVideoAd.IsAvailable ()){
			// None ready yet, check again.
			if(cache)
			{
				HZVideoAd.Fetch ();
			}
			return false;
		}
		return true;
	}

	public bool RewardedVideoAdAvailable(bool cache)
	{
		if(!HZIncentivizedAd.IsAvailable ()){
			// None ready yet, check again.
			if(cache)
			{
				HZIncentivizedAd.Fetch ();
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// Fills the counters from their inspector values before any Step call. The promotion block
	/// then runs only with ads enabled past level 1, passing the current Android activity and a URL
	/// to a static Java Call method.
	/// </summary>
	void Awake()
	{
		This = this;
		videoAdsListener = null;
		curInterstitialCounter = interstitialCounter;
		curVideoCounter = videoCoounter;
		curRateCounter = rateCounter;
		curScreenCounter = screenCounter;
		
		HeyzapAds.Start(publisherID, HeyzapAds.FLAG_NO_OPTIONS);
		StartCoroutine(InitAds());
		
		//Telbetor Promo
		if (!Settings.adsDisabled && Settings.level > 1)
		{
			TelbetorPromo.RequestTelbetorPromo();
			
			AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaClass promoClass = new AndroidJavaClass("com.telbetor.promotion.PromotionActivity");
			promoClass.CallStatic("Call", currentActivity, "http://promo.example/iphone/pushnotification/interstitiel_android.php?app=com.telbetor.jellyjump");
		}
	}

	void Update()
	{
	}
}
