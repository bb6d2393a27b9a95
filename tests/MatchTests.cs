/*
 * Plays two-client matches with held and tapped keys, mouse buttons, look and wait commands, then
 * checks each client's player position line, head-up display texts, health slider and scene name.
 * Send issues a command list in order, Swing repeats a tap-and-wait swing, and Meet walks both
 * players to the middle facing each other so the combat tests begin from the same spot. The last
 * test loads the character prefab in-process and calls the private weapon-switch method through
 * reflection.
 */
using UnityEngine;
using Xunit;

public class MatchTests
{
    const string Hud = "^Text MainCanvas/PlayerInfo/";

    /// <summary>
    /// Order matters: the waits between a hold and its release set how long a key stays down.
    /// </summary>
    static void Send(Client c, params string[] commands)
    {
        foreach (var command in commands)
        {
            c.Send(command);
        }
    }

    static void Swing(Client c, int times)
    {
        for (int i = 0; i < times; i++)
        {
            Send(c, "tap mouse0", "wait 0.1");
        }
    }

    /// <summary>Both walk to the middle and face each other, 1.9 apart.</summary>
    static Session Meet()
    {
        var s = Session.Match();
        Send(s[1], "look 18 0", "wait 1");
        // Both walk for 6.35 from the spawns checked at the start of a match, z=30 and z=70;
        // player 0 ends at z=49.x, about 19 units on, and player 1, having turned to heading 180,
        // at z=50.x or 51.x.
        Send(s[0], "hold w", "wait 6.35", "release w");
        Send(s[1], "hold w", "wait 6.35", "release w");
        s[0].WaitFor(@"^player x=50\.00 y=0\.00 z=49\.\d+ heading=0$");
        s[1].WaitFor(@"^player x=50\.00 y=0\.00 z=5[01]\.\d+ heading=180$");
        Send(s[0], "wait 0.5");
        Send(s[1], "wait 0.5");
        return s;
    }

    [Fact]
    public void L6_StartTheMatch()
    {
        using var s = Session.Match();
        s[0].WaitFor("^player x=50.00 y=0.00 z=30.00 heading=0$");
        s[1].WaitFor("^player x=50.00 y=0.00 z=70.00 heading=0$");
        for (int i = 0; i < 2; i++)
        {
            var screen = s[i].Show();
            Assert.Contains("HealthSlider = color=red fill=1\n", screen);
            foreach (var kind in new[] { "Shield", "Sword", "Axe" })
            {
                Assert.Contains("PlayerInfo/" + kind + "/Amount = 10\n", screen);
                Assert.Contains("Image MainCanvas/PlayerInfo/" + kind + "/Level1 =", screen);
                Assert.DoesNotContain(kind + "/Level2", screen);
                Assert.Contains("PersonalResources/Resources/" + kind + "/Ammount = 0\n", screen);
            }
            Assert.Contains("PersonalResources/Resources/Wood/Ammount = 0\n", screen);
        }
    }

    [Fact]
    public void M1_MoveAndLook()
    {
        using var s = Meet();
        // After turning by 9, stepping right and turning back by -9, the check expects x still at
        // 50.00 and z at 47 or 48, with the main camera 2 up at z 45 or 46 and the minimap camera
        // fixed at z=100.
        Send(s[0], "look 9 0", "wait 1", "hold d", "wait 0.5", "release d", "look -9 0");
        s[0].WaitFor(@"^player x=50\.00 y=0\.00 z=4[78]\.\d+ heading=0$");
        s[0].WaitFor(@"^object MainCamera x=50\.00 y=2\.00 z=4[56]\.\d+", showName: "MainCamera");
        s[0].WaitFor(@"^object MinimapCamera x=50\.00 y=50\.00 z=100\.00", showName: "MinimapCamera");
        Send(s[0], "hold w", "wait 0.5", "release w");
        s[0].WaitFor(@"^player x=50\.00 y=0\.00 z=49\.\d+ heading=0$");
        Send(s[1], "wait 0.5");
        // One swing by player 1 across the gap must take player 0's health from 1 to 0.9.
        Swing(s[1], 1);
        s[0].WaitFor("HealthSlider = color=red fill=0.9$");
    }

    [Fact]
    public void M2_Chop()
    {
        using var s = Session.Match();
        Send(s[0], "hold w", "wait 0.5", "release w");
        // Two swings must give 10 wood, so each swing is worth 5.
        Swing(s[0], 2);
        s[0].WaitFor("PersonalResources/Resources/Wood/Ammount = 10$");
        // 98 more swings make 100 in all; the first dump line showing a non-zero count is kept,
        // and two further swings must leave that exact line unchanged.
        Swing(s[0], 98);
        Send(s[0], "wait 1.5");
        var felled = s[0].WaitFor("PersonalResources/Resources/Wood/Ammount = [1-9]", 60);
        Swing(s[0], 2);
        s[0].WaitFor("^" + System.Text.RegularExpressions.Regex.Escape(felled) + "$");
        // At 5 per swing, 100 swings make 500; the pattern also accepts 505.
        Assert.Matches("Wood/Ammount = 50[05]$", felled);
        // Player 1 turns, walks to z=34 and swings twice there, and its wood must still read 0.
        Send(s[1], "look 18 0", "wait 1", "hold w", "wait 11.83", "release w");
        s[1].WaitFor(@"^player x=50\.00 y=0\.00 z=34\.\d+ heading=180$");
        Swing(s[1], 2);
        Send(s[1], "wait 1");
        Assert.Matches("(?m)PersonalResources/Resources/Wood/Ammount = 0$", s[1].Show());
    }

    [Fact]
    public void M12_Weapons()
    {
        using var s = Session.Match();
        s[0].Send("scroll 1");
        // Scrolling up swaps the axe entry on the HUD for the sword, and scrolling down swaps it
        // back.
        s[0].WaitGone(Hud + "Axe/Amount");
        s[0].WaitFor(Hud + "Sword/Amount = 10$");
        s[0].Send("scroll -1");
        s[0].WaitGone(Hud + "Sword/Amount");
        s[0].WaitFor(Hud + "Axe/Amount = 10$");
    }

    [Fact]
    public void M13_Fight()
    {
        using var s = Meet();
        // An axe hit takes player 1 from 1 to 0.9 and costs one axe, and a sword hit takes 0.2
        // more, to 0.7, and costs one sword. With mouse1 held by player 1, the next sword hit
        // costs player 1 one shield and player 0 three swords, and lowers health by only 0.2, to
        // 0.5.
        Swing(s[0], 1);
        s[1].WaitFor("fill=0.9$");
        s[0].WaitFor(Hud + "Axe/Amount = 9$");
        Send(s[0], "scroll 1");
        Swing(s[0], 1);
        s[1].WaitFor("fill=0.7$");
        s[0].WaitFor(Hud + "Sword/Amount = 9$");
        Send(s[1], "hold mouse1");
        Send(s[0], "wait 0.5");
        Swing(s[0], 1);
        s[1].WaitFor(Hud + "Shield/Amount = 9$");
        s[0].WaitFor(Hud + "Sword/Amount = 6$");
        s[1].WaitFor("fill=0.5$");
    }

    [Fact]
    public void M14_DeathAndRespawn()
    {
        using var s = Session.Match();
        // The 0.5 step here plus the 5.85 below adds up to Meet's 6.35, so both players end face
        // to face after player 1 has picked up 5 wood.
        Send(s[1], "look 18 0", "wait 1", "hold w", "wait 0.5", "release w");
        Swing(s[1], 1);
        s[1].WaitFor("Wood/Ammount = 5$");
        Send(s[1], "hold w", "wait 5.85", "release w", "hold mouse1");
        Send(s[0], "hold w", "wait 6.35", "release w");
        s[1].WaitFor(@"^player x=50\.00 y=0\.00 z=5[01]\.\d+ heading=180$");
        s[0].WaitFor(@"^player x=50\.00 y=0\.00 z=49\.\d+ heading=0$");
        Send(s[0], "wait 0.5");
        Swing(s[0], 1);
        s[1].WaitFor(Hud + "Shield/Amount = 8$");
        s[1].Send("release mouse1");
        s[1].Show();
        // After the release, five sword swings must kill player 1: its player line disappears and
        // returns at the z=70 spawn, while player 0's wood rises to 5.
        Send(s[0], "wait 0.5", "scroll 1", "wait 0.5");
        Swing(s[0], 5);
        s[0].WaitFor("Wood/Ammount = 5$");
        s[1].WaitGone("^player ");
        s[1].WaitFor("^player x=50.00 y=0.00 z=70.00 heading=0$");
        // After respawn the shield keeps its lowered 8, wood resets to 0 and health is full again.
        var screen = s[1].Show();
        Assert.Contains("Shield/Amount = 8\n", screen);
        Assert.Contains("Wood/Ammount = 0\n", screen);
        Assert.Contains("fill=1\n", screen);
    }

    [Fact]
    public void M19_TeamWithNoPlayersLeftLoses()
    {
        using var s = Session.Match();
        s[1].Send("quit");
        // The client left behind must reach the victory scene, with 40 passed as the wait limit.
        s[0].WaitFor("^scene VictoryScene", 40);
    }

    [Fact]
    public void M20_LeaveTheMatch()
    {
        using var s = Session.Match();
        // The first Escape opens the exit window and the second closes it with the game scene
        // still loaded; Escape followed by KeypadEnter then leaves the match.
        s[0].Send("tap Escape");
        s[0].WaitFor("^Text MainCanvas/ExitWindow = ");
        s[0].Send("tap Escape");
        s[0].WaitGone("ExitWindow");
        s[0].WaitFor("^scene Game");
        Send(s[0], "tap Escape", "tap KeypadEnter");
        s[0].WaitFor("^scene LooseScene");
        s[1].WaitFor("^scene VictoryScene", 40);
    }

    [Fact]
    public void M21_BackToTheLobby()
    {
        using var s = Session.Match();
        Send(s[1], "tap Escape", "tap KeypadEnter");
        s[1].WaitFor("^scene LooseScene");
        s[0].WaitFor("^scene VictoryScene", 40);
        for (int i = 0; i < 2; i++)
        {
            s[i].Send("click BackToLobby");
            s[i].WaitFor(@"^Text Lobby/LobbyWindow/playersInLobby = \d");
        }
        s[0].Send("click CreateRoom");
        s[0].WaitFor(@"^Text Lobby/RoomWindow/roomName = Room N\. \d+$");
    }

    [Fact]
    public void TheWheelSkipsAnEmptyWeapon()
    {
        // A Manager-tagged object with NetworkFunctions exists before the prefab is instantiated,
        // and one engine step runs before the weapons are used.
        GameScene.Register();
        new GameObject("Manager") { tag = "Manager" }.AddComponent<NetworkFunctions>();
        var weapons = Object.Instantiate(Resources.Load<GameObject>("Prefabs/MainCharacter/PaladinPhoton")).GetComponent<PlayerWeapons>();
        EngineHost.Step();
        var wheel = typeof(PlayerWeapons).GetMethod("SetWeapon", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        var equipment = new EquipmentInfo(10);
        // With the sword emptied, switching with true must skip it and settle on the axe.
        equipment.RemoveEquipmentAmount(Equipment.SWORD, 10);
        weapons.SetEquipment(equipment);
        wheel.Invoke(weapons, new object[] { true });
        Assert.IsType<WeaponAxe>(weapons.GetActiveWeapon());
        // With the axe emptied as well, switching with false must leave no active weapon.
        equipment.RemoveEquipmentAmount(Equipment.AXE, 10);
        weapons.SetEquipment(equipment);
        wheel.Invoke(weapons, new object[] { false });
        Assert.Null(weapons.GetActiveWeapon());
    }
}
