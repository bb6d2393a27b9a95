/*
 * Turns this object every frame to share the main camera's forward and up directions, so the
 * canvas faces the viewer.
 */
using UnityEngine;

public class CanvasAdjust : MonoBehaviour
{
    public GameObject cameraToAdjust;

    void Start()
    {
        cameraToAdjust = GameObject.FindGameObjectWithTag("MainCamera").gameObject;
    }

    void Update()
    {
        transform.LookAt(transform.position + cameraToAdjust.transform.rotation * Vector3.forward, cameraToAdjust.transform.rotation * Vector3.up);
    }
}
