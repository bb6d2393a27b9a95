/*
 * Shows an expansion's health on its child canvas: Awake finds an optional HealthBar slider,
 * subscribes to the expansion's ExpansionHealth event and registers itself, and each event reveals
 * the bar and sets its value.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExpansionGUI : MonoBehaviour
{
    private Canvas canvasExpansion;
    private Slider healthBar;
    private Expansion attachedTo;

    void Awake()
    {
        attachedTo = gameObject.GetComponent<Expansion>();

        canvasExpansion = transform.Find("Canvas").GetComponent<Canvas>();
        healthBar = canvasExpansion.transform.Find("HealthBar")?.GetComponent<Slider>();

        attachedTo.ExpansionHealth += ExpansionHealth; 

        attachedTo.AssignExpansionGUIManager(this);
    }
    
    private void ExpansionHealth(float value)
    {
        if(!healthBar)
        {
            return;
        }

        healthBar.gameObject.SetActive(true);
        healthBar.value = value;

    }

    public void HealthBarBounds(int max, int min = 0)
    {
        // Sets the slider range; it needs the HealthBar child.
        healthBar.minValue = min;
        healthBar.maxValue = max;
    }
}
