/*
 * Holds one player's stock of wood, shields, swords and axes as a ResourcesAmount, and raises
 * ResourceUIChange with the new totals after each change, including the zero start in Start.
 * Because ResourcesAmount is a struct, Resources and GetResources hand out copies, so only
 * AddResources and RemoveResources change the stock.
 */
using System;
using UnityEngine;

public class PlayerResources : MonoBehaviour
{
    private ResourcesAmount resources;

    public event Action<ResourcesAmount> ResourceUIChange;

    public ResourcesAmount Resources
    {
        get
        {
            return resources;
        }
        private set
        {
            resources = value;
        }
    }
    void Start()
    {
        // Subscribers added before Start receive these all-zero totals.
        Resources = new ResourcesAmount(0);
        OnResourceUIChange(Resources);
    }

    /// <summary>
    /// Funkcja dodaje zasoby do magazynu gracza
    /// </summary>
    public void AddResources(ResourcesAmount res)
    {
        Resources += res;
        OnResourceUIChange(Resources);
    }

    /// <summary>
    /// Funkcja zabiera zasoby z magazynu gracza
    /// </summary>
    public void RemoveResources(ResourcesAmount res)
    {
        // Nothing here stops a count from going below zero.
        Resources -= res;
        OnResourceUIChange(Resources);
    }

    /// <summary>
    /// Funkcja zwraca stan magazynu gracza
    /// </summary>
    public int GetResource(Resource res)
    {
        switch (res)
        {
            case Resource.WOOD:
                return Resources.wood;
            case Resource.SHIELD:
                return Resources.shield;
            case Resource.SWORD:
                return Resources.sword;
            case Resource.AXE:
                return Resources.axe;
        }

        // Any Resource value without a case returns 0.
        return 0;
    }

    public ResourcesAmount GetResources()
    {
        return Resources;
    }

    private void OnResourceUIChange(ResourcesAmount resources)
    {
        if (ResourceUIChange != null)
        {
            ResourceUIChange(resources);
        }
    }
}
