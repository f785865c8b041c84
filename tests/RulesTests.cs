// The rules the jobs rest on, checked on the loaded scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// xunit runs tests in one collection one after another, which these tests need because they share
/// the loaded scene and static Settings.
/// </summary>
[Collection("scene")]
public class RulesTests : InScene
{
    /// <summary>
    /// Calls step n times and writes T or F for each result; a step true on every third call with n
    /// 6 gives "FFTFFT".
    /// </summary>
    static string Steps(Func<bool> step, int n)
    {
        return string.Concat(Enumerable.Range(0, n).Select(i => step() ? "T" : "F"));
    }

    /// <summary>
    /// A tolerance of 1e-4 is used because float delays such as 0.65f are not exact.
    /// </summary>
    static bool In(float value, params float[] set) { return set.Any(s => Math.Abs(s - value) < 1e-4f); }

    [Fact]
    public void SocketSequenceFollowsTheLevelTiers()
    {
        // These are the delay sets for each tier: slow up to level 4, mixed for levels 5 to 7,
        // stream from 8 on.
        float[] slow = { 0.6f, 0.65f, 0.7f };
        float[] mixed = { 0.3f, 0.35f, 0.4f, 0.52f, 0.57f, 0.62f, 0.6f, 0.65f, 0.7f, 0.82f, 0.87f, 0.92f };
        float[] stream = { 0.6f, 0.3f, 0.36f, 0.42f, 0.82f, 0.52f, 0.58f, 0.64f };
        foreach (int level in new[] { 4, 5, 7, 8 })
        {
            Settings.SocketPair[] seq = Settings.GetSocketSequence(level);
            // Length is 2 × level + 10, so level 4 gives 18 and level 8 gives 26. The first delay
            // is always 0.1.
            Assert.Equal(level * 2 + 10, seq.Length);
            Assert.Equal(0.1f, seq[0].delay);
            for (int i = 1; i < seq.Length; i++)
            {
                float d = seq[i].delay;
                // In the mixed tier, odd indices may take any mixed delay, but even indices need
                // at least 0.6.
                if (level <= 4) Assert.True(seq[i].speed == 7f && In(d, slow), level + ": " + i);
                else if (level <= 7) Assert.True(In(d, mixed) && (i % 2 == 1 || d >= 0.6f), level + ": " + i);
                else Assert.True(In(d, stream), level + ": " + i);
                // A fast socket right after a slow one needs a delay of at least 0.52, whatever
                // the tier.
                if (!seq[i].slow && seq[i - 1].slow) Assert.True(d >= 0.52f - 1e-4f, level + ": fast after slow " + i);
            }
            // From level 5 on, at least one socket in the sequence is fast.
            if (level > 4) Assert.Contains(seq, p => !p.slow);
        }
    }

    [Fact]
    public void CoinSocketsComeByLevelTutorialAndSessions()
    {
        Settings s = Settings.instance;
        Director dir = ColorScheme.currentScheme.director;
        // With these fixed settings the expected T/F strings below leave nothing to chance; level
        // 4 then gets no coin socket.
        s.coinSocketProbability = 100;
        s.coinSocketProbabilitySameLevel = 0;
        Settings.level = 4;
        Assert.False(s.TryToSpawnCoinSocket(dir));

        // Level 5 forces the coin tutorial's socket, then waits its sessions.
        Settings.level = 5;
        Assert.True(s.TryToSpawnCoinSocket(dir));
        Assert.True(Settings.coinsTutorialInProgress);
        // Each step tries first and then advances the counter; seven falses show no coin comes
        // during the tutorial's sessions after the forced one.
        Assert.Equal("FFFFFFF", Steps(() => { bool c = s.TryToSpawnCoinSocket(dir); s.StepCoinSocketCounter(); return c; }, 7));

        // Each coin waits coinSocketSessionPlayed (2) sessions; after 4 on one level the same-level chance applies.
        Assert.Equal("TFFTFFTFFTFFTFFF", Steps(() => { bool c = s.TryToSpawnCoinSocket(dir); if (!c) s.StepCoinSocketCounter(); return c; }, 16));
    }

    [Fact]
    public void BuyLampOfferShowsFirstWhenCoinsReachTheSalePrice()
    {
        Settings s = Settings.instance;
        Settings.level = 4;
        Assert.False(s.StepBuyLampCounter());
        Settings.level = 5;
        // One coin below the sale price: no offer, and enoughCoins stays false.
        Settings.coins = s.lampUnlockSaleCost - 1;
        Assert.False(s.StepBuyLampCounter());
        Assert.False(Settings.enoughCoins);
        Settings.coins = s.lampUnlockSaleCost;
        // At the price the offer shows once, and the very next step returns false.
        Assert.True(s.StepBuyLampCounter());
        Assert.True(Settings.enoughCoins);
        Assert.False(s.StepBuyLampCounter());
    }

    [Fact]
    public void RandomSchemeNeverRepeatsAndHonoursAChosenLocation()
    {
        Settings s = Settings.instance;
        List<ColorScheme> picked = new List<ColorScheme>();
        for (int i = 0; i < 30; i++)
        {
            // Forcing changeSchemeIn to 1 before each read makes every read pick again. Across 30
            // picks, exactly three schemes must appear and no two in a row may be the same.
            Set(s, "changeSchemeIn", 1);
            picked.Add(Settings.randomScheme);
        }
        Assert.Equal(3, picked.Distinct().Count());
        for (int i = 1; i < picked.Count; i++) Assert.NotSame(picked[i - 1], picked[i]);

        // forceSchemeID 2 pins every pick to schemes[2]; -1 releases the pin, and the next pick
        // must differ from it.
        s.forceSchemeID = 2;
        Set(s, "changeSchemeIn", 1);
        Assert.All(Enumerable.Range(0, 5).Select(i => Settings.randomScheme), c => Assert.Same(s.schemes[2], c));
        s.forceSchemeID = -1;
        Set(s, "changeSchemeIn", 1);
        Assert.NotSame(s.schemes[2], Settings.randomScheme);
    }

    /// <summary>
    /// A negative toX swaps the ends, so the socket runs the other way. The tolerances are 0.3 for
    /// the same direction and 0.25 otherwise.
    /// </summary>
    static Socket NewSocket(float x, float toX, float speed)
    {
        Socket socket = Make("Socket").AddComponent<Socket>();
        socket.from = new Vector3(-toX, 0, 0);
        socket.to = new Vector3(toX, 0, 0);
        socket.moveSpeed = speed;
        socket.codirectionalTolerance = 0.3f;
        socket.noneCodirectionalTolerance = 0.25f;
        socket.transform.position = new Vector3(x, 0, 0);
        return socket;
    }

    [Fact]
    public void SocketMatchesByPredictedPlaceAndDirectionTolerance()
    {
        Fork fork = Make("Fork").AddComponent<Fork>();
        fork.plugTime = 0.15f;
        // Moving right at 2 it will be 0.3 further on: 0.27 short of the fork.
        Socket socket = NewSocket(-0.57f, 5, 2);
        // Only the fork's next direction changes between the two asserts, so the tolerance chosen
        // by direction decides the match at 0.27.
        fork.nextMovingLeft = false;
        Assert.False(socket.HasMatched(fork));
        fork.nextMovingLeft = true;
        Assert.True(socket.HasMatched(fork));
        // Under the fork now, but 0.6 past it by the time the plug is down.
        Assert.False(NewSocket(0, 5, 4).HasMatched(fork));
    }

    [Fact]
    public void SocketPassingTheForkByMoreThanOneAndAHalfFails()
    {
        Director dir = ColorScheme.currentScheme.director;
        Fork fork = Make("Fork").AddComponent<Fork>();
        dir.fork = fork;
        dir.levelStarted = true;
        // Speed 0 keeps each socket where it is placed; left runs from 5 to -5.
        Socket right = NewSocket(0, 5, 0), coin = NewSocket(0, 5, 0), left = NewSocket(0, -5, 0);
        coin.coinSocket = true;
        foreach (Socket s in new[] { right, coin, left })
        {
            s.director = dir;
            s.gameObject.SetActive(true);
        }
        Frames(2);
        // Right and left at ±1.45 stay within 1.5 and do not fail; the coin socket at 1.6 does not
        // fail either.
        right.transform.position = new Vector3(1.45f, 0, 0);
        left.transform.position = new Vector3(-1.45f, 0, 0);
        coin.transform.position = new Vector3(1.6f, 0, 0);
        Frames(1);
        Assert.False(dir.failed);
        // Moving left to -1.55 takes it past 1.5, so the level fails and the miss sound plays.
        left.transform.position = new Vector3(-1.55f, 0, 0);
        Frames(1);
        Assert.True(dir.failed);
        Assert.Contains("plays miss", Logged());
    }

    [Fact]
    public void DirectorSpeedAndDelayFollowTheLevelTiers()
    {
        Director dir = ColorScheme.currentScheme.director;
        // Each tuple is (level, speed multiplier, delay multiplier); the private values are read
        // by reflection and compared to 4 decimals.
        foreach (var tier in new[] { (13, 1f, 3f), (14, 1.15f, 2.5f), (22, 1.3f, 2f) })
        {
            Settings.level = tier.Item1;
            Assert.Equal(tier.Item2, (float)Get(dir, "socketSpeedMultiplier"), 4);
            Assert.Equal(tier.Item3, (float)Get(dir, "socketDelayMultiplier"), 4);
        }
    }

    [Fact]
    public void AdsCountersFollowTheirRules()
    {
        PlatformAdsManager ads = PlatformAdsManager.This;
        // The interstitial and rate counters both come true on every third step.
        Assert.Equal("FFTFFT", Steps(ads.StepInterstitialCounter, 6));
        Assert.Equal("FFTFFT", Steps(ads.StepRateCounter, 6));

        Settings.level = Settings.tutorialLevels;
        // At tutorialLevels the screen counter never fires. One level above, it fires every second
        // step, and either phase is accepted.
        Assert.Equal("FFFF", Steps(ads.StepScreenCounter, 4));
        Settings.level = Settings.tutorialLevels + 1;
        Assert.Contains(Steps(ads.StepScreenCounter, 4), new[] { "TFTF", "FTFT" });

        // Below 60 % progress nothing counts; from 60 % every videoCoounter-th (3rd) miss.
        Assert.Equal("FFFF", Steps(() => ads.StepVideoCounter(10, 5), 4));
        // 7 of 10 is 70 %, above the 60 % mark, so the third miss counts.
        Assert.Equal("FFT", Steps(() => ads.StepVideoCounter(10, 7), 3));
        // Never below videoLevelThreshold (7).
        Assert.Equal("FFFF", Steps(() => ads.StepVideoCounter(6, 6), 4));
        // From 85 % at once, unless the player said No: then after 3.
        ads.ResetVideoCounter();
        // 9 of 10 is 90 %, past 85 %, so the first step is already true.
        Assert.Equal("T", Steps(() => ads.StepVideoCounter(10, 9), 1));
        ads.ResetVideoCounterAfterNo();
        Assert.Equal("FFT", Steps(() => ads.StepVideoCounter(10, 9), 3));
    }

    [Fact]
    public void LitSchemesDoNotRepeatUntilAllAreUsed()
    {
        ColorScheme cs = ColorScheme.currentScheme;
        // The static history list is cleared by reflection so the test starts with no schemes
        // used.
        List<int> history = (List<int>)Get(typeof(ColorScheme), "lastUsedColorScheme");
        history.Clear();
        Func<int> turnOn = () =>
        {
            Call(cs, "TurnOnImpl");
            // The chosen scheme is the index whose background colour equals the camera's after
            // TurnOnImpl.
            return Array.FindIndex(cs.colors, c => c.background.color.Equals(Camera.main.backgroundColor));
        };
        Settings.level = 2;
        // At level 2, scheme 0 is used every time and nothing is recorded.
        Assert.Equal(new[] { 0, 0, 0 }, new[] { turnOn(), turnOn(), turnOn() });
        Assert.Empty(history);
        Settings.level = 3;
        // At level 3 the first pick is recorded; the next two take the other two schemes, after
        // which all three are used and the history is emptied.
        int first = turnOn();
        Assert.Equal(new[] { first }, history);
        Assert.Equal(new[] { 0, 1, 2 }, new[] { first, turnOn(), turnOn() }.OrderBy(i => i));
        Assert.Empty(history);
    }

    [Fact]
    public void SnappingPicksTheNearestElementAfterADrag()
    {
        GameObject view = Make("View", true);
        ScrollRect scroll = view.AddComponent<ScrollRect>();
        ((RectTransform)view.transform).sizeDelta = new Vector2(0, 300);
        ScrollRectSnapping snap = view.AddComponent<ScrollRectSnapping>();
        snap.minSpeedToSnap = 60;
        GameObject content = Make("Content", true);
        content.transform.SetParent(view.transform);
        content.SetActive(true);
        // Five elements 200 wide with spacing 20 place the centres 220 apart.
        content.AddComponent<HorizontalLayoutGroup>().spacing = 20;
        scroll.content = (RectTransform)content.transform;
        for (int i = 0; i < 5; i++)
        {
            GameObject e = Make("E" + i, true);
            ((RectTransform)e.transform).sizeDelta = new Vector2(200, 300);
            e.transform.SetParent(content.transform);
            e.SetActive(true);
        }
        List<int> told = new List<int>();
        snap.onSelect = i => told.Add(i);
        view.SetActive(true);
        Frames(1);
        snap.Init();
        Frames(2);

        // The drag runs in 12 equal steps with a frame each, then ends with the given velocity;
        // one more frame lets the snap choose.
        Func<float, float, int> swipe = (dx, speed) =>
        {
            snap.OnBeginDrag();
            for (int i = 0; i < 12; i++)
            {
                scroll.Drag(dx / 12);
                Frames(1);
            }
            snap.OnEndDrag();
            scroll.velocity = new Vector2(speed, 0);
            Frames(1);
            return snap.selected;
        };
        // Held still, element 2 nearest the centre: it is picked and slides to the centre.
        Assert.Equal(2, swipe(-540, 0));
        // Three seconds let the slide finish. onSelect must have fired exactly once, with element
        // 2 centred at x 0.
        Wait(3);
        Assert.Equal(new[] { 2 }, told);
        Assert.Equal(0f, content.transform.GetChild(2).position.x, 0);

        // Still moving, the element coming towards the centre counts at half its distance: moving left,
        // element 4 (130 right) beats element 3 (90 left); moving right, element 0 (130 left) must
        // beat element 1 (90 right).
        // FAULT src/ScrollRectSnapping.cs:103: the loop starts at 1, so element 0 never gets the halving.
        Assert.Equal(4, swipe(-(220 + 90), -30));
        // The wait lets the previous snap settle before the next swipe starts.
        Wait(3);
        Assert.Equal(0, swipe(880 - 130, 30));
    }

    [Fact]
    public void SavesRefuseAFileHoldingAnyOtherType()
    {
        // Saves is looked up by name and reached only by reflection.
        Type saves = typeof(Settings).Assembly.GetType("Saves");
        string file = Path.Combine(Application.persistentDataPath, "gameinfo.dat");
        Settings.coins = 42;
        // With an empty table, Load leaves coins at 42.
        Set(saves, "table", new Hashtable());
        Call(saves, "Load");
        Assert.Equal(42, Settings.coins);

        using (FileStream fs = File.Create(file))
            new BinaryFormatter().Serialize(fs, new Hashtable { { "coins", 5 }, { "lamps", new List<int> { 1 } } });
        Assert.Throws<SerializationException>(() => Call(saves, "Load"));
    }
}
