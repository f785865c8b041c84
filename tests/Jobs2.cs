// One test a job of the start program, each in a process and --data folder of its own.
using System.Linq;
using Xunit;

/// <summary>
/// Tests start their own Player, drive it with text commands, and read the screen through Show.
/// After Quit they check the log and, in most cases, the save left in the data folder.
/// </summary>
public class Jobs2
{
    /// <summary>
    /// Tests look for this line in Show output to know the title screen is back.
    /// </summary>
    const string Title = Jobs.Title;

    static Player Started(string data = null) { return Jobs.Started(data); }

    /// <summary>
    /// Starts the program, taps once and plays the first level to its end, so the run begins with
    /// level 2 current, as SavedProgress and ScreenshotAndShare rely on.
    /// </summary>
    static Player Finished(string data = null)
    {
        Player p = Started(data);
        p.Send("tap");
        p.PlayLevel();
        return p;
    }

    [Fact]
    public void UnlockScene()
    {
        // The save marks the tutorial done, so the gallery is reached straight from the start
        // screen.
        using (Player p = Started(Player.Saved("tutordone", true)))
        {
            p.Send("click Galery");
            p.Wait(0.5);
            Jobs.CentreAndTap(p, "Poster Like");
            p.Wait(1);
            string[] shown = p.Show();
            Assert.Contains("text BoardButton: \"Open\" alpha 1.00", shown);
            // Before the board button is pressed, the post box sprite sits at y -1 (checked to two
            // decimals); afterwards no PostBox sprite is shown at all.
            Assert.Equal(-1f, Player.Sprites(shown, "PostBox")[0][1], 2);
            p.Send("click BoardButton");
            // 3.5 seconds lets the opening play out and the title return before the screen is
            // read.
            p.Wait(3.5);
            shown = p.Show();
            Assert.Empty(Player.Sprites(shown, "PostBox"));
            Assert.Contains(Title, shown);
            Assert.Single(Player.Sprites(shown, "UpperFog"));
            // Quit drains all remaining output into the log, and Clean fails the test on any
            // exception or "Error:" text in it.
            string log = p.Quit();
            Player.Clean(log);
            // Each of the four sounds must appear somewhere in the log; their order is not
            // checked.
            foreach (string sound in new[] { "plays door open", "plays box move", "plays box pulse", "plays box open" })
                Assert.Contains(sound, log);
            // Save reads gameinfo.dat after the process has exited, so it sees what the program
            // wrote last.
            Assert.Equal("Lamp Like", p.Save()["slctdlmp"]);
        }
    }

    [Fact]
    public void SettingsPanel()
    {
        using (Player p = Started())
        {
            p.Send("click Settings");
            p.Wait(0.5);
            Assert.Contains("text Sound: \"Sound\" alpha 1.00", p.Show());
            // The four clicks go out with no waits between them; the single Wait after them lets
            // them all take effect before the screen is read.
            p.Send("click Like");
            p.Send("click OtherGame");
            p.Send("click Sound");
            p.Send("click Cellar");
            p.Wait(1);
            string[] shown = p.Show();
            Assert.DoesNotContain("text Sound: \"Sound\" alpha 1.00", shown);
            // The camera colour shows the Cellar click changed the background; 3 more seconds
            // bring the title back.
            Assert.Contains("camera RGBA(0.050, 0.080, 0.120, 1.000)", shown);
            p.Wait(3);
            Assert.Contains(Title, p.Show());
            string log = p.Quit();
            Player.Clean(log);
            // The Like and OtherGame clicks are each checked as a logged [url] open line.
            Assert.Contains("[url] open https://social.example/studio/", log);
            Assert.Contains("[url] open https://store.example/apps/jellyjump", log);
            // One click on Sound turns sounds off, stored as false under "sounds".
            Assert.Equal(false, p.Save()["sounds"]);
        }
    }

    [Fact]
    public void Leaderboard()
    {
        // actlvl 4 in the save is the score both the submit line and the two show lines must
        // carry.
        using (Player p = Started(Player.Saved("actlvl", 4, "tutordone", true)))
        {
            p.Send("click Settings");
            p.Wait(0.5);
            p.Send("click Leaderboard");
            p.Wait(1);
            p.Send("click Leaderboard");
            p.Wait(0.2);
            string log = p.Quit();
            Player.Clean(log);
            Assert.Contains("[gplay] submit score 4", log);
            // Lines are counted, not matches: each "[gplay] show leaderboard" line that contains 4
            // counts once, one per Leaderboard click.
            Assert.Equal(2, log.Split('\n').Count(l => l.StartsWith("[gplay] show leaderboard") && l.Contains("4")));
        }
    }

    [Fact]
    public void PurchasesAnswerUnpaid()
    {
        using (Player p = Started())
        {
            p.Send("click Settings");
            p.Wait(0.5);
            p.Send("click RemoveAds");
            p.Wait(0.2);
            p.Send("click RestorePurchases");
            p.Wait(0.2);
            string log = p.Quit();
            Player.Clean(log);
            Assert.Contains("[billing] purchase remove_ads", log);
            // The purchase request is logged, yet ads stays false in the save, so neither the
            // purchase nor the restore changed it.
            Assert.Equal(false, p.Save()["ads"]);
        }
    }

    [Fact]
    public void RatePrompt()
    {
        using (Player p = Started(Player.Saved("tutordone", true)))
        {
            p.Send("tap");
            p.PlayLevel();
            for (int level = 2; level <= 3; level++)
            {
                p.Wait(2);
                p.Send("tap");
                // Level 2 ends on the completed banner, but level 3 ends on the rate prompt, so
                // PlayLevel stops as soon as RateText shows.
                p.PlayLevel(level == 3 ? "text RateText" : "LEVEL COMPLETED");
            }
            p.Wait(1.5);
            p.Send("click Rate");
            p.Wait(0.2);
            Assert.False(Player.Has(p.Show(), "text RateText"));
            p.Send("click Settings");
            p.Wait(0.5);
            p.Send("click Attic");
            p.Wait(1);
            // Visiting settings and another room after rating checks that the prompt does not come
            // back.
            Assert.False(Player.Has(p.Show(), "text RateText"));
            string log = p.Quit();
            Player.Clean(log);
            Assert.Contains("[url] open https://store.example/apps/", log);
            Assert.Equal(true, p.Save()["rated"]);
        }
    }

    [Fact]
    public void ScreenshotAndShare()
    {
        using (Player p = Finished())
        {
            p.Send("click Share");
            p.Wait(1);
            string[] shown = p.Show();
            // Substring(7) drops "camera " (7 characters), leaving only the colour; the 90x160
            // screenshot must carry that same colour.
            string colour = shown.Single(l => l.StartsWith("camera ")).Substring(7);
            Assert.Contains("image LevelShot: 90x160 " + colour + " alpha 1.00", shown);
            p.Send("click ShareScreenshot");
            p.Send("click CloseScreenshot");
            p.Wait(1.2);
            Assert.False(Player.Has(p.Show(), "image LevelShot"));
            string log = p.Quit();
            Player.Clean(log);
            // After Finished the player stands at level 2, which is the level the share text
            // names.
            Assert.Contains("OMG! I've reached level 2", log);
            // Single requires exactly one [share] line, and it must name the 90x160 size.
            Assert.Contains("90x160", log.Split('\n').Single(l => l.StartsWith("[share]")));
        }
    }

    [Fact]
    public void ColourDrift()
    {
        using (Player p = Finished())
        {
            // 10.5 s after the level ends, the headphones hint is at alpha 0.80; 5.5 s later it
            // has faded to 0.00.
            p.Wait(10.5);
            Assert.Contains("text PutYourHeadphones: \"Put your headphones on\" alpha 0.80", p.Show());
            p.Wait(5.5);
            Assert.Contains("text PutYourHeadphones: \"Put your headphones on\" alpha 0.00", p.Show());
            Player.Clean(p.Quit());
        }
    }

    [Fact]
    public void SavedProgress()
    {
        string data;
        using (Player p = Finished())
        {
            p.Send("click Settings");
            p.Wait(0.5);
            p.Send("click Sound");
            // Quit comes before Data is kept, so the save is written; the second Player then runs
            // on the same folder.
            p.Quit();
            data = p.Data;
        }
        using (Player p = Started(data))
        {
            Assert.Contains("text CurrentLevel: \"2\" alpha 1.00", p.Show());
            p.Send("tap");
            p.Wait(1.5);
            string log = p.Quit();
            Player.Clean(log);
            // Sound was turned off in the first run, so no " plays " audio line in the second run
            // shows that setting was saved.
            Assert.DoesNotContain(" plays ", log);
        }
    }

    [Fact]
    public void SaveOfAnotherTypeIsRefused()
    {
        using (Player p = Started(Player.Saved("actlvl", new System.Version(1, 2))))
        {
            p.Send("tap");
            p.Wait(2);
            // The refused value does not stop play: a fork sprite still appears after the tap.
            Assert.True(Player.Has(p.Show(), "sprite Fork(Clone)"));
            Assert.Contains("Unexpected type in save data: System.Version", p.Quit());
            // After the run the saved actlvl is no longer a Version.
            Assert.Null(p.Save()["actlvl"] as System.Version);
        }
    }

    [Fact]
    public void RestartAndQuit()
    {
        using (Player p = Started(Player.Saved("tutordone", true)))
        {
            p.Send("tap");
            p.Wait(2);
            // Both key K during play and the Settings Restart button must bring the title back
            // within 3.5 s.
            p.Send("key K");
            p.Wait(3.5);
            Assert.Contains(Title, p.Show());
            p.Send("click Settings");
            p.Wait(0.5);
            p.Send("click Restart");
            p.Wait(3.5);
            Assert.Contains(Title, p.Show());
            // Logged calls Show first, so all output so far is already in Log before the search.
            Assert.Contains("[app] load scene 0", p.Logged);
            p.Send("key Escape");
            string log = p.Quit();
            Player.Clean(log);
            // Escape must quit the app, with "[app] quit" as the last line printed.
            Assert.EndsWith("[app] quit", log);
        }
    }

    [Fact]
    public void Sounds()
    {
        using (Player p = Finished())
        {
            p.Send("click Settings");
            p.Wait(0.5);
            p.Send("click Sound");
            p.Send("click CloseSettings");
            p.Wait(1.5);
            // This snapshot is the log up to here; Log only grows, so the joined log starts with
            // it and Substring(before.Length) is what came after.
            string before = p.Logged;
            p.Send("tap");
            p.PlayLevel();
            string log = p.Quit();
            Player.Clean(log);
            // These sounds played during the first level, before Sound was turned off.
            Assert.Contains("[audio] src1 plays title", before);
            Assert.Contains("[audio] src1 plays plug volume 1 pitch 0.5", before);
            Assert.Contains("[audio] src1 plays plug movement", before);
            Assert.Contains("[audio] src2 plays turn on loop", before);
            Assert.Contains("[audio] src2 stops", before);
            Assert.DoesNotContain(" plays ", log.Substring(before.Length));
        }
    }
}
