/*
 * Checks game rule types in-process with no client session: resource arithmetic, comparison and
 * byte serialisation, equipment amounts and levels, the player's resource change event, tree wood
 * reservations, a counter shown on a child text, and a component that removes its own object.
 * EngineHost.Step advances one frame wherever a component's start logic matters.
 */
using Photon.Chat.UtilityScripts;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RuleTests
{
    [Fact]
    public void ResourcesAmountAddsSubtractsAndComparesEveryField()
    {
        var a = new ResourcesAmount(1, 0, 2, 0);
        // Adding an int raises all four fields, while a type-and-amount value fills only the named
        // field, here the fourth for AXE; reading ALL gives 0, and building from ALL gives all
        // zeros.
        Assert.True(a + 1 == new ResourcesAmount(2, 1, 3, 1));
        Assert.True(a + new ResourcesAmount(Resource.AXE, 4) == new ResourcesAmount(1, 0, 2, 4));
        Assert.True(a - new ResourcesAmount(2) == new ResourcesAmount(-1, -2, 0, -2));
        Assert.Equal(2, a.GetResource(Resource.SWORD));
        Assert.Equal(0, a.GetResource(Resource.ALL));
        Assert.True(new ResourcesAmount(Resource.ALL, 5) == 0);

        var b = new ResourcesAmount(1, 5, 0, 0);
        var c = new ResourcesAmount(2, 0, 0, 0);
        // The ordering is per field: b has less of the first field than c but more of the second,
        // so b < c and b >= c are both false.
        Assert.False(b < c);
        Assert.False(b >= c);
        Assert.True(new ResourcesAmount(3) >= new ResourcesAmount(3, 2, 1, 0));
        Assert.False(new ResourcesAmount(-1, 0, 0, 0) >= 0);
        Assert.True(b != c);
    }

    [Fact]
    public void ResourcesAmountSurvivesSerialization()
    {
        var a = new ResourcesAmount(7, 300, -2, 65536);
        // Four bytes per field, most significant first, so the 7 becomes 0, 0, 0, 7; 300, -2 and
        // 65536 cover multi-byte and negative values.
        byte[] bytes = ResourcesAmount.Serialize(a);
        Assert.Equal(16, bytes.Length);
        Assert.Equal(new byte[] { 0, 0, 0, 7 }, bytes[0..4]);
        Assert.True((ResourcesAmount)ResourcesAmount.Deserialize(bytes) == a);
    }

    [Fact]
    public void EquipmentInfoFloorsAmountsAndCountsLevels()
    {
        var eq = new EquipmentInfo(10);
        // Removing 15 from 10 floors at 0, adding 5 to 10 gives 15, and one LevelUP takes the
        // shield from 1 to 2, while NONE stays at 0.
        eq.RemoveEquipmentAmount(Equipment.SWORD, 15);
        eq.AddEquipmentAmount(Equipment.AXE, 5);
        eq.LevelUP(Equipment.SHIELD);
        eq.LevelUP(Equipment.NONE);
        Assert.Equal(0, eq.GetEquipmentAmount(Equipment.SWORD));
        Assert.Equal(15, eq.GetEquipmentAmount(Equipment.AXE));
        Assert.Equal(2, eq.GetEquipmentLevel(Equipment.SHIELD));
        Assert.Equal(1, eq.GetEquipmentLevel(Equipment.AXE));
        Assert.Equal(0, eq.GetEquipmentLevel(Equipment.NONE));
        Assert.Equal(0, eq.GetEquipmentAmount(Equipment.NONE));
    }

    [Fact]
    public void PlayerResourcesReportEveryChange()
    {
        var player = new GameObject("player").AddComponent<PlayerResources>();
        // The starting value of -1 lets the test see that the first step raised the event with all
        // zeros.
        ResourcesAmount shown = new ResourcesAmount(-1);
        player.ResourceUIChange += r => shown = r;
        EngineHost.Step();
        Assert.True(shown == 0);
        player.AddResources(new ResourcesAmount(Resource.WOOD, 5));
        player.RemoveResources(new ResourcesAmount(Resource.SHIELD, 2));
        // Wood is the first field and shield the second, and removing 2 shield leaves -2, so
        // removal here is not floored at zero.
        Assert.True(shown == new ResourcesAmount(5, -2, 0, 0));
        Assert.Equal(5, player.GetResource(Resource.WOOD));
        Assert.Equal(0, player.GetResource(Resource.NONE));
        Object.Destroy(player.gameObject);
    }

    [Fact]
    public void TreeReservationsStayWithinHealth()
    {
        var tree = new GameObject("tree").AddComponent<TreeInfo>();
        tree.SetupParams(3, 5, null, null);
        // With 3 and 5 as its first values, reserving 3 succeeds once, a second reservation of 3
        // fails, and after two health cuts of 2 the tree no longer has wood even for 1.
        Assert.True(tree.ReserveWood(3));
        Assert.True(tree.HasEnoughWood(2));
        Assert.False(tree.ReserveWood(3));
        Assert.False(tree.ReduceTreeHealth(2));
        Assert.True(tree.HasEnoughWood(2));
        Assert.False(tree.HasEnoughWood(3));
        Assert.False(tree.ReduceTreeHealth(2));
        Assert.False(tree.HasEnoughWood(1));
        tree.SetTreeInstanceID();
        Assert.Equal(2, tree.treeInstanceID);
        tree.SetTreeInstanceID(7);
        Assert.Equal(7, tree.treeInstanceID);
        Object.Destroy(tree.gameObject);
    }

    [Fact]
    public void ResourceGenericCountsOnItsNameText()
    {
        var counter = new GameObject("counter").AddComponent<ResourceGeneric>();
        var text = new GameObject("Name").AddComponent<Text>();
        text.transform.SetParent(counter.transform);
        counter.type = Resource.SWORD;
        // The counter writes its amount into the child Text named Name; removing 8 from 5 floors
        // at 0, and ResetResource shows the type name with an amount of 0.
        counter.AddResource(5);
        Assert.Equal("5", text.text);
        counter.RemoveResource(8);
        Assert.Equal(0, counter.Amount());
        Assert.Equal("0", text.text);
        counter.AddResource(2);
        counter.ResetResource();
        Assert.Equal("SWORD", text.text);
        Assert.Equal(0, counter.Amount());
        Object.Destroy(counter.gameObject);
    }

    [Fact]
    public void OnStartDeleteRemovesItsObjectAfterAFrame()
    {
        var go = new GameObject("temporary");
        go.AddComponent<OnStartDelete>();
        Assert.True(go);
        // The object is still alive right after the component is added and is gone after one step.
        EngineHost.Step();
        Assert.False(go);
    }
}
