/*
 * End-to-end tests of building, stock and combat rules. BuildingTests drives two client processes
 * through a Session: it sends key, mouse, wheel and wait commands and polls each client's `show`
 * dump with regexes. LocalRoom and LocalBuildingTests instead run the Game scene inside the test
 * process against a local server and step frames directly. The networked helpers chain by
 * position: Chop and Walk move the blue player between fixed points, Built leaves it on the build
 * spot, and Stock and PathToRed each start where the previous helper stopped. LocalRoom is one
 * fixture shared by the local tests, and each of those tests reloads the scene through Game.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Photon.Pun;
using UnityEngine;
using Xunit;

public class BuildingTests
{
    /// <summary>
    /// Regex prefixes for lines of the `show` dump. Team stock reads "amount / capacity" and
    /// personal stock a bare amount. Callers append the resource path and usually a `$` anchor.
    /// </summary>
    const string Shared = "^Text MainCanvas/TeamResources/Resources/";
    const string Own = "^Text MainCanvas/PersonalResources/Resources/";
    const string Cost = "^Text MainCanvas/InformationWindow/CostInfo/";
    const string Info = "^Text MainCanvas/InformationWindow/Text = ";

    /// <summary>
    /// Holds a key for as long as walking (3 a second) takes to cover the distance.
    /// </summary>
    static void Walk(Client c, string key, double units)
    {
        c.Send("hold " + key);
        // Invariant culture keeps the decimal point a dot whatever the test machine's locale; 1.8
        // units becomes a wait of about 0.6 s.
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
        // Waiting for the exact personal total makes sure every hit has landed before the player
        // walks away from the tree.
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
        // The town centre costs 50 wood, so `hits` must be at least 10; the rest stays with the
        // player. For example, Built(16) chops 80, builds for 50 and keeps 30 for Stock(s[0], 3).
        Chop(s[0], hits, hits * 5);
        Walk(s[0], "d", 8);
        s[0].Send("tap mouse0");
        // An empty team stock with capacity 100 shows the centre is standing and the wood was
        // spent.
        s[0].WaitFor(Shared + "Wood/Ammount = 0 / 100$");
        return s;
    }

    /// <summary>
    /// From the build spot: puts `scrolls` x 10 wood into the stock at the WoodAP (54, 30) and
    /// walks to the middle slot (63, 30).
    /// </summary>
    static void Stock(Client c, int scrolls)
    {
        Walk(c, "a", 4);
        // Each notch moves 10 wood, with positive notches going from the player into the stock (M4
        // shows scroll 2 giving 20 and scroll -1 taking 10 back).
        c.Send("scroll " + scrolls);
        c.WaitFor(Shared + "Wood/Ammount = " + scrolls * 10 + " / 100$");
        Walk(c, "d", 9);
    }

    [Fact]
    public void M3_BuildTownCentre()
    {
        using var s = Session.Match();
        Walk(s[0], "d", 8);
        // Walking onto the spot shows the 50-wood price before the player has any wood.
        s[0].WaitFor(Cost + "Wood/Ammount = 50$");
        s[0].Send("tap mouse0");
        s[0].Send("wait 1");
        // The tap with no wood leaves the build spot in place, so nothing was built.
        Assert.Matches("(?m)^object ", s[0].Show("BuildSpot(Clone)"));
        Walk(s[0], "a", 8);
        Chop(s[0], 10, 50);
        Walk(s[0], "d", 8);
        s[0].Send("tap mouse0");
        s[0].WaitFor(Shared + "Wood/Ammount = 0 / 100$");
        s[0].WaitFor(Shared + "Axe/Ammount = 0 / 100$");
        // The second client seeing the blue town centre proves the building is replicated over the
        // network.
        s[1].WaitFor("^object ", showName: "TownCenterBlue(Clone)");
    }

    [Fact]
    public void M4_ResourcePoints()
    {
        // Built(14) leaves 70 - 50 = 20 wood on the player, which is enough for the two notches
        // below.
        using var s = Built(14);
        Walk(s[0], "a", 4);
        s[0].Send("scroll 2");
        s[0].WaitFor(Shared + "Wood/Ammount = 20 / 100$");
        s[0].Send("scroll -1");
        s[0].WaitFor(Own + "Wood/Ammount = 10$");
        s[0].WaitFor(Shared + "Wood/Ammount = 10 / 100$");
        // The red player walks from its spawn (50, 70) to (54, 30), onto the WoodAP where blue is
        // standing.
        Walk(s[1], "s", 40);
        Walk(s[1], "d", 4);
        s[1].WaitFor(@"^player x=54\.");
        // With the red player on the point, the deposit moves nothing and the stock stays at 10.
        s[0].Send("scroll 1");
        s[0].Send("wait 1");
        // A single show is asserted here, because the expected value is already the current one
        // and a WaitFor would pass at once; the one-second wait leaves time for a wrong change to
        // appear.
        Assert.Matches("(?m)" + Shared + "Wood/Ammount = 10 / 100$", s[0].Show());
        // Once red steps 3 units off the point, the same deposit goes through.
        Walk(s[1], "w", 3);
        s[0].Send("wait 1");
        s[0].Send("scroll 1");
        s[0].WaitFor(Shared + "Wood/Ammount = 20 / 100$");
    }

    [Fact]
    public void M5_ExpansionSlot()
    {
        using var s = Built(10);
        // Five units right of the build spot is the middle slot (63, 30); its menu starts on
        // Warehouse.
        Walk(s[0], "d", 5);
        s[0].WaitFor(Info + "Warehouse$");
        s[0].Send("scroll 1");
        s[0].WaitFor(Info + "AxeExpansion$");
        // The prices run into thousands, so the tap below cannot build with an empty stock.
        // LocalBuildingTests.M11_ResourceExpansion builds this expansion in process instead.
        s[0].WaitFor(Cost + "Axe/Ammount = 5000$");
        s[0].WaitFor(Cost + "Wood/Ammount = 10000$");
        s[0].Send("tap mouse0");
        s[0].Send("scroll -2");
        s[0].WaitFor(Info + "VillagerHut$");
        s[0].Send("tap mouse0");
        // The information window closing shows the slot was used for the hut.
        s[0].WaitGone(Info);
        s[1].WaitFor("^object ", showName: "VillagerHut(Clone)");
    }

    [Fact]
    public void M6_Warehouse()
    {
        using var s = Built(10);
        Walk(s[0], "d", 5);
        s[0].Send("tap mouse0");
        // The warehouse raises capacity from 100 to 1100 and is built here from an empty stock.
        s[0].WaitFor(Shared + "Wood/Ammount = 0 / 1100$");
        s[1].WaitFor("^object ", showName: "Warehouse(Clone)");
    }

    [Fact]
    public void M7_UpgradeStorage()
    {
        using var s = Built(16);
        Stock(s[0], 3);
        s[0].Send("tap mouse0");
        // 30 wood are in stock after Stock(s[0], 3); building the warehouse leaves them there and
        // lifts capacity to 1100.
        s[0].WaitFor(Shared + "Wood/Ammount = 30 / 1100$");
        Walk(s[0], "d", 3);
        s[0].WaitFor(Cost + "Wood/Ammount = 10$");
        s[0].Send("tap mouse0");
        // Each upgrade adds 1000 capacity, and its price goes up by 10 every time: 10, then 20,
        // then 30.
        s[0].WaitFor(Shared + "Wood/Ammount = 20 / 2100$");
        s[0].Send("tap mouse0");
        s[0].WaitFor(Shared + "Wood/Ammount = 0 / 3100$");
        s[0].WaitFor(Cost + "Wood/Ammount = 30$");
    }

    [Fact]
    public void M8_Villagers()
    {
        // Built(26) keeps 80 wood, which all go into the stock for the villager run.
        using var s = Built(26);
        Walk(s[0], "d", 5);
        s[0].Send("tap mouse0");
        s[0].WaitFor(Shared + "Wood/Ammount = 0 / 1100$");
        Walk(s[0], "a", 9);
        s[0].Send("scroll 8");
        s[0].WaitFor(Shared + "Wood/Ammount = 80 / 1100$");
        Walk(s[0], "d", 11);
        Walk(s[0], "w", 15);
        // The regex accepts a reading such as 20 to 99. The wait is long because the captured axe
        // village fills up over time.
        s[0].WaitFor(@"VillageAXE\(Clone\)/Canvas/Resources/Axe/Amount = [2-9]\d", 60, "VillageAXE(Clone)");
        Walk(s[0], "a", 3);
        Walk(s[0], "w", 5);
        // Two notches out of the village hand the player 20 axes.
        s[0].Send("scroll -2");
        s[0].WaitFor(Own + "Axe/Ammount = 20$");
        Walk(s[0], "s", 14);
        Walk(s[0], "a", 8);
        s[0].Send("scroll 2");
        s[0].WaitFor(Shared + "Axe/Ammount = 20 / 1100$");
        Walk(s[0], "d", 4);
        Walk(s[0], "s", 10);
        s[0].Send("scroll 1");
        // At this spot the price shown is 20 axes, which is the villager's cost.
        s[0].WaitFor(Cost + "Axe/Ammount = 20$");
        s[0].Send("tap mouse0");
        // A filled first queue slot, together with the stock's axes dropping to 0, marks the
        // villager as paid and queued.
        s[0].WaitFor("^RawImage MainCanvas/InformationWindow/CreateWindow/SlotsWindow/Slot1 = enabled");
        s[0].WaitFor(Shared + "Axe/Ammount = 0 / 1100$");
        // RMB takes the queued villager back and returns its 20 axes, checked once after a second.
        s[0].Send("tap mouse1");
        s[0].Send("wait 1");
        Assert.Matches("(?m)" + Shared + "Axe/Ammount = 20 / 1100$", s[0].Show());
        s[0].Send("scroll 1");
        s[0].Send("tap mouse0");
        s[0].WaitFor(Shared + "Axe/Ammount = 0 / 1100$");
        s[1].WaitFor("^object ", showName: "Villager(Clone)");
        // The villager's first delivery lifts stock wood from 0 to 10; the wait allows up to 40 s
        // for that walk.
        s[0].WaitFor(Shared + "Wood/Ammount = 10 / 1100$", 40);
    }

    [Fact]
    public void M9_UpgradeVillagers()
    {
        // Built(12) keeps 10 wood, which Stock puts into the stock before the player reaches the
        // middle slot.
        using var s = Built(12);
        Stock(s[0], 1);
        s[0].Send("scroll -1");
        s[0].WaitFor(Info + "VillagerHut$");
        s[0].Send("tap mouse0");
        Walk(s[0], "d", 3);
        s[0].WaitFor(Info + @"Villagers carry \+10$");
        s[0].Send("tap mouse0");
        // The carry upgrade empties the 10-wood stock, and the next upgrade's price reads 20.
        s[0].WaitFor(Shared + "Wood/Ammount = 0 / 100$");
        s[0].WaitFor(Cost + "Wood/Ammount = 20$");
    }

    [Fact]
    public void M10_Blacksmith()
    {
        using var s = Built(24);
        // Built(24) keeps 70 wood, and Stock(s[0], 7) puts all of it into the stock.
        Stock(s[0], 7);
        s[0].Send("scroll -2");
        s[0].WaitFor(Info + "Blacksmith$");
        s[0].Send("tap mouse0");
        // The three-second wait gives the blacksmith time before the player steps onto its points.
        s[0].Send("wait 3");
        Walk(s[0], "d", 3);
        s[0].WaitFor(Info + "Refill: scroll sets how many$");
        // Taps come in pairs here: one before each price check and one after it that pays.
        s[0].Send("tap mouse0");
        s[0].Send("scroll 2");
        // Two wheel notches set the refill to 2, which costs 2 wood and brings the shield to 12.
        s[0].WaitFor(Cost + "Wood/Ammount = 2$");
        s[0].Send("tap mouse0");
        s[0].WaitFor("^Text MainCanvas/PlayerInfo/Shield/Amount = 12$");
        s[0].Send("scroll -1");
        s[0].WaitFor(Info + "Upgrade: next level$");
        s[0].Send("tap mouse0");
        s[0].WaitFor(Cost + "Wood/Ammount = 20$");
        s[0].Send("tap mouse0");
        s[0].WaitFor("^Image MainCanvas/PlayerInfo/Shield/Level2 ");
        // The stock drops by the refill and the first upgrade: 70 - 2 - 20 = 48.
        s[0].WaitFor(Shared + "Wood/Ammount = 48 / 100$");
        s[0].Send("tap mouse0");
        s[0].WaitFor(Cost + "Wood/Ammount = 40$");
        s[0].Send("tap mouse0");
        s[0].WaitFor("^Image MainCanvas/PlayerInfo/Shield/Level3 ");
        // The second upgrade costs 40, so the stock goes from 48 to 8.
        s[0].WaitFor(Shared + "Wood/Ammount = 8 / 100$");
        s[0].Send("tap mouse0");
        s[0].Send("scroll -1");
        s[0].WaitFor(Info + "Refill: scroll sets how many$");
        // Two further 3.5-unit steps go along the row of points. A one-notch refill at the last
        // point brings the axe to 11.
        Walk(s[0], "d", 3.5);
        s[0].WaitFor(Info + "Refill: scroll sets how many$");
        Walk(s[0], "d", 3.5);
        s[0].Send("tap mouse0");
        s[0].Send("scroll 1");
        s[0].Send("tap mouse0");
        s[0].WaitFor("^Text MainCanvas/PlayerInfo/Axe/Amount = 11$");
    }

    [Fact]
    public void M15_Capture()
    {
        using var s = Built(10);
        // These walks take the player from the build spot (58, 30) to (35, 45), next to the shield
        // village.
        Walk(s[0], "a", 23);
        Walk(s[0], "w", 15);
        foreach (var c in new[] { s[0], s[1] })
        {
            // Both clients must see the village's shield count, so the capture is replicated.
            c.WaitFor(@"VillageSHIELD\(Clone\)/Canvas/Resources/Shield/Amount = [1-9]", 30, "VillageSHIELD(Clone)");
        }
        s[0].WaitFor(@"VillageSHIELD\(Clone\)/Canvas/Resources/Wood/Amount = [1-9]\d", 30, "VillageSHIELD(Clone)");
        Walk(s[0], "d", 3);
        Walk(s[0], "w", 5);
        s[0].Send("scroll -1");
        // One notch out of the captured village moves 10 of its wood to the player.
        s[0].WaitFor(Own + "Wood/Ammount = 10$");
    }

    /// <summary>
    /// Waits until the named village holds wood, which comes only once it has been captured.
    /// </summary>
    static void Captured(Client c, string kind)
    {
        c.WaitFor("Village" + kind + @"\(Clone\)/Canvas/Resources/Wood/Amount = [1-9]", 30, "Village" + kind + "(Clone)");
    }

    /// <summary>
    /// From the red spawn (50, 70): chops the tree at (54, 70) and builds the red town centre
    /// at (42, 70), standing on it.
    /// </summary>
    static void RedBuilt(Client c)
    {
        // Two short moves take the player to the tree at (54, 70); ten hits give the 50 wood a
        // town centre costs.
        Walk(c, "s", 1.8);
        Walk(c, "d", 4);
        for (int i = 0; i < 10; i++)
        {
            c.Send("tap mouse0");
        }
        c.WaitFor(Own + "Wood/Ammount = 50$");
        Walk(c, "a", 12);
        Walk(c, "w", 1.8);
        c.Send("tap mouse0");
        c.WaitFor(Shared + "Wood/Ammount = 0 / 100$");
    }

    /// <summary>
    /// Both town centres stand; blue takes the three villages and faces the red town centre
    /// from (42, 66).
    /// </summary>
    static Session PathToRed()
    {
        var s = Built(10);
        RedBuilt(s[1]);
        // Starting from the build spot (58, 30), the player captures the shield and sword villages
        // from (42.5, 48). It then moves to (65, 48) for the axe village and finally to (42, 66).
        Walk(s[0], "a", 15.5);
        Walk(s[0], "w", 18);
        Captured(s[0], "SHIELD");
        Captured(s[0], "SWORD");
        Walk(s[0], "d", 22.5);
        Captured(s[0], "AXE");
        Walk(s[0], "a", 23);
        Walk(s[0], "w", 18);
        return s;
    }

    /// <summary>
    /// Prefix of the red centre's health-bar line; `show` needs the object name
    /// TownCenterRed(Clone) for it to appear.
    /// </summary>
    const string RedHealth = @"TownCenterRed\(Clone\)/Canvas/HealthBar = ";

    [Fact]
    public void M16_Path()
    {
        using var s = PathToRed();
        s[0].Send("tap mouse0");
        // One hit lowers the red centre's health bar to 9900.
        s[0].WaitFor(RedHealth + "9900$", 30, "TownCenterRed(Clone)");
        Walk(s[1], "a", 3);
        Walk(s[1], "s", 20);
        // The red player leaves its centre at (42, 70) for about (39, 50), checked by its z
        // reading.
        s[1].WaitFor(@"^player .* z=(49|50)\.");
        // This pause is in real time, since the clients are separate processes.
        Thread.Sleep(7000);
        s[0].Send("tap mouse0");
        s[0].Send("wait 1");
        // The second hit, after red has moved away, leaves the health bar at 9900.
        Assert.Matches("(?m)" + RedHealth + "9900$", s[0].Show("TownCenterRed(Clone)"));
    }

    [Fact]
    public void M17_DestroyBuildings()
    {
        using var s = Session.Match();
        RedBuilt(s[1]);
        Walk(s[1], "a", 5);
        // Five units left of the red centre is a slot offering the warehouse.
        s[1].WaitFor(Info + "Warehouse$");
        s[1].Send("tap mouse0");
        s[1].WaitFor(Shared + "Wood/Ammount = 0 / 1100$");
        s[1].WaitGone(Info);
        Walk(s[0], "a", 13);
        // The blue player goes from its spawn (50, 30) to (37, 66.8), in front of the red
        // warehouse.
        Walk(s[0], "w", 36.8);
        for (int i = 0; i < 5; i++)
        {
            s[0].Send("tap mouse0");
        }
        s[0].WaitGone("^object ", 30, "Warehouse(Clone)");
        // After the warehouse is destroyed, its slot offers the warehouse again.
        s[1].WaitFor(Info + "Warehouse$");
    }

    [Fact]
    public void M19_TownCentreDestroyed()
    {
        using var s = PathToRed();
        // Each tap is one hit; in M16_Path a single hit brought the health bar to 9900.
        for (int i = 0; i < 100; i++)
        {
            s[0].Send("tap mouse0");
        }
        // Each side gets its own outcome scene, with up to 60 s allowed for each.
        s[0].WaitFor("^scene VictoryScene", 60);
        s[1].WaitFor("^scene LooseScene", 60);
    }

    /// <summary>
    /// Runs frames in this process until the condition holds (at most a minute of game time).
    /// </summary>
    internal static void Until(Func<bool> done)
    {
        // The condition is checked before every frame, so the loop stops as soon as it holds. The
        // assert checks it once more, so it must still hold then.
        for (int i = 0; i < 3000 && !done(); i++)
        {
            EngineHost.Step();
        }
        Assert.True(done());
    }
}

/// <summary>
/// A room of one in this process with the host's Game scene and prefabs, for jobs whose play takes
/// too long over the network (a price of thousands, a villager at work).
/// </summary>
public sealed class LocalRoom : IDisposable
{
    /// <summary>
    /// This is a server with no client processes; the in-process game is its only client.
    /// </summary>
    private readonly Session server = Session.Start(0);

    public LocalRoom()
    {
        // The variable must be set before ConnectUsingSettings so the in-process client connects
        // to this server's port.
        Environment.SetEnvironmentVariable("PHOTON_SERVER", "127.0.0.1:" + server.Port);
        GameScene.Register();
        BuildingPrefabs.Register();
        PhotonNetwork.ConnectUsingSettings();
        // Each check sleeps 1 ms, so the 3000-frame limit of Until lasts at least 3 s of real time
        // for the connection.
        BuildingTests.Until(() => { Thread.Sleep(1); return PhotonNetwork.NetworkClientState == Photon.Realtime.ClientState.ConnectedToMaster; });
        PhotonNetwork.CreateRoom("Local");
        BuildingTests.Until(() => { Thread.Sleep(1); return PhotonNetwork.InRoom; });
    }

    /// <summary>
    /// A fresh Game scene with a blue player at `blue`, a red one far off (so the match goes on)
    /// and the blue town centre standing at (58, 0, 30).
    /// </summary>
    public TownCenter Game(Vector3 blue)
    {
        // Reloading the scene gives every test a new centre and players, even though the room and
        // connection are shared.
        EngineHost.LoadFirstScene(1);
        PhotonNetwork.Instantiate("Prefabs/MainCharacter/PaladinPhoton", blue, Quaternion.identity, 0, new object[] { Team.BLUE });
        PhotonNetwork.Instantiate("Prefabs/MainCharacter/PaladinPhoton", new Vector3(50, 0, 90), Quaternion.identity, 0, new object[] { Team.RED });
        // One frame lets the spawned players come into being before the building is created.
        EngineHost.Step();
        GameObject.FindWithTag("Manager").GetComponent<NetworkFunctions>().CreateBuilding(Resources.Load<GameObject>("Prefabs/Buildings/VillageBuildings/TownCenterBlue"), new Vector3(58, 0, 30), "VillageBuildings");
        TownCenter center = GameObject.FindWithTag("MainBuilding").GetComponent<TownCenter>();
        // The centre is returned only once it is standing, so callers can use its stock at once.
        BuildingTests.Until(() => center.buildingState == BuildingState.Stand);
        return center;
    }

    public void Dispose()
    {
        // Only the server is stopped here; the room and connection are not closed.
        server.Dispose();
    }
}

/// <summary>
/// IClassFixture gives every test here the same LocalRoom, so the connection and room are made once
/// for the class.
/// </summary>
public class LocalBuildingTests : IClassFixture<LocalRoom>
{
    private readonly LocalRoom room;

    public LocalBuildingTests(LocalRoom room)
    {
        this.room = room;
    }

    /// <summary>
    /// A press held for one frame and a release held for the next, so a tap always costs two
    /// frames.
    /// </summary>
    static void Tap(string key)
    {
        EngineHost.SetKey(key, true);
        EngineHost.Step();
        EngineHost.SetKey(key, false);
        EngineHost.Step();
    }

    /// <summary>
    /// An expansion costs thousands: the stock is filled through the town centre's public calls,
    /// then the player on the middle slot (63, 30) picks the axe expansion with the wheel and LMB.
    /// </summary>
    [Fact]
    public void M11_ResourceExpansion()
    {
        // The player starts on the middle slot (63, 30). Capacity is raised first so the 10000
        // wood and 5000 axes fit in the stock.
        TownCenter center = room.Game(new Vector3(63, 0, 30));
        center.UpgradeStorageCapacity(20000);
        center.AddResources(new ResourcesAmount(10000, 0, 0, 5000));
        // The test waits until the axes arrive in the stock before it picks anything.
        BuildingTests.Until(() => center.GetResource(Resource.AXE) == 5000);
        // One wheel notch moves the slot menu from Warehouse to AxeExpansion, as in
        // M5_ExpansionSlot.
        EngineHost.SetAxis("Mouse ScrollWheel", 0.1f);
        Tap("mouse0");
        // The whole stock is spent on the expansion, so its total reaches 0.
        BuildingTests.Until(() => center.GetResources() == 0);
        ResourceExpansion expansion = GameObject.Find("AxeExpansion(Clone)").GetComponent<ResourceExpansion>();
        // Build time 5 s: sunk 5.5 below its slot (y 1), it reaches y 2.5 within 7 s.
        for (int i = 0; i < 350; i++)
        {
            EngineHost.Step();
        }
        Assert.Equal(BuildingState.Stand, expansion.state);
        // A standing expansion then brings axes into the empty stock until it holds 5.
        BuildingTests.Until(() => center.GetResource(Resource.AXE) == 5);
    }

    /// <summary>
    /// An enemy axe takes an expansion down in ten hits and its slot comes back (the red player
    /// of this room is the enemy; the wheel gives it its axe back after M11's scroll).
    /// </summary>
    [Fact]
    public void M17_ExpansionDestroyed()
    {
        // The test starts from a standing axe expansion built by M11.
        M11_ResourceExpansion();
        GameObject expansion = GameObject.Find("AxeExpansion(Clone)");
        // The player found by the tag is moved to (50, 0, 10), away from the expansion.
        GameObject.FindWithTag("Player").transform.position = new Vector3(50, 0, 10);
        Transform red = GameObject.FindGameObjectsWithTag("Player").First(p => p.GetComponent<PlayerInfo>().playerTeam == Team.RED).transform;
        // The red player stands at ground level, 1.3 units in front of the expansion in z.
        red.position = expansion.transform.position - new Vector3(0, expansion.transform.position.y, 1.3f);
        EngineHost.SetAxis("Mouse ScrollWheel", 0.1f);
        EngineHost.Step();
        for (int i = 0; i < 10; i++)
        {
            Tap("mouse0");
        }
        // `!expansion` uses Unity's destroyed-object check, so it turns true once the expansion is
        // destroyed.
        BuildingTests.Until(() => !expansion);
        Transform center = GameObject.FindWithTag("MainBuilding").transform;
        // The slot counts as back once a child named ExpansionSlot(Clone) sits at z 30 under the
        // centre, the line of the slots.
        BuildingTests.Until(() => Enumerable.Range(0, center.childCount).Select(center.GetChild).Any(t => t.name == "ExpansionSlot(Clone)" && t.position.z == 30));
    }

    /// <summary>
    /// A villager at work carries wood back; three axe hits kill it and its wood drops in a box,
    /// which the player standing there picks up.
    /// </summary>
    [Fact]
    public void M18_VillagerDeaths()
    {
        TownCenter center = room.Game(new Vector3(50, 0, 10));
        GameObject player = GameObject.FindWithTag("Player");
        GameObject villager = PhotonNetwork.InstantiateSceneObject("Prefabs/AI/Villager", center.GetAIPoint().position, Quaternion.identity);
        // The call goes to every client, handing over the centre's view ID together with a 10.
        villager.GetComponent<PhotonView>().RPC("RPC_SetupVillagerReferences", RpcTarget.All, center.PV.ViewID, 10);
        BuildingTests.Until(() => villager.GetComponent<VillagerAI>().CarryingWood());
        // The villager's position when it starts carrying is taken as the tree's place.
        Vector3 tree = villager.transform.position;
        // Waiting until it is 1.2 units away means it is already walking back with the wood.
        BuildingTests.Until(() => Vector3.Distance(villager.transform.position, tree) > 1.2f);
        for (int i = 0; i < 3; i++)
        {
            // The player is moved before every hit, because the villager keeps walking.
            player.transform.position = villager.transform.position - new Vector3(0, 0, 1.3f);
            Tap("mouse0");
        }
        BuildingTests.Until(() => !villager);
        // The player stands where the villager died, so it picks up the dropped 10 wood.
        BuildingTests.Until(() => player.GetComponent<PlayerResources>().GetResource(Resource.WOOD) == 10);
    }

    [Fact]
    public void P5_CanvasFacesCamera()
    {
        TownCenter center = room.Game(new Vector3(50, 0, 30));
        Quaternion turn = Quaternion.Euler(30, 45, 0);
        GameObject.FindWithTag("MainCamera").transform.rotation = turn;
        EngineHost.Step();
        Transform canvas = center.transform.Find("Canvas");
        // After one frame, the canvas's forward and up must lie within 0.01 of the camera's, so it
        // faces the camera.
        Assert.True(Vector3.Distance(canvas.forward, turn * Vector3.forward) < 0.01f);
        Assert.True(Vector3.Distance(canvas.up, turn * Vector3.up) < 0.01f);
    }

    /// <summary>
    /// Each notch holds the axis value for 10 frames.
    /// </summary>
    static void Scroll(float notch, int times)
    {
        for (int i = 0; i < times; i++)
        {
            EngineHost.SetAxis("Mouse ScrollWheel", notch);
            for (int f = 0; f < 10; f++)
            {
                EngineHost.Step();
            }
        }
    }

    [Fact]
    public void ResourcesMoveOnlyWholeWithinCapacity()
    {
        // The player starts on the WoodAP (54, 30).
        TownCenter center = room.Game(new Vector3(54, 0, 30));
        PlayerResources own = GameObject.FindWithTag("Player").GetComponent<PlayerResources>();
        own.AddResources(new ResourcesAmount(Resource.WOOD, 20));
        center.AddResources(new ResourcesAmount(Resource.WOOD, 95));
        // One notch in would make 105, past the capacity of 100 that a new centre shows in
        // BuildingTests, so nothing moves either way.
        Scroll(0.1f, 1);
        Assert.Equal(95, center.GetResource(Resource.WOOD));
        Assert.Equal(20, own.GetResource(Resource.WOOD));
        // One notch out moves a whole 10: the stock goes from 95 to 85 and the player from 20 to
        // 30.
        Scroll(-0.1f, 1);
        Assert.Equal(85, center.GetResource(Resource.WOOD));
        Assert.Equal(30, own.GetResource(Resource.WOOD));
    }

    [Fact]
    public void AtMostFiveVillagersWaitInTheQueue()
    {
        TownCenter center = room.Game(new Vector3(58, 0, 26));
        center.UpgradeStorageCapacity(1000);
        center.AddResources(new ResourcesAmount(1000, 0, 0, 1000));
        Scroll(0.1f, 7);
        Tap("mouse0");
        // After seven notches and one tap, only five villagers are paid for. Axes drop by 100,
        // five times the 20 per villager read in M8_Villagers, and wood drops by 400.
        BuildingTests.Until(() => center.GetResource(Resource.WOOD) == 600);
        Assert.Equal(900, center.GetResource(Resource.AXE));
    }

    /// <summary>
    /// A shield wears only when the attacker outranks it; a weapon blocked by a shield is spared
    /// only by a positive difference of levels.
    /// </summary>
    [Fact]
    public void WeaponsWearByLevel()
    {
        room.Game(new Vector3(50, 0, 10));
        PlayerWeapons weapons = GameObject.FindWithTag("Player").GetComponent<PlayerWeapons>();
        weapons.ApplyShieldDamage(Equipment.AXE, 1);
        weapons.ApplyShieldDamage(Equipment.SWORD, 1);
        // Both hits are made at level 1 against a new shield.
        Assert.Equal(7, weapons.GetEquipment().shieldAmount);
        weapons.UpgradeEquipment(Equipment.SHIELD);
        weapons.UpgradeEquipment(Equipment.SHIELD);
        weapons.ApplyShieldDamage(Equipment.AXE, 1);
        weapons.ApplyShieldDamage(Equipment.SWORD, 1);
        weapons.ApplyShieldDamage(Equipment.AXE, 2);
        Assert.Equal(6, weapons.GetEquipment().shieldAmount);
        // The assertions fix the counts after each group of upgrades and hits.
        weapons.ApplyWeaponDamage(2, Equipment.AXE);
        Assert.Equal(8, weapons.GetEquipment().axeAmount);
        weapons.UpgradeEquipment(Equipment.SWORD);
        weapons.UpgradeEquipment(Equipment.SWORD);
        weapons.ApplyWeaponDamage(2, Equipment.SWORD);
        weapons.UpgradeEquipment(Equipment.AXE);
        weapons.UpgradeEquipment(Equipment.AXE);
        weapons.ApplyWeaponDamage(1, Equipment.AXE);
        Assert.Equal(9, weapons.GetEquipment().swordAmount);
        Assert.Equal(8, weapons.GetEquipment().axeAmount);
    }

    [Fact]
    public void StorageUpgradesEndWithTheirCosts()
    {
        TownCenter center = room.Game(new Vector3(63, 0, 30));
        Tap("mouse0");
        // The tap on the middle slot builds the warehouse, which brings capacity to 1100.
        BuildingTests.Until(() => center.GetResourceCapacity(Resource.WOOD) == 1100);
        center.AddResources(new ResourcesAmount(Resource.WOOD, 1000));
        GameObject.FindWithTag("Player").transform.position = new Vector3(66, 0, 30);
        // The test waits until the upgrade point has risen above y 0.9 before tapping.
        BuildingTests.Until(() => GameObject.Find("UpgradeStorageAP(Clone)").transform.position.y > 0.9f);
        for (int i = 0; i < 6; i++)
        {
            Tap("mouse0");
        }
        // Prices of 10 + 20 + 30 + 40 take 100 wood, and four upgrades of 1000 give 5100. The last
        // two taps find no more upgrades and change nothing.
        BuildingTests.Until(() => center.GetResource(Resource.WOOD) == 900);
        Assert.Equal(5100, center.GetResourceCapacity(Resource.WOOD));
        // Walking in again past the last cost still shows the mouse window.
        GameObject.FindWithTag("Player").transform.position = new Vector3(66, 0, 36);
        EngineHost.Step();
        GameObject.FindWithTag("Player").transform.position = new Vector3(66, 0, 30);
        EngineHost.Step();
        Assert.NotNull(GameObject.Find("MouseLB"));
    }

    /// <summary>
    /// A tree hit again in the second before it goes leaves the other trees standing.
    /// </summary>
    [Fact]
    public void AFelledTreeIsRemovedOnce()
    {
        room.Game(new Vector3(50, 0, 10));
        TerrainData terrain = GameObject.FindObjectOfType<TreesManager>().terrain;
        int standing = terrain.treeInstances.Length;
        TreeInfo tree = GameObject.FindGameObjectsWithTag("Tree").Select(t => t.GetComponent<TreeInfo>()).First(t => t.treeInstanceID == 0);
        // True means the hit of 100 felled the tree.
        Assert.True(tree.ReduceTreeHealth(100));
        // The tree is hit a second time before it is gone.
        tree.ReduceTreeHealth(1);
        Assert.Equal(standing - 1, terrain.treeInstances.Length);
    }

    /// <summary>
    /// Releasing RMB while the axe swings lowers the shield.
    /// </summary>
    [Fact]
    public void TheShieldComesDownWhenReleasedMidSwing()
    {
        room.Game(new Vector3(50, 0, 10));
        // The shield's collider shows whether the shield is up.
        Collider shield = GameObject.FindWithTag("Player").transform.Find("Shield").GetComponent<Shield>().weaponColldier;
        EngineHost.SetKey("mouse1", true);
        EngineHost.Step();
        EngineHost.SetKey("mouse0", true);
        EngineHost.Step();
        // With RMB held, the shield stays up even though the axe swing has started.
        Assert.True(shield.enabled);
        EngineHost.SetKey("mouse1", false);
        EngineHost.Step();
        EngineHost.SetKey("mouse0", false);
        EngineHost.Step();
        // RMB was released while LMB was still held, and the shield is down two frames later.
        Assert.False(shield.enabled);
    }
}
