using System.Globalization;
using Xunit;

public class BuildingTests
{
    const string Team = "^Text MainCanvas/TeamResources/Resources/";
    const string Own = "^Text MainCanvas/PersonalResources/Resources/";
    const string Cost = "^Text MainCanvas/InformationWindow/CostInfo/";
    const string Info = "^Text MainCanvas/InformationWindow/Text = ";

    /// <summary>
    /// Holds a key for as long as walking (3 a second) takes to cover the distance.
    /// </summary>
    static void Walk(Client c, string key, double units)
    {
        c.Send("hold " + key);
        c.Send("wait " + (units / 3).ToString(CultureInfo.InvariantCulture));
        c.Send("release " + key);
    }

    /// <summary>
    /// From the blue spawn (50, 30): steps up to the tree at (50, 33), gives it `hits` axe hits
    /// (5 wood each) until personal wood reads `wood`, and steps back.
    /// </summary>
    static void Chop(Client c, int hits, int wood)
    {
        Walk(c, "w", 1.8);
        for (int i = 0; i < hits; i++)
        {
            c.Send("tap mouse0");
        }
        c.WaitFor(Own + "Wood/Ammount = " + wood + "$");
        Walk(c, "s", 1.8);
    }

    /// <summary>
    /// A match where blue chopped `hits` x 5 wood and built its town centre (50 wood); blue
    /// stands on the build spot (58, 30) with the rest.
    /// </summary>
    static Session Built(int hits)
    {
        var s = Session.Match();
        Chop(s[0], hits, hits * 5);
        Walk(s[0], "d", 8);
        s[0].Send("tap mouse0");
        s[0].WaitFor(Team + "Wood/Ammount = 0 / 100$");
        return s;
    }

    /// <summary>
    /// From the build spot: puts `scrolls` x 10 wood into the stock at the WoodAP (54, 30) and
    /// walks to the middle slot (63, 30).
    /// </summary>
    static void Stock(Client c, int scrolls)
    {
        Walk(c, "a", 4);
        c.Send("scroll " + scrolls);
        c.WaitFor(Team + "Wood/Ammount = " + scrolls * 10 + " / 100$");
        Walk(c, "d", 9);
    }

    [Fact]
    public void M3_BuildTownCentre()
    {
        using var s = Session.Match();
        Walk(s[0], "d", 8);
        s[0].WaitFor(Cost + "Wood/Ammount = 50$");
        s[0].Send("tap mouse0");
        s[0].Send("wait 1");
        Assert.Matches("(?m)^object ", s[0].Show("BuildSpot(Clone)"));
        Walk(s[0], "a", 8);
        Chop(s[0], 10, 50);
        Walk(s[0], "d", 8);
        s[0].Send("tap mouse0");
        s[0].WaitFor(Team + "Wood/Ammount = 0 / 100$");
        s[0].WaitFor(Team + "Axe/Ammount = 0 / 100$");
        s[1].WaitFor("^object ", showName: "TownCenterBlue(Clone)");
    }
}
