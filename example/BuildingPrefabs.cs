// The village buildings, expansions, action points with their options, and the villager.
using System;
using Photon.Pun;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

public static class BuildingPrefabs
{
    private static readonly string[] Kinds = { "Wood", "Shield", "Sword", "Axe" };

    public static void Register()
    {
        GameObject particles = Resources.Load<GameObject>("Prefabs/Particles");
        Building<Warehouse>("Warehouse", particles, "UpgradeStorageAP");
        Building<VillagerHut>("VillagerHut", particles, "UpgradeVillagerAP");
        Building<Blacksmith>("Blacksmith", particles, "ShieldWeaponAP", "SwordWeaponAP", "AxeWeaponAP");
        for (int i = 0; i < Kinds.Length; i++)
        {
            Resource resource = (Resource)i;
            Expansion(Kinds[i] + "Expansion", resource, particles);
            Point<ResourceAP>(Kinds[i] + "AP", point => point.resource = resource);
            if (i > 0)
            {
                Equipment equipment = (Equipment)(i - 1);
                Point<WeaponAP>(Kinds[i] + "WeaponAP", point =>
                {
                    Host.Set(point, "resource", resource);
                    Host.Set(point, "equipment", equipment);
                    Costs(point.gameObject, "UpgradeCosts", "20^0^0^0", "40^0^0^0");
                    Costs(point.gameObject, "RefillCosts", "1^0^0^0", "2^0^0^0", "3^0^0^0");
                });
            }
        }
        Point<VillagersAP>("VillagersAP");
        Point<ExpansionSlot>("ExpansionSlot");
        Point<UpgradeStorageAP>("UpgradeStorageAP", point => Upgrade(point, "Storage +1000", "10^0^0^0", "20^0^0^0", "30^0^0^0", "40^0^0^0"));
        Point<UpgradeVillagerAP>("UpgradeVillagerAP", point => Upgrade(point, "Villagers carry +10", "10^0^0^0", "20^0^0^0"));
        Option("WeaponOptions/Refill", "Refill: scroll sets how many");
        Option("WeaponOptions/Upgrade", "Upgrade: next level");
        Option("VillagersOptions/Villager", "Villager: 80 wood, 20 axes");
        EngineHost.RegisterPrefab("Prefabs/AI/Villager", () =>
        {
            GameObject villager = Child(null, "Villager");
            villager.AddComponent<PhotonView>();
            villager.AddComponent<PhotonTransformView>();
            villager.AddComponent<Animator>();
            VillagerAI ai = villager.AddComponent<VillagerAI>();
            Host.Set(ai, "axe", Child(villager, "Axe"));
            Host.Set(ai, "wood", Child(villager, "Wood"));
            Host.Set(villager.AddComponent<VillagerHealth>(), "bloodParticles", particles);
            NavMeshAgent agent = villager.AddComponent<NavMeshAgent>();
            agent.speed = 3;
            agent.stoppingDistance = 1;
            villager.AddComponent<CapsuleCollider>().center = Vector3.up;
            return villager;
        });
    }

    private static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        if (parent)
        {
            child.transform.SetParent(parent.transform);
        }
        return child;
    }

    private static void Building<T>(string name, GameObject particles, params string[] points) where T : Building
    {
        EngineHost.RegisterPrefab("Prefabs/Buildings/VillageBuildings/" + name, () =>
        {
            GameObject building = Child(null, name);
            building.AddComponent<PhotonView>();
            building.AddComponent<BuildingResources>();
            Host.Set(building.AddComponent<T>(), "buildTime", 2f);
            building.AddComponent<BuildingGUI>();
            Parts(building, name, particles);
            GameObject markers = Child(building, "ActionPoints");
            for (int i = 0; i < points.Length; i++)
            {
                Child(markers, points[i]).transform.position = new Vector3(3 + 3.5f * i, 0, 0);
            }
            return building;
        });
    }

    private static void Expansion(string name, Resource resource, GameObject particles)
    {
        EngineHost.RegisterPrefab("Prefabs/Buildings/Expansions/" + name, () =>
        {
            GameObject expansion = Child(null, name);
            expansion.AddComponent<PhotonView>();
            expansion.AddComponent<ResourceExpansion>().resource = resource;
            expansion.AddComponent<ExpansionGUI>();
            Parts(expansion, name, particles);
            return expansion;
        });
    }

    /// <summary>
    /// What every building and expansion carries: the health bar canvas, the option window's
    /// Image and InfoText, and the trigger that takes axe hits.
    /// </summary>
    private static void Parts(GameObject building, string name, GameObject particles)
    {
        GameObject canvas = Child(building, "Canvas");
        canvas.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
        canvas.AddComponent<CanvasAdjust>();
        canvas.transform.position = new Vector3(0, 4, 0);
        Child(canvas, "HealthBar").AddComponent<Slider>();
        Face(building, name);
        GameObject health = Child(building, "Health");
        health.AddComponent<BuildingHealth>().buildingHitParticles = particles;
        Trigger(health, 6);
    }

    private static void Face(GameObject target, string info)
    {
        Child(target, "Image").AddComponent<Image>().sprite = new Sprite(info);
        Child(target, "InfoText").AddComponent<Text>().text = info;
    }

    private static void Trigger(GameObject target, float size)
    {
        BoxCollider box = target.AddComponent<BoxCollider>();
        box.size = new Vector3(size, size, size);
        box.isTrigger = true;
    }

    private static void Point<T>(string name, Action<T> setup = null) where T : Interactable
    {
        EngineHost.RegisterPrefab("Prefabs/ActionPoints/" + name, () =>
        {
            GameObject point = Child(null, name);
            point.AddComponent<PhotonView>();
            Trigger(point, 2);
            Child(point, "ActivnessIndicator").AddComponent<MeshRenderer>();
            T component = point.AddComponent<T>();
            setup?.Invoke(component);
            return point;
        });
    }

    private static void Upgrade(Interactable point, string info, params string[] costs)
    {
        Face(point.gameObject, info);
        Costs(point.gameObject, "UpgradeCosts", costs);
    }

    private static void Costs(GameObject point, string name, params string[] costs)
    {
        GameObject list = Child(point, name);
        foreach (string cost in costs)
        {
            Child(list, cost).AddComponent<Text>().text = cost;
        }
    }

    private static void Option(string path, string info)
    {
        EngineHost.RegisterPrefab("Prefabs/ActionPoints/" + path, () =>
        {
            GameObject option = Child(null, path.Substring(path.IndexOf('/') + 1));
            Face(option, info);
            return option;
        });
    }
}
