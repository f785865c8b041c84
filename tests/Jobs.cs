// One test a job of the start program, each in a process and --data folder of its own.
using System.Linq;
using Xunit;

/// <summary>
/// End-to-end tests that drive the start program through Player. Each test starts it on data built
/// with Player.Saved, or on none, then sends taps, clicks and drags and waits in seconds. It then
/// checks the lines Show returns, the log Quit returns and the values Save reads back. CoinSockets
/// and UnlockInGalery run two players in turn, each on its own save.
/// </summary>
public class Jobs
{
    /// <summary>
    /// One line of Show's output: the Title text with its string and alpha, which Launch asserts is
    /// listed.
    /// </summary>
    internal const string Title = "text Title: \"Title\" alpha 1.00";

    /// <summary>The program started on data, with the title shown.</summary>
    internal static Player Started(string data = null)
    {
        Player p = new Player(data);
        // Every test starts through here, so all of them begin after this 3.5 s wait.
        p.Wait(3.5);
        return p;
    }

    [Fact]
    public void Launch()
    {
        using (Player p = Started(Player.Saved("actlvl", 3, "tutordone", true)))
        {
            string[] shown = p.Show();
            Assert.Contains(Title, shown);
            Assert.Contains("text CurrentLevel: \"3\" alpha 1.00", shown);
            // The second number listed for the first LampOff sprite must be 2.5.
            Assert.Equal(2.5f, Player.Sprites(shown, "LampOff")[0][1]);
            Assert.Single(Player.Sprites(shown, "Fork(Clone)"));
            string log = p.Quit();
            Player.Clean(log);
            // The log must show ads and billing starting and a request to the promo list URL.
            Assert.Contains("[ads] start", log);
            Assert.Contains("[billing] load store", log);
            Assert.Contains("[www] GET http://promo.example/", log);
        }
    }

    [Fact]
    public void PlayLevel()
    {
        using (Player p = Started())
        {
            p.Send("tap");
            string[] shown = p.PlayLevel();
            // A fresh save completes level 2, and the saved actlvl and the submitted score both
            // become 2.
            Assert.Contains("text LevelCompletedNumber: \"2\" alpha 1.00", shown);
            Assert.Contains("text ShotLevelCounter: \"2\" alpha 1.00", shown);
            Assert.DoesNotContain("camera RGBA(0.080, 0.080, 0.100, 1.000)", shown);
            string log = p.Quit();
            Player.Clean(log);
            Assert.Contains("[gplay] submit score 2", log);
            Assert.Contains("src2 plays turn on loop", log);
            Assert.Equal(2, p.Save()["actlvl"]);
        }
    }

    [Fact]
    public void MissAndRetry()
    {
        using (Player p = Started(Player.Saved("actlvl", 2, "tutordone", true)))
        {
            // The first tap starts play, and the second, 1.1 s later, must log a miss; a second
            // after that, the screen shows 100 coins and the leaderboard shortcut.
            p.Send("tap");
            p.Wait(1.1);
            p.Send("tap");
            p.Wait(1);
            string[] shown = p.Show();
            Assert.Contains("text Coins: \"100\" alpha 1.00", shown);
            Assert.True(Player.Has(shown, "text LeaderboardShortcut"));
            Assert.Contains("plays miss", p.Logged);
            // A third tap retries: the level stays at 2 and the shortcut is gone.
            p.Send("tap");
            p.Wait(0.5);
            shown = p.Show();
            Assert.Contains("text Level: \"2\" alpha 1.00", shown);
            Assert.False(Player.Has(shown, "text LeaderboardShortcut"));
            Player.Clean(p.Quit());
        }
    }

    [Fact]
    public void FirstPlayTutorial()
    {
        using (Player p = Started())
        {
            p.Send("tap");
            string[] shown = p.Show();
            // Polls every 0.05 s for up to 300 rounds, which is 15 s of game time, until a
            // Tutorial text shows in either form checked.
            for (int i = 0; i < 300 && !Player.Has(shown, "Tutorial\": ") && !Player.Has(shown, "text Tutorial:"); i++)
            {
                p.Wait(0.05);
                shown = p.Show();
            }
            p.Wait(1);
            shown = p.Show();
            Assert.True(Player.Has(shown, "text Tutorial: \"Tap when the socket is right under the plug\" alpha 1.00"));
            float x = Player.Sprites(shown, "Socket(Clone)")[0][0];
            p.Wait(1);
            // The socket's x must match to one decimal place a second later, so it holds still
            // while the tutorial shows.
            Assert.Equal(x, Player.Sprites(p.Show(), "Socket(Clone)")[0][0], 1);
            p.Send("tap");
            p.Wait(1);
            Assert.Contains("text Level: \"0\"", string.Join("\n", p.Show()));
            Player.Clean(p.Quit());
            Assert.Equal(true, p.Save()["tutordone"]);
        }
    }

    [Fact]
    public void CoinSockets()
    {
        using (Player p = Started(Player.Saved("actlvl", 5, "tutordone", true)))
        {
            p.Send("tap");
            string[] shown = p.PlayLevel("text CoinsTutorial");
            // With the coin tutorial not done, play stops at the coin tutorial text, and exactly
            // one coin socket must be on screen.
            Assert.Single(Player.Sprites(shown, "CoinSocket(Clone)"));
            p.Wait(1);
            p.Send("tap");
            p.Wait(1);
            shown = p.Show();
            Assert.Contains("text Level: \"5\" alpha 1.00", shown);
            Assert.Contains("plays coin plug", p.Logged);
            Player.Clean(p.Quit());
            // A save without coins shows 100 in MissAndRetry, so 110 means the coin plug added 10.
            Assert.Equal(110, p.Save()["coins"]);
            Assert.Equal(true, p.Save()["coinstutordone"]);
        }
        // Coin sockets are never required: let through, they don't fail the level.
        using (Player p = Started(Player.Saved("actlvl", 14, "tutordone", true, "coinstutordone", true)))
        {
            p.Send("tap");
            Assert.True(Player.Has(p.PlayLevel(coins: false), "LEVEL COMPLETED"));
            // A coin socket let through stops at the end of the bar.
            Assert.InRange(p.Farthest, 4.9f, 5f);
            Player.Clean(p.Quit());
        }
    }

    // Plays from the title until the screen shows until, then taps once more at once: a miss.
    static void MissAfter(Player p, string until)
    {
        p.PlayLevel(until);
        p.Send("tap");
        p.Wait(0.5);
    }

    [Fact]
    public void Revive()
    {
        using (Player p = Started(Player.Saved("actlvl", 7, "tutordone", true, "coinstutordone", true)))
        {
            p.Send("tap");
            MissAfter(p, "text Level: \"1\" alpha 1.00");
            // A miss on level 7 must bring up the revive offer.
            Assert.True(Player.Has(p.Show(), "text ReviweText"));
            p.Wait(1.5);
            p.Send("click ReviweYes");
            p.Wait(1.2);
            p.Send("click ReviweTap");
            string[] shown = p.PlayLevel();
            // Revived, the run completes level 8, one above the saved 7, and the rewarded ad must
            // be logged.
            Assert.Contains("text LevelCompletedNumber: \"8\" alpha 1.00", shown);
            string log = p.Quit();
            Player.Clean(log);
            Assert.Contains("[ads] show incentivized", log);
        }
    }

    [Fact]
    public void Interstitial()
    {
        using (Player p = Started(Player.Saved("actlvl", 2, "tutordone", true)))
        {
            // Every third miss, twice: the ad shown is replaced by the next.
            for (int round = 0; round < 2; round++)
            {
                for (int miss = 0; miss < 3; miss++)
                {
                    // Each inner round is one miss: a tap to start, a tap 1.2 s later to miss,
                    // then 0.6 s to settle.
                    p.Send("tap");
                    p.Wait(1.2);
                    p.Send("tap");
                    p.Wait(0.6);
                }
                // After the third miss the ad's dimmed screen is up; a tap closes it to the miss
                // screen, and the next tap retries and hides the shortcut.
                Assert.True(Player.Has(p.Show(), "image ScreenDim"));
                p.Wait(0.7);
                p.Send("tap");
                p.Wait(0.3);
                Assert.True(Player.Has(p.Show(), "text LeaderboardShortcut"));
                p.Wait(0.5);
                p.Send("tap");
                p.Wait(0.3);
                Assert.False(Player.Has(p.Show(), "text LeaderboardShortcut"));
            }
            string log = p.Quit();
            Player.Clean(log);
            // Six misses must give exactly two interstitials.
            Assert.Equal(2, log.Split('\n').Count(l => l == "[ads] show interstitial"));
        }
    }

    [Fact]
    public void LampSaleOffer()
    {
        using (Player p = Started(Player.Saved("actlvl", 5, "tutordone", true, "coinstutordone", true)))
        {
            p.Send("tap");
            p.Wait(1.1);
            p.Send("tap");
            p.Wait(1.5);
            string[] shown = p.Show();
            // Both offers must show a cost of 100 against an old price of 200.
            Assert.Equal(2, shown.Count(l => l.StartsWith("text text_cost: \"100\"")));
            Assert.Equal(2, shown.Count(l => l.StartsWith("text old_cost_text: \"200\"")));
            p.Send("click BuyVideo");
            p.Wait(1);
            p.Send("click BuyFirst");
            p.Wait(1);
            string log = p.Quit();
            Player.Clean(log);
            Assert.Contains("plays door open", log);
            Assert.Equal(20, p.Save()["coins"]);
            string[] lamps = (string[])p.Save()["unlcklmps"];
            Assert.Equal(2, lamps.Length);
            // Two lamps are unlocked after the purchase, and the newly bought second one is
            // selected.
            Assert.Equal(lamps[1], p.Save()["slctdlmp"]);
        }
    }

    [Fact]
    public void Galery()
    {
        using (Player p = Started(Player.Saved("tutordone", true, "unlcklmps", new[] { "Lamp Classic", "Lamp Gold" })))
        {
            p.Send("click Galery");
            p.Wait(0.5);
            string[] shown = p.Show();
            // The names of the four posters in screen order, then the only price shown, 200.
            Assert.Equal(new[] { "Classic", "Gold", "Like", "Follow", "200" }, shown.Where(l => l.StartsWith("text PosterName") || l.StartsWith("text text_cost")).Select(l => l.Split('"')[1]));
            p.Send("click Poster Gold");
            p.Wait(1);
            p.Send("click Poster Gold");
            p.Wait(1);
            Assert.False(Player.Has(p.Show(), "text PosterName"));
            Assert.Equal("Lamp Gold", p.Save()["slctdlmp"]);
            p.Wait(3);
            p.Send("click Galery");
            p.Wait(0.5);
            // A drag of -150 on the gallery scroll must play the move click within 2 s.
            p.Send("drag GaleryScroll -150");
            p.Wait(2);
            Assert.Contains("plays move click", p.Logged);
            p.Send("click GaleryVideo");
            p.Wait(1.2);
            p.Send("click GaleryClose");
            p.Wait(0.5);
            Assert.False(Player.Has(p.Show(), "text PosterName"));
            Player.Clean(p.Quit());
            // A save without coins holds 100 in UnlockFreeOrTooFewCoins, so 120 is 20 more after
            // the gallery video.
            Assert.Equal(120, p.Save()["coins"]);
        }
    }

    /// <summary>Taps a gallery poster or box twice: the first centres it, the second uses it.</summary>
    internal static void CentreAndTap(Player p, string box)
    {
        p.Send("click " + box);
        p.Wait(1);
        p.Send("click " + box);
        p.Wait(0.5);
    }

    [Fact]
    public void UnlockInGalery()
    {
        using (Player p = Started(Player.Saved("tutordone", true, "coins", 250)))
        {
            p.Send("click Galery");
            p.Wait(0.5);
            CentreAndTap(p, "Poster Gold");
            Assert.True(Player.Has(p.Show(), "text ConfirmText"));
            p.Send("click ConfirmYes");
            p.Wait(1);
            Player.Clean(p.Quit());
            // 250 coins less the 200 that Galery shows as the price leaves 50, and Gold joins the
            // unlocked list.
            Assert.Equal(50, p.Save()["coins"]);
            Assert.Equal(new[] { "Lamp Classic", "Lamp Gold" }, (string[])p.Save()["unlcklmps"]);
        }
        // The gallery opened over the lamp sale after a miss: only the gallery's unlock runs.
        using (Player p = Started(Player.Saved("actlvl", 5, "tutordone", true, "coinstutordone", true, "coins", 400)))
        {
            p.Send("tap");
            p.Wait(1.1);
            p.Send("tap");
            p.Wait(1.5);
            Assert.True(Player.Has(p.Show(), "text text_cost"));
            p.Send("click Galery");
            p.Wait(0.5);
            CentreAndTap(p, "Poster Gold");
            p.Send("click ConfirmYes");
            p.Wait(1);
            Player.Clean(p.Quit());
            // 400 less one charge of 200 leaves 200.
            Assert.Equal(200, p.Save()["coins"]);
            Assert.Equal(new[] { "Lamp Classic", "Lamp Gold" }, (string[])p.Save()["unlcklmps"]);
        }
    }

    [Fact]
    public void UnlockFreeOrTooFewCoins()
    {
        using (Player p = Started(Player.Saved("tutordone", true)))
        {
            p.Send("click Galery");
            p.Wait(0.5);
            CentreAndTap(p, "Poster Gold");
            // A save without coins holds 100, which is short of 200, so no confirm dialog opens,
            // the refusal sound plays and the coins stay at 100.
            Assert.False(Player.Has(p.Show(), "text ConfirmText"));
            Assert.Contains("plays no", p.Logged);
            CentreAndTap(p, "Poster Follow");
            string log = p.Quit();
            Player.Clean(log);
            // Follow costs nothing: tapping it opens the studio page and selects Lamp Follow.
            Assert.Contains("[url] open http://microblog.example/studio", log);
            Assert.Equal(100, p.Save()["coins"]);
            Assert.Equal("Lamp Follow", p.Save()["slctdlmp"]);
        }
    }
}
