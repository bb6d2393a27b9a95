using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI entry showing one resource count.
/// </summary>
public class ResourceGeneric : MonoBehaviour
{
    private int amount;
    private Text textField;
    private bool initialized;

    public Resource type;


    // A bit clunky way to set starting params of an object but since we cannot simply seralize objects for photon network it is the fastest way (no DB)
    private void Initialize()
    {
        textField = gameObject.transform.Find("Name").GetComponent<Text>();

        textField.text = type.ToString();

        initialized = true;

    }

    /// <summary>
    /// Initialization is lazy, so the text is found on first use whichever method comes first.
    /// </summary>
    public void AddResource(int amount)
    {
        if(!initialized)
            Initialize();
        this.amount += amount;
        textField.text = this.amount.ToString();
    }

    public void RemoveResource(int value)
    {
        if(!initialized)
            Initialize();

        // Count is floored at 0.
        amount -= value;
        if(amount < 0)
            amount = 0;
            
        textField.text = amount.ToString();
    }

    public void ResetResource()
    {
        if(!initialized)
            Initialize();

        amount = 0;
        // After a reset the label shows the type name instead of 0.
        textField.text = type.ToString();
    }

    public int Amount()
    {
        return amount;
    }

}
