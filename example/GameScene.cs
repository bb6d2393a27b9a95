// The match scene and its prefabs: player, trees, resource box, build spot, town centres, villages.
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;

public static class GameScene
{
    static readonly string[] resources = { "Wood", "Shield", "Sword", "Axe" };

    public static void Register()
    {
        EngineHost.RegisterScene(1, "Game", Game);
        var particles = EngineHost.RegisterPrefab("Prefabs/Particles", () => Child<ParticleSystem>(null, "Particles").gameObject);
        EngineHost.RegisterPrefab("Prefabs/TreeManager", () =>
        {
            var manager = new GameObject("TreeManager");
            manager.AddComponent<PhotonView>();
            var trees = manager.AddComponent<TreesManager>();
            trees.particles = particles;
            trees.terrain = new TerrainData { size = new Vector3(100, 10, 100) };
            trees.terrain.treeInstances = new[] { Tree(50, 33), Tree(46, 30), Tree(46, 34), Tree(50, 67), Tree(54, 70), Tree(54, 66) };
            return manager;
        });
        EngineHost.RegisterPrefab("Prefabs/MainCharacter/PaladinPhoton", Player);
        EngineHost.RegisterPrefab("Prefabs/ResourcesBox", () =>
        {
            var box = new GameObject("ResourcesBox");
            box.AddComponent<PhotonView>();
            box.AddComponent<ResourceBox>();
            Trigger(box, new Vector3(0, 1, 0), new Vector3(4, 2, 4));
            return box;
        });
        var blue = EngineHost.RegisterPrefab("Prefabs/Buildings/VillageBuildings/TownCenterBlue", () => TownCenter("TownCenterBlue", Team.BLUE, particles));
        var red = EngineHost.RegisterPrefab("Prefabs/Buildings/VillageBuildings/TownCenterRed", () => TownCenter("TownCenterRed", Team.RED, particles));
        EngineHost.RegisterPrefab("Prefabs/Buildings/BuildSpot", () =>
        {
            var spot = new GameObject("BuildSpot");
            spot.AddComponent<PhotonView>();
            Trigger(spot, new Vector3(0, 1, 0), new Vector3(2, 2, 2));
            var build = spot.AddComponent<BuildSpot>();
            Host.Set(build, "townCenterBlue", blue);
            Host.Set(build, "townCenterRed", red);
            return spot;
        });
        foreach (var kind in new[] { Resource.SHIELD, Resource.SWORD, Resource.AXE })
        {
            EngineHost.RegisterPrefab("Prefabs/Buildings/NeutralBuildings/Village" + kind, () => Village(kind));
        }
    }

    static void Game()
    {
        var manager = new GameObject("Manager") { tag = "Manager" };
        manager.AddComponent<PhotonView>().ViewID = 2;
        manager.AddComponent<GameManager>();
        manager.AddComponent<GUIManager>();
        manager.AddComponent<NetworkFunctions>();
        var setup = manager.AddComponent<GameSetup>();
        setup.blueSpawnPoints = new[] { Node(null, "BlueSpawn", new Vector3(50, 0, 30)).transform };
        setup.redSpawnPoints = new[] { Node(null, "RedSpawn", new Vector3(50, 0, 70)).transform };
        setup.TreeManagerPrefab = Resources.Load<GameObject>("Prefabs/TreeManager");
        Host.Set(setup, "buildSpotPrefab", Resources.Load<GameObject>("Prefabs/Buildings/BuildSpot"));
        Host.Set(setup, "neutralVillageShieldPrefab", Resources.Load<GameObject>("Prefabs/Buildings/NeutralBuildings/VillageSHIELD"));
        Host.Set(setup, "neutralVillageSwordPrefab", Resources.Load<GameObject>("Prefabs/Buildings/NeutralBuildings/VillageSWORD"));
        Host.Set(setup, "neutralVillageAxePrefab", Resources.Load<GameObject>("Prefabs/Buildings/NeutralBuildings/VillageAXE"));
        Host.Set(setup, "buildSpotBlue", Node(null, "BuildSpotBlue", new Vector3(58, 0, 30)).transform);
        Host.Set(setup, "buildSpotRed", Node(null, "BuildSpotRed", new Vector3(42, 0, 70)).transform);
        var villages = Node(null, "NeutralVillages", Vector3.zero);
        Host.Set(setup, "neutralVillages", villages);
        var kinds = new[] { Resource.SHIELD, Resource.SWORD, Resource.AXE };
        for (int row = 0; row < 3; row++)
        {
            var info = Node(villages, "Village" + row, new Vector3(35 + 15 * row, 0, 50)).AddComponent<NeutrallVillageBuildInfo>();
            info.row = row;
            info.type = kinds[row];
        }

        var canvas = new GameObject("MainCanvas") { tag = "MainCanvas" };
        canvas.AddComponent<Canvas>();
        var mouse = Node(canvas, "MouseWindow");
        Label(mouse, "MouseLB", "LMB");
        Label(mouse, "MouseRB", "RMB");
        Label(mouse, "MouseWB", "Wheel");
        Label(canvas, "ExitWindow", "Leave the match? Keypad Enter: leave, Escape: stay");
        var information = Node(canvas, "InformationWindow");
        Label(information, "Text", "");
        Child<Image>(Node(information, "OptionsWindow"), "Image");
        var create = Node(information, "CreateWindow");
        Child<Slider>(create, "Progress");
        var slots = Node(create, "SlotsWindow");
        for (int i = 1; i <= 5; i++)
        {
            Child<RawImage>(slots, "Slot" + i);
        }
        Amounts(Node(information, "CostInfo"));
        Amounts(Node(Node(canvas, "TeamResources"), "Resources"));
        Amounts(Node(Node(canvas, "PersonalResources"), "Resources"));
        var player = Node(canvas, "PlayerInfo");
        Child<Image>(Node(player, "PlayerHealth"), "HealthSlider").color = Color.red;
        foreach (var name in new[] { "Shield", "Sword", "Axe" })
        {
            var equipment = Node(player, name);
            for (int level = 1; level <= 3; level++)
            {
                Child<Image>(equipment, "Level" + level).sprite = new Sprite(name + level);
            }
            Label(equipment, "Amount", "");
        }

        new GameObject("MainCamera") { tag = "MainCamera" }.AddComponent<PlayerCamera>();
        new GameObject("MinimapCamera").AddComponent<MiniMap>();
    }

    static GameObject Player()
    {
        var player = new GameObject("PaladinPhoton") { tag = "Player", layer = 10 };
        player.AddComponent<PhotonView>();
        player.AddComponent<PhotonTransformView>();
        player.AddComponent<PlayerInfo>();
        player.AddComponent<PlayerMovement>();
        player.AddComponent<PlayerCombat>();
        var health = player.AddComponent<PlayerHealth>();
        player.AddComponent<PlayerWeapons>();
        player.AddComponent<PlayerResources>();
        player.AddComponent<Animator>().AddEvent("Death", 1f, "DeadEnd");
        player.AddComponent<Rigidbody>();
        var body = player.AddComponent<CapsuleCollider>();
        body.center = new Vector3(0, 1, 0);
        Host.Set(health, "playerColider", body);
        var bar = Node(player, "Canvas");
        bar.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
        Host.Set(health, "healthBar", Child<Slider>(bar, "HealthBar"));
        Child<MeshRenderer>(player, "MinimapIcon");

        var right = Path(player, "Hips/Spine/Spine1/Spine2/RightShoulder/RightArm/RightForeArm/RightHand/Weapon_joint");
        Hold<WeaponAxe>(player, "Axe", Joint(player, right, "Axe_joint", "Weapon", new Vector3(0, 1, 1.3f), new Vector3(0.6f, 1, 0.6f)));
        Hold<WeaponSword>(player, "Sword", Joint(player, right, "Sword_joint", "Weapon", new Vector3(0, 1, 1.3f), new Vector3(0.6f, 1, 0.6f)));
        var left = Path(player, "Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm/LeftForeArm");
        var shield = Joint(player, left, "Shield_joint", "Shield", new Vector3(0, 1, 0.65f), new Vector3(1.2f, 1.6f, 0.5f));
        shield.enabled = false;
        var blocker = shield.gameObject.AddComponent<ShieldCollider>();
        blocker.player = player;
        blocker.shieldCollider = shield;
        Hold<Shield>(player, "Shield", shield);
        return player;
    }

    static GameObject TownCenter(string name, Team team, GameObject particles)
    {
        var building = new GameObject(name) { tag = "MainBuilding" };
        building.AddComponent<PhotonView>();
        var center = building.AddComponent<TownCenter>();
        Host.Set(center, "ownerTeam", team);
        Host.Set(center, "buildTime", 2f);
        Host.Set(center, "destroyEffect", particles);
        building.AddComponent<BuildingResources>();
        building.AddComponent<BuildingGUI>();
        Child<Image>(building, "Image").sprite = new Sprite(name);
        Label(building, "InfoText", "Town Centre");
        Label(building, "Price", "50^0^0^0");
        Node(building, "AIPoint", new Vector3(0, 0, -6));
        var canvas = BuildingCanvas(building);
        canvas.AddComponent<CanvasAdjust>();
        Child<Slider>(canvas, "HealthBar");
        Markers(building, ("WoodAP", -4, 0), ("ShieldAP", -4, 3), ("SwordAP", -4, -3), ("AxeAP", -4, 6), ("VillagersAP", 0, -4),
            ("ExpansionSlot", 5, -6), ("ExpansionSlot", 5, 0), ("ExpansionSlot", 5, 6));
        var hitBox = Node(building, "Health");
        Trigger(hitBox, new Vector3(0, 1, 0), new Vector3(6, 4, 6));
        hitBox.AddComponent<BuildingHealth>().buildingHitParticles = particles;
        return building;
    }

    static GameObject Village(Resource kind)
    {
        var village = new GameObject("Village" + kind);
        village.AddComponent<PhotonView>();
        village.AddComponent<NeutralVillage>().buildingType = kind;
        village.AddComponent<BuildingResources>();
        village.AddComponent<BuildingGUI>();
        Node(village, "TeamRedCaptured");
        Node(village, "TeamBlueCaptured");
        Child<MeshRenderer>(village, "MinimapIcon");
        BuildingCanvas(village);
        Markers(village, ("WoodAP", 3, 0), (resources[(int)kind] + "AP", -3, 0));
        return village;
    }

    static GameObject BuildingCanvas(GameObject building)
    {
        var canvas = Node(building, "Canvas", new Vector3(0, 4, 0));
        canvas.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
        Amounts(Node(canvas, "Resources"), "Amount");
        return canvas;
    }

    static void Markers(GameObject building, params (string name, float x, float z)[] markers)
    {
        var points = Node(building, "ActionPoints");
        foreach (var marker in markers)
        {
            Node(points, marker.name, new Vector3(marker.x, 0, marker.z));
        }
    }

    static void Hold<T>(GameObject player, string name, Collider joint) where T : Weapon
    {
        var weapon = Child<T>(player, name);
        weapon.player = player;
        weapon.weaponColldier = joint;
    }

    static Collider Joint(GameObject player, GameObject bone, string name, string tag, Vector3 center, Vector3 size)
    {
        var joint = Node(bone, name);
        joint.tag = tag;
        var collider = Trigger(joint, center, size);
        if (tag == "Weapon")
        {
            joint.AddComponent<WeaponCollider>().player = player;
        }
        return collider;
    }

    static BoxCollider Trigger(GameObject owner, Vector3 center, Vector3 size)
    {
        var box = owner.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.center = center;
        box.size = size;
        return box;
    }

    static void Amounts(GameObject parent, string text = "Ammount")
    {
        foreach (var name in resources)
        {
            Label(Node(parent, name), text, "");
        }
    }

    static TreeInstance Tree(float x, float z)
    {
        return new TreeInstance { position = new Vector3(x / 100, 0, z / 100) };
    }

    static GameObject Path(GameObject root, string path)
    {
        foreach (var name in path.Split('/'))
        {
            root = root.transform.Find(name)?.gameObject ?? Node(root, name);
        }
        return root;
    }

    static GameObject Node(GameObject parent, string name, Vector3 position = default)
    {
        var node = new GameObject(name);
        if (parent)
        {
            node.transform.SetParent(parent.transform, false);
        }
        node.transform.localPosition = position;
        return node;
    }

    static T Child<T>(GameObject parent, string name) where T : Component
    {
        return Node(parent, name).AddComponent<T>();
    }

    static void Label(GameObject parent, string name, string text)
    {
        Child<Text>(parent, name).text = text;
    }
}
