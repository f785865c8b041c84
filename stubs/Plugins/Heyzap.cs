// Stands in for the Heyzap ads SDK (HeyzapAds, interstitial, video, incentivized and banner ads).
// Nothing is shown: each call reports what it was asked to do, and fetched ads and results arrive
// at the start of the next frame.
using System;
using UnityEngine;

namespace Heyzap
{
	public static class HeyzapAds
	{
		public const int FLAG_NO_OPTIONS = 0;

		public static void Start(string publisherId, int options)
		{
			Debug.Log("[ads] start, publisher " + publisherId + ", options " + options);
		}
	}

	// One ad type: a fetch makes an ad available next frame, a show uses it up.
	internal sealed class AdSlot
	{
		readonly string kind;
		bool available;

		internal AdSlot(string kind)
		{
			this.kind = kind;
		}

		internal bool IsAvailable => available;

		internal void Fetch(Action onAvailable)
		{
			Debug.Log("[ads] fetch " + kind);
			Engine.Later(() =>
			{
				available = true;
				onAvailable?.Invoke();
			});
		}

		internal bool Show()
		{
			if (!available)
			{
				Debug.Log("[ads] show " + kind + ": none available");
				return false;
			}
			available = false;
			Debug.Log("[ads] show " + kind);
			return true;
		}
	}

	public static class HZInterstitialAd
	{
		static readonly AdSlot slot = new AdSlot("interstitial");

		public static void Fetch() => slot.Fetch(null);
		public static bool IsAvailable() => slot.IsAvailable;
		// The SDK keeps one interstitial ready: a shown one is replaced.
		public static void Show()
		{
			if (slot.Show())
				Fetch();
		}
	}

	public static class HZVideoAd
	{
		public delegate void AdDisplayListener(string adState, string adTag);

		static readonly AdSlot slot = new AdSlot("video");
		static AdDisplayListener listener;

		public static void SetDisplayListener(AdDisplayListener displayListener)
		{
			listener = displayListener;
		}

		public static void Fetch() => slot.Fetch(null);
		public static bool IsAvailable() => slot.IsAvailable;

		// The video plays through and is closed ("hide") on the next frame.
		public static void Show()
		{
			if (slot.Show())
				Engine.Later(() => listener?.Invoke("hide", "default"));
		}
	}

	public static class HZIncentivizedAd
	{
		public delegate void AdDisplayListener(string adState, string adTag);

		const string Tag = "default";
		static readonly AdSlot slot = new AdSlot("incentivized");
		static AdDisplayListener listener;

		// Set by the host: the player closes the next incentivized ads before the end.
		public static bool closeEarly;

		public static void SetDisplayListener(AdDisplayListener displayListener)
		{
			listener = displayListener;
		}

		public static void Fetch() => slot.Fetch(() => listener?.Invoke("available", Tag));

		public static bool IsAvailable() => slot.IsAvailable;

		public static void Show()
		{
			if (!slot.Show())
				return;
			string result = closeEarly ? "incentivized_result_incomplete" : "incentivized_result_complete";
			Debug.Log("[ads] incentivized " + (closeEarly ? "closed early" : "watched to the end"));
			Engine.Later(() => listener?.Invoke(result, Tag));
		}
	}

	public class HZBannerShowOptions
	{
		public const string POSITION_BOTTOM = "bottom";

		public string Position;
	}

	public static class HZBannerAd
	{
		public static void ShowWithOptions(HZBannerShowOptions options)
		{
			Debug.Log("[ads] show banner at " + options.Position);
		}

		public static void Hide()
		{
			Debug.Log("[ads] hide banner");
		}
	}
}
