/*
 * Marks a village area with a row and a single resource type, logging an error for ALL or NONE.
 */
using UnityEngine;

//assigns with village area
public class NeutrallVillageBuildInfo : MonoBehaviour
{
    public int row;
    
    public Resource type;

    void Start()
    {
        if(type == Resource.ALL || type == Resource.NONE)
           Debug.LogError("Incorect type of neutral village ");
    }
}
