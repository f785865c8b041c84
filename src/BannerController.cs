/*
 * Shows one of three banners under a shared root and hides it again, through static methods that
 * all reach the instance Start stores in This, so Start must run first. Each Show method activates
 * the root, enables the appear tween, disables the disappear tween and leaves exactly one banner
 * active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BannerController : MonoBehaviour {

	public static BannerController This;
    public UIScaleTween bannerAppearTween;
    public UIScaleTween bannerDisappearTween;
	public GameObject bannerRoot;
	public GameObject rateBanner;
	public GameObject reviweBanner;
	public GameObject screenshotBanner;
	private List<GameObject> banners = new List<GameObject>();

	// Use this for initialization
	void Start () {
		This = this;
		bannerRoot.SetActive (false);
		rateBanner.SetActive (false);
		reviweBanner.SetActive (false);
		screenshotBanner.SetActive (false);
		banners.Add (rateBanner);
		banners.Add (reviweBanner);
		banners.Add (screenshotBanner);

	}

	public static void ShowRandom()
	{
		This.bannerRoot.SetActive (true);
		This.bannerAppearTween.enabled = true;
		This.bannerDisappearTween.enabled = false;
		This.rateBanner.SetActive (false);
		This.reviweBanner.SetActive (false);
		This.screenshotBanner.SetActive (false);

		// Int Random.Range excludes the upper bound, so with the three banners added in Start the
		// index is 0, 1 or 2.
		var banner = Random.Range (0, This.banners.Count);

		This.banners [banner].SetActive (true);


	}

	public static void ShowRate()
	{
		This.bannerRoot.SetActive (true);
		This.bannerAppearTween.enabled = true;
		This.bannerDisappearTween.enabled = false;
		This.rateBanner.SetActive (true);
		This.reviweBanner.SetActive (false);
		This.screenshotBanner.SetActive (false);
	}

	public static void ShowReviwe()
	{
		This.bannerRoot.SetActive (true);
		This.bannerAppearTween.enabled = true;
		This.bannerDisappearTween.enabled = false;
		This.rateBanner.SetActive (false);
		This.reviweBanner.SetActive (true);
		This.screenshotBanner.SetActive (false);
	}

	public static void ShowScreenshot()
	{
		This.bannerRoot.SetActive (true);
		This.bannerAppearTween.enabled = true;
		This.bannerDisappearTween.enabled = false;
		This.rateBanner.SetActive (false);
		This.reviweBanner.SetActive (false);
		This.screenshotBanner.SetActive (true);
	}

	public static void HideBanner()
	{
		This.bannerAppearTween.enabled = false;
		This.bannerDisappearTween.enabled = true;
        // Hands GameManager the root, false, and the disappear tween's delay plus duration as the
        // wait, e.g. 0.2 + 0.5 = 0.7 seconds.
        GameManager.This.EnableObject(This.bannerRoot, This.bannerDisappearTween.delay + This.bannerDisappearTween.time, false);
	}

	/// <summary>
	/// Must be run as a coroutine; after one second it only swaps the tweens and does not touch the
	/// root.
	/// </summary>
	public static IEnumerator HideBannerDelayed()
	{
		yield return new WaitForSeconds (1.0f);
        This.bannerAppearTween.enabled = false;
        This.bannerDisappearTween.enabled = true;
    }
}
