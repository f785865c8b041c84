using Xunit;

public class Jobs
{
    [Fact]
    public void Launch()
    {
        using (Player p = new Player())
        {
            p.Wait(3.5);
            string[] shown = p.Show();
            Assert.Contains("text Title: \"LIGHT ON\" alpha 1.00", shown);
            string log = p.Quit();
            Player.Clean(log);
            Assert.Contains("[ads] start", log);
        }
    }
}
