// Components and calls that the scene's objects use, on the scene the host builds.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>Records the messages the game sends it.</summary>
public class Listener : MonoBehaviour
{
    /// <summary>
    /// Entries are appended in arrival order, and the tests compare whole sequences against this
    /// list. The handlers below are private, so they can only be reached by their message names.
    /// </summary>
    public readonly List<string> Got = new List<string>();
    void OnMoveTween() { Got.Add("move"); }
    void OnRotateTween() { Got.Add("rotate"); }
    void OnScaleStart() { Got.Add("scale start"); }
    void Scaled() { Got.Add("scaled"); }
    void OnPostBoxOpened() { Got.Add("opened"); }
    /// <summary>
    /// The bool is written with its default formatting, so a call with true records "rewarded
    /// True".
    /// </summary>
    void Rewarded(bool watched) { Got.Add("rewarded " + watched); }
}

/// <summary>
/// xUnit runs the tests of one collection one after another, so these tests never touch the shared
/// scene at the same time.
/// </summary>
[Collection("scene")]
public class SceneJobsTests : InScene
{
    /// <summary>
    /// The component is added while the object is still inactive. It only becomes active once it is
    /// fully set up.
    /// </summary>
    static Listener NewListener()
    {
        GameObject go = Make("Listener");
        Listener l = go.AddComponent<Listener>();
        go.SetActive(true);
        return l;
    }

    /// <summary>
    /// The name must match exactly. Instantiated copies carry Unity's "(Clone)" suffix, which is
    /// why callers pass names like "Spark(Clone)".
    /// </summary>
    static int Count(string name) { return Engine.SceneObjects().Count(g => g.name == name); }

    [Fact]
    public void BannersAppearAndHideWithTheirTweens()
    {
        GameObject root = Find("BannerRoot");
        Assert.False(root.activeSelf);
        // Each show call replaces the previous text. Only the newest banner's Text child is left,
        // as the loop asserts.
        var shows = new (System.Action show, string banner)[]
        {
            (BannerController.ShowRate, "RateBanner"), (BannerController.ShowReviwe, "ReviweBanner"), (BannerController.ShowScreenshot, "ScreenshotBanner"),
        };
        foreach (var s in shows)
        {
            s.show();
            Assert.True(root.activeSelf);
            Assert.Equal(new[] { s.banner }, root.GetComponentsInChildren<Text>().Select(t => t.name));
        }
        BannerController.ShowRandom();
        Assert.Single(root.GetComponentsInChildren<Text>());

        // The show tween starts from zero scale and takes between 0.25 s and 0.5 s: it is partway
        // at 0.25 s and full at 0.5 s.
        Assert.Equal(0f, root.transform.localScale.x);
        Wait(0.25f);
        Assert.InRange(root.transform.localScale.x, 0.1f, 0.9f);
        Wait(0.25f);
        Assert.Equal(Vector3.one, root.transform.localScale);

        // Hiding shrinks the banner over between 0.25 s and 0.45 s. The root is deactivated only
        // at the end, back at zero scale.
        BannerController.HideBanner();
        Wait(0.25f);
        Assert.True(root.activeSelf);
        Assert.InRange(root.transform.localScale.x, 0.1f, 0.9f);
        Wait(0.2f);
        Assert.False(root.activeSelf);
        Assert.Equal(0f, root.transform.localScale.x);
    }

    [Fact]
    public void CrossPromoFadesInCountsDisplaysOpensAndCloses()
    {
        // The feed allows two displays of the single "jelly" app. Each load below reads it again.
        Promo.List = "<apps><app><id>jelly</id><repeat>2</repeat><image>http://promo.example/img.png</image><package>http://store.example/x</package></app></apps>";
        Engine.Load(Scene.Build);
        GameObject root = Find("PromoRoot");
        Image image = Find("PromoImage").GetComponent<Image>();
        Until(() => root.activeSelf);
        // The sprite is built from the downloaded image, so it has the served image's size.
        Assert.Equal((Promo.Width, Promo.Height), (image.sprite.texture.width, image.sprite.texture.height));
        // The display count is kept as JSON in PlayerPrefs and has been raised to 1 by the time
        // the root shows.
        Assert.Contains("\"displays\":1,\"id\":\"jelly\"", PlayerPrefs.GetString("CROSS_PROMO_DISPLAYS", ""));
        // The image fades in over about one second: roughly half alpha at 0.5 s, full at 1.1 s.
        // The background settles at 0.8.
        Wait(0.5f);
        Assert.InRange(image.color.a, 0.3f, 0.7f);
        Wait(0.6f);
        Assert.Equal(1f, image.color.a);
        Assert.Equal(0.8f, Find("PromoBackground").GetComponent<Image>().color.a, 3);

        // The store link opens between 2.9 s and 3.1 s after the click, not at once.
        EventSystem.Click(Find("PromoInstall"));
        Wait(2.9f);
        Assert.DoesNotContain("[url] open", Logged());
        Wait(0.2f);
        Assert.Contains("[url] open http://store.example/x", Logged());

        // Cancelling fades out on the same timing, then deactivates the root.
        EventSystem.Click(Find("PromoCancel"));
        Wait(0.5f);
        Assert.InRange(image.color.a, 0.3f, 0.7f);
        Wait(0.6f);
        Assert.False(root.activeSelf);

        // The second launch shows it again; after repeat displays it stays away.
        Engine.Load(Scene.Build);
        Until(() => Find("PromoRoot").activeSelf);
        Assert.Contains("\"displays\":2,\"id\":\"jelly\"", PlayerPrefs.GetString("CROSS_PROMO_DISPLAYS", ""));
        // The served count is read before the third load. Waiting for it to grow shows the feed
        // was fetched again.
        int served = Promo.Served;
        Engine.Load(Scene.Build);
        Until(() => Promo.Served > served);
        // Lets half a second pass with a condition that never holds, giving the promo time to
        // appear if it were going to.
        Until(() => false, 0.5);
        // With displays already at repeat (2), the promo stays hidden and the stored count stays
        // at 2.
        Assert.False(Find("PromoRoot").activeSelf);
        Assert.Contains("\"displays\":2,", PlayerPrefs.GetString("CROSS_PROMO_DISPLAYS", ""));
    }

    [Fact]
    public void TweenComponentsAnimateAndReport()
    {
        Listener l = NewListener();
        GameObject spark = Make("Spark");
        // Registers the spark as a prefab, so the move tween's end effect produces "Spark(Clone)"
        // objects that Count can find.
        Engine.Prefab(spark);
        Transform a = Make("A").transform, b = Make("B").transform;
        a.position = new Vector3(1, 0, 0);
        b.position = new Vector3(3, 0, 0);

        MoveTween move = Make("Move").AddComponent<MoveTween>();
        move.startMovePos = a;
        move.endMovePos = b;
        // With delay 0.3 and time 0.3, the move is still at its start at 0.25 s and done by 0.6 s.
        // The spark appears at vfxTime 0.2, before the move begins.
        move.delay = 0.3f;
        move.time = 0.3f;
        move.vfxTime = 0.2f;
        move.tweenEndVFX = spark;
        move.tweenEndVFXPos = b;
        RotateTween rotate = Make("Rotate").AddComponent<RotateTween>();
        rotate.angle = 90;
        rotate.time = 0.5f;
        ScaleTween scale = Make("Scale").AddComponent<ScaleTween>();
        // The start scale is applied when the object activates, before any wait. A Vector2 leaves
        // z at 0.
        scale.startScale = new Vector2(0.5f, 0.5f);
        scale.endScale = new Vector2(2, 2);
        scale.time = 0.5f;
        scale.onStartListener = l.gameObject;
        ScaleTween punch = Make("Punch").AddComponent<ScaleTween>();
        // The punch scale swings away from 1 and returns to (1,1,0) when it ends, again with z 0.
        punch.isPunchScale = true;
        punch.endScale = new Vector2(0.3f, 0.3f);
        punch.time = 0.5f;
        punch.onStartListener = l.gameObject;

        // Passing true makes UI objects, so their transforms are RectTransforms. "From" sits 800
        // below "To", which stays at the origin.
        RectTransform from = (RectTransform)Make("From", true).transform, to = (RectTransform)Make("To", true).transform;
        from.anchoredPosition3D = new Vector3(0, -800, 0);
        UIMoveTween uiMove = Make("UIMove", true).AddComponent<UIMoveTween>();
        uiMove.startMovePos = from;
        uiMove.endMovePos = to;
        uiMove.time = 0.5f;
        UIRotateTween uiRotate = Make("UIRotate", true).AddComponent<UIRotateTween>();
        uiRotate.angle = 30;
        uiRotate.time = 0.5f;
        UIRotateTween uiShake = Make("UIShake", true).AddComponent<UIRotateTween>();
        uiShake.angle = 30;
        uiShake.time = 0.5f;
        // In punch mode the rotation swings away from zero and returns to 0 instead of holding the
        // angle.
        uiShake.punchMode = true;
        UIScaleTween uiScale = Make("UIScale", true).AddComponent<UIScaleTween>();
        uiScale.startScale = new Vector3(0, 0, 1);
        uiScale.time = 0.3f;
        uiScale.listener = l.gameObject;
        // The end message is sent by this name, which is why Listener has a Scaled handler.
        uiScale.listenerMessage = "Scaled";
        GameObject tint = Make("UIColor", true);
        tint.AddComponent<Image>();
        UIImageColorTween color = tint.AddComponent<UIImageColorTween>();
        color.startColor = new Color(1, 0, 0, 0);
        color.endColor = new Color(0, 0, 1, 1);
        // The colour waits 0.3 s, so at 0.25 s the Image still shows startColor.
        color.delay = 0.3f;
        color.time = 0.3f;

        MonoBehaviour[] all = { move, rotate, scale, punch, uiMove, uiRotate, uiShake, uiScale, color };
        // All tweens are activated together, so their delays and times count from the same moment.
        foreach (MonoBehaviour m in all) m.gameObject.SetActive(true);
        // Listeners added after activation still receive the end messages.
        move.listeners.Add(l.gameObject);
        rotate.listeners.Add(l.gameObject);
        Assert.Equal(new Vector3(0.5f, 0.5f, 0), scale.transform.localScale);
        // Activation alone sends nothing. Both "scale start" messages arrive only within the first
        // 0.25 s.
        Assert.Empty(l.Got);

        Wait(0.25f);
        Assert.Equal(a.position, move.transform.position);
        Assert.Equal(1, Count("Spark(Clone)"));
        Assert.Equal(new[] { "scale start", "scale start" }, l.Got);
        Assert.NotEqual(1f, punch.transform.localScale.x);
        Assert.NotEqual(0f, uiShake.transform.localEulerAngles.z);
        Assert.Equal(color.startColor, tint.GetComponent<Image>().color);

        Wait(0.75f);
        Assert.Equal(b.position, move.transform.position);
        Assert.Equal(90f, rotate.transform.localEulerAngles.z, 3);
        Assert.Equal(new Vector3(2, 2, 0), scale.transform.localScale);
        Assert.Equal(new Vector3(1, 1, 0), punch.transform.localScale);
        Assert.Equal(Vector3.zero, uiMove.transform.localPosition);
        Assert.Equal(30f, uiRotate.transform.localEulerAngles.z, 3);
        Assert.Equal(0f, uiShake.transform.localEulerAngles.z, 3);
        Assert.Equal(Vector3.one, uiScale.transform.localScale);
        Assert.Equal(color.endColor, tint.GetComponent<Image>().color);
        // Skip(2) drops the two start messages. The end messages are sorted because their order
        // across components is not fixed.
        Assert.Equal(new[] { "move", "rotate", "scaled" }, l.Got.Skip(2).OrderBy(s => s));
        // The spark is spawned only once over the whole run.
        Assert.Equal(1, Count("Spark(Clone)"));
    }

    [Fact]
    public void PostBoxStatesSpawnTheEffectAndOpen()
    {
        Animator animator = ColorScheme.currentScheme.postboxGO.GetComponent<Animator>();
        // The first behaviour on the "open_b" state is the open state that receives the listener
        // and the object to disable.
        PostBoxOpenState open = (PostBoxOpenState)animator.states["open_b"][0];
        Listener l = NewListener();
        GameObject lid = Make("Lid");
        lid.SetActive(true);
        open.listener = l.gameObject;
        open.go2Disable = lid;

        ColorScheme.currentScheme.unlockSceneGO.SetActive(true);

        // The effect comes once its state has lasted vfxPrefabTime (0.5 s), not when it ends.
        animator.SetBool("start_b", true);
        Wait(0.4f);
        Assert.Equal(0, Count("PostBoxVFX(Clone)"));
        Wait(0.2f);
        Assert.Equal(1, Count("PostBoxVFX(Clone)"));
        // Clearing the flag after the effect appears neither removes it nor spawns another.
        animator.SetBool("start_b", false);
        Assert.Equal(1, Count("PostBoxVFX(Clone)"));

        Assert.Empty(l.Got);
        // The "opened" message is delivered as soon as the flag is set, with no wait.
        animator.SetBool("open_b", true);
        Assert.Equal(new[] { "opened" }, l.Got);
        // The lid is deactivated within 0.6 s of opening.
        Wait(0.6f);
        Assert.False(lid.activeSelf);
    }

    [Fact]
    public void AdsShowThroughTheSdkUnlessDisabled()
    {
        PlatformAdsManager ads = PlatformAdsManager.This;
        Listener l = NewListener();
        // Availability is checked only after 2.1 s and one frame have passed.
        Wait(2.1f);
        ads.VideoAdAvailable(true);
        Frames(1);
        Assert.True(ads.InterstitialAvailable(false) && ads.RewardedVideoAdAvailable(false) && ads.VideoAdAvailable(false));

        ads.ShowBanner();
        ads.HideBanner();
        ads.ShowInterstitial();
        ads.ShowVideoAd(l.gameObject, "Rewarded");
        // One frame later the plain video has already finished playing.
        Frames(1);
        Assert.False(ads.videoAdsPlaying);
        ads.ShowRewardedVideoAd(l.gameObject, "Rewarded");
        Frames(1);
        string log = Logged();
        // Each SDK call is logged as an "[ads]" line ending in a newline.
        foreach (string shown in new[] { "show banner at bottom", "hide banner", "show interstitial", "show video", "show incentivized" })
            Assert.Contains("[ads] " + shown + "\n", log);
        Assert.DoesNotContain(": none available", log);
        // Input is still locked after the rewarded video.
        Assert.True(Settings.instance.inputLocked);
        // Both video kinds reward the listener with true.
        Assert.Equal(new[] { "rewarded True", "rewarded True" }, l.Got);

        Settings.adsDisabled = true;
        // Clearing the captured output means only what follows is checked for "[ads]" lines.
        Out.GetStringBuilder().Clear();
        ads.ShowBanner();
        ads.HideBanner();
        // Even given 0.5 s, the delayed interstitial never reaches the SDK once ads are disabled.
        ads.ShowInterstitialDelayed(0.1f);
        Assert.False(ads.InterstitialAvailable(true));
        Wait(0.5f);
        Assert.DoesNotContain("[ads]", Logged());
    }

    [Fact]
    public void AnOwnedRemoveAdsProductAtStartHidesTheBanner()
    {
        // Resets IsInitialized through reflection, so the reload does not find the IAP manager
        // already set up.
        Set(typeof(PlatformIAPManager), "IsInitialized", false);
        // The purchase is recorded before the scene loads, so startup sees it already owned.
        AndroidInAppPurchaseManager.instance.inventory.MarkPurchased("remove_ads");
        Engine.Load(Scene.Build);
        Wait(0.2f);
        Assert.Contains("[ads] hide banner", Logged());
        // Startup hides the banner and disables ads. Later ShowBanner calls then write nothing.
        Assert.True(Settings.adsDisabled);
        PlatformAdsManager.This.ShowBanner();
        Assert.DoesNotContain("[ads] show banner", Logged());
    }
}
