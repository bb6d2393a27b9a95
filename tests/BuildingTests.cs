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

    [Fact]
    public void M4_ResourcePoints()
    {
        using var s = Built(14);
        Walk(s[0], "a", 4);
        s[0].Send("scroll 2");
        s[0].WaitFor(Team + "Wood/Ammount = 20 / 100$");
        s[0].Send("scroll -1");
        s[0].WaitFor(Own + "Wood/Ammount = 10$");
        s[0].WaitFor(Team + "Wood/Ammount = 10 / 100$");
        Walk(s[1], "s", 40);
        Walk(s[1], "d", 4);
        s[1].WaitFor(@"^player x=54\.");
        s[0].Send("scroll 1");
        s[0].Send("wait 1");
        Assert.Matches("(?m)" + Team + "Wood/Ammount = 10 / 100$", s[0].Show());
        Walk(s[1], "w", 3);
        s[0].Send("wait 1");
        s[0].Send("scroll 1");
        s[0].WaitFor(Team + "Wood/Ammount = 20 / 100$");
    }

    [Fact]
    public void M5_ExpansionSlot()
    {
        using var s = Built(10);
        Walk(s[0], "d", 5);
        s[0].WaitFor(Info + "Warehouse$");
        s[0].Send("scroll 1");
        s[0].WaitFor(Info + "AxeExpansion$");
        s[0].WaitFor(Cost + "Axe/Ammount = 5000$");
        s[0].WaitFor(Cost + "Wood/Ammount = 10000$");
        s[0].Send("tap mouse0");
        s[0].Send("scroll -2");
        s[0].WaitFor(Info + "VillagerHut$");
        s[0].Send("tap mouse0");
        s[0].WaitGone(Info);
        s[1].WaitFor("^object ", showName: "VillagerHut(Clone)");
    }

    [Fact]
    public void M6_Warehouse()
    {
        using var s = Built(10);
        Walk(s[0], "d", 5);
        s[0].Send("tap mouse0");
        s[0].WaitFor(Team + "Wood/Ammount = 0 / 1100$");
        s[1].WaitFor("^object ", showName: "Warehouse(Clone)");
    }

    [Fact]
    public void M7_UpgradeStorage()
    {
        using var s = Built(16);
        Stock(s[0], 3);
        s[0].Send("tap mouse0");
        s[0].WaitFor(Team + "Wood/Ammount = 30 / 1100$");
        Walk(s[0], "d", 3);
        s[0].WaitFor(Cost + "Wood/Ammount = 10$");
        s[0].Send("tap mouse0");
        s[0].WaitFor(Team + "Wood/Ammount = 20 / 2100$");
        s[0].Send("tap mouse0");
        s[0].WaitFor(Team + "Wood/Ammount = 0 / 3100$");
        s[0].WaitFor(Cost + "Wood/Ammount = 30$");
    }

    [Fact]
    public void M8_Villagers()
    {
        using var s = Built(26);
        Walk(s[0], "a", 4);
        s[0].Send("scroll 8");
        s[0].WaitFor(Team + "Wood/Ammount = 80 / 100$");
        Walk(s[0], "d", 11);
        Walk(s[0], "w", 15);
        s[0].WaitFor(@"VillageAXE\(Clone\)/Canvas/Resources/Axe/Amount = [2-9]\d", 60, "VillageAXE(Clone)");
        Walk(s[0], "a", 3);
        Walk(s[0], "w", 5);
        s[0].Send("scroll -2");
        s[0].WaitFor(Own + "Axe/Ammount = 20$");
        Walk(s[0], "s", 14);
        Walk(s[0], "a", 8);
        s[0].Send("scroll 2");
        s[0].WaitFor(Team + "Axe/Ammount = 20 / 100$");
        Walk(s[0], "d", 4);
        Walk(s[0], "s", 10);
        s[0].Send("scroll 1");
        s[0].WaitFor(Cost + "Axe/Ammount = 20$");
        s[0].Send("tap mouse0");
        s[0].WaitFor("^RawImage MainCanvas/InformationWindow/CreateWindow/SlotsWindow/Slot1 = enabled");
        s[0].WaitFor(Team + "Axe/Ammount = 0 / 100$");
        s[1].WaitFor("^object ", showName: "Villager(Clone)");
        s[0].WaitFor(Team + "Wood/Ammount = 10 / 100$", 40);
    }

    [Fact]
    public void M9_UpgradeVillagers()
    {
        using var s = Built(12);
        Stock(s[0], 1);
        s[0].Send("scroll -1");
        s[0].WaitFor(Info + "VillagerHut$");
        s[0].Send("tap mouse0");
        Walk(s[0], "d", 3);
        s[0].WaitFor(Info + @"Villagers carry \+10$");
        s[0].Send("tap mouse0");
        s[0].WaitFor(Team + "Wood/Ammount = 0 / 100$");
        s[0].WaitFor(Cost + "Wood/Ammount = 20$");
    }

    [Fact]
    public void M10_Blacksmith()
    {
        using var s = Built(16);
        Stock(s[0], 3);
        s[0].Send("scroll -2");
        s[0].WaitFor(Info + "Blacksmith$");
        s[0].Send("tap mouse0");
        s[0].Send("wait 3");
        Walk(s[0], "d", 3);
        s[0].WaitFor(Info + "Refill: scroll sets how many$");
        s[0].Send("tap mouse0");
        s[0].Send("scroll 2");
        s[0].WaitFor(Cost + "Wood/Ammount = 2$");
        s[0].Send("tap mouse0");
        s[0].WaitFor("^Text MainCanvas/PlayerInfo/Shield/Amount = 12$");
        s[0].Send("scroll -1");
        s[0].WaitFor(Info + "Upgrade: next level$");
        s[0].Send("tap mouse0");
        s[0].WaitFor(Cost + "Wood/Ammount = 20$");
        s[0].Send("tap mouse0");
        s[0].WaitFor("^Image MainCanvas/PlayerInfo/Shield/Level2 ");
        s[0].WaitFor(Team + "Wood/Ammount = 8 / 100$");
    }

    [Fact]
    public void M15_Capture()
    {
        using var s = Built(10);
        Walk(s[0], "a", 23);
        Walk(s[0], "w", 15);
        foreach (var c in new[] { s[0], s[1] })
        {
            c.WaitFor(@"VillageSHIELD\(Clone\)/Canvas/Resources/Shield/Amount = [1-9]", 30, "VillageSHIELD(Clone)");
        }
        s[0].WaitFor(@"VillageSHIELD\(Clone\)/Canvas/Resources/Wood/Amount = [1-9]\d", 30, "VillageSHIELD(Clone)");
        Walk(s[0], "d", 3);
        Walk(s[0], "w", 5);
        s[0].Send("scroll -1");
        s[0].WaitFor(Own + "Wood/Ammount = 10$");
    }
}
