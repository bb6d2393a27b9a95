/*
 * A value type counting four resources, with arithmetic that works field by field and comparisons
 * that hold only when they hold for every field. The scalar overloads apply one int to all four
 * fields. Serialize and Deserialize have the shapes of Photon's custom-type serializer delegates,
 * and both use the same fixed 16-byte field order: wood, shield, sword, axe.
 */
using ExitGames.Client.Photon;
using UnityEngine;

public struct ResourcesAmount
{
    public int wood;
    public int shield;
    public int sword;
    public int axe;

    public ResourcesAmount(int wood, int shield, int sword, int axe)
    {
        this.wood = wood;
        this.shield = shield;
        this.sword = sword;
        this.axe = axe;
    }

    /// <summary>
    /// Fills all four fields with one value, so new ResourcesAmount(0) is the empty stock.
    /// </summary>
    public ResourcesAmount(int amount)
    {
        this.wood = amount;
        this.shield = amount;
        this.sword = amount;
        this.axe = amount;
    }

    /// <summary>
    /// Funkcja zwraca wartość na podstawie Resource
    /// </summary>
    public int GetResource(Resource res)
    {
        switch (res)
        {
            case Resource.WOOD:
                return wood;
            case Resource.SHIELD:
                return shield;
            case Resource.SWORD:
                return sword;
            case Resource.AXE:
                return axe;
        }

        // Any Resource value without a case gives 0.
        return 0;
    }

    /// <summary>
    /// Sets only the named resource: (Resource.SWORD, 2) gives wood 0, shield 0, sword 2, axe 0,
    /// and an unknown value gives all zeros.
    /// </summary>
    public ResourcesAmount(Resource resource, int amount)
    {
        switch (resource)
        {
            case Resource.WOOD:
                this.wood = amount;
                this.shield = this.sword = this.axe = 0;
                break;
            case Resource.SHIELD:
                this.shield = amount;
                this.wood = this.sword = this.axe = 0;
                break;
            case Resource.SWORD:
                this.sword = amount;
                this.wood = this.shield = this.axe = 0;
                break;
            case Resource.AXE:
                this.axe = amount;
                this.wood = this.shield = this.sword = 0;
                break;
            default:
                this.wood = this.shield = this.sword = this.axe = 0;
                break;
        }
    }

    /// <summary>
    /// Adds each field separately; in an unchecked context, int overflow wraps.
    /// </summary>
    public static ResourcesAmount operator +(ResourcesAmount a, ResourcesAmount b)
    {
        ResourcesAmount ret;
        ret.wood = a.wood + b.wood;
        ret.shield = a.shield + b.shield;
        ret.sword = a.sword + b.sword;
        ret.axe = a.axe + b.axe;
        return ret;
    }

    /// <summary>
    /// For example, (1,2,3,4) + 1 gives (2,3,4,5).
    /// </summary>
    public static ResourcesAmount operator +(ResourcesAmount a, int amount)
    {
        ResourcesAmount retVal;
        retVal.wood = a.wood + amount;
        retVal.shield = a.shield + amount;
        retVal.sword = a.sword + amount;
        retVal.axe = a.axe + amount;
        return retVal;
    }

    /// <summary>
    /// Results may go negative, because nothing is clamped.
    /// </summary>
    public static ResourcesAmount operator -(ResourcesAmount a, ResourcesAmount b)
    {
        ResourcesAmount ret;
        ret.wood = a.wood - b.wood;
        ret.shield = a.shield - b.shield;
        ret.sword = a.sword - b.sword;
        ret.axe = a.axe - b.axe;
        return ret;
    }

    public static ResourcesAmount operator -(ResourcesAmount a, int amount)
    {
        ResourcesAmount retVal;
        retVal.wood = a.wood - amount;
        retVal.shield = a.shield - amount;
        retVal.sword = a.sword - amount;
        retVal.axe = a.axe - amount;
        return retVal;
    }

    /// <summary>
    /// Since every field must pass, these comparisons form only a partial order. For a = (1,5,0,0)
    /// and b = (2,2,0,0), both a &lt; b and a &gt;= b are false, so !(a &lt; b) does not mean a
    /// &gt;= b.
    /// </summary>
    public static bool operator <(ResourcesAmount a, ResourcesAmount b)
    {
        return a.wood < b.wood && a.shield < b.shield && a.sword < b.sword && a.axe < b.axe;
    }

    public static bool operator <(ResourcesAmount a, int amount)
    {
        return a.wood < amount && a.shield < amount && a.sword < amount && a.axe < amount;
    }

    public static bool operator <=(ResourcesAmount a, ResourcesAmount b)
    {
        return a.wood <= b.wood && a.shield <= b.shield && a.sword <= b.sword && a.axe <= b.axe;
    }

    public static bool operator <=(ResourcesAmount a, int amount)
    {
        return a.wood <= amount && a.shield <= amount && a.sword <= amount && a.axe <= amount;
    }

    public static bool operator >(ResourcesAmount a, ResourcesAmount b)
    {
        return a.wood > b.wood && a.shield > b.shield && a.sword > b.sword && a.axe > b.axe;
    }

    public static bool operator >(ResourcesAmount a, int amount)
    {
        return a.wood > amount && a.shield > amount && a.sword > amount && a.axe > amount;
    }

    public static bool operator >=(ResourcesAmount a, ResourcesAmount b)
    {
        return a.wood >= b.wood && a.shield >= b.shield && a.sword >= b.sword && a.axe >= b.axe;
    }

    /// <summary>
    /// True only if each field is at least amount; for example, (3,0,5,5) &gt;= 1 is false.
    /// </summary>
    public static bool operator >=(ResourcesAmount a, int amount)
    {
        return a.wood >= amount && a.shield >= amount && a.sword >= amount && a.axe >= amount;
    }

    /// <summary>
    /// Equal only when all four fields match; != is its negation.
    /// </summary>
    public static bool operator ==(ResourcesAmount a, ResourcesAmount b)
    {
        return a.wood == b.wood && a.shield == b.shield && a.sword == b.sword && a.axe == b.axe;
    }

    /// <summary>
    /// (0,0,0,0) == 0 is true, so this tests that all four fields equal one value.
    /// </summary>
    public static bool operator ==(ResourcesAmount a, int amount)
    {
        return a.wood == amount && a.shield == amount && a.sword == amount && a.axe == amount;
    }

    public static bool operator !=(ResourcesAmount a, ResourcesAmount b)
    {
        return !(a == b);
    }

    public static bool operator !=(ResourcesAmount a, int amount)
    {
        return !(a == amount);
    }

    /// <summary>
    /// Reads the four ints in the order Serialize writes them, with off advancing past each one.
    /// </summary>
    public static object Deserialize(byte[] data)
    {
        ResourcesAmount result = new ResourcesAmount();
        int off = 0;
        Protocol.Deserialize(out result.wood,data,ref off);
        Protocol.Deserialize(out result.shield,data,ref off);
        Protocol.Deserialize(out result.sword,data,ref off);
        Protocol.Deserialize(out result.axe,data,ref off);
        return result;
    }

    public static byte[] Serialize(object customType)
    {
        // Unboxing throws if the object is not a ResourcesAmount.
        ResourcesAmount c = (ResourcesAmount)customType;
        // Four ints of four bytes each make a 16-byte buffer, which the four writes fill exactly.
        byte[] bytes = new byte[sizeof(int)*4];
        int off = 0;
        Protocol.Serialize(c.wood,bytes,ref off);
        Protocol.Serialize(c.shield,bytes,ref off);
        Protocol.Serialize(c.sword,bytes,ref off);
        Protocol.Serialize(c.axe,bytes,ref off);
        
        return bytes;
    }
}
