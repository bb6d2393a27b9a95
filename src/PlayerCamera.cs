/*
 * Keeps the camera on a vertical circle of radius distanceFromCharacter around a point two units
 * above the static character, updating in LateUpdate so it follows that frame's movement. Mouse Y
 * drives a pitch clamped to ±30 degrees, and yaw is copied from the character.
 */
using UnityEngine;

public class PlayerCamera : MonoBehaviour
{
    public float sensitivity = 5f;
    public float smoothing = 2f;
    public float distanceFromCharacter = 2f;
    public float rotationX;
    public static GameObject character;

    private Vector2 smoothV;
    private Vector2 mouseLook;

    void Start()
    {
        

    }
 
    void LateUpdate()
    {
        if (!character)
        {
            return;
        }
        rotationX += Input.GetAxis("Mouse Y") * sensitivity;
        rotationX = Mathf.Clamp(rotationX, -30, 30);

        float rotationY = character.transform.localEulerAngles.y;
        transform.localEulerAngles = new Vector3(rotationX, rotationY, 0);

        // With d = 2 and a pitch of 30, the forward offset is -2 + (2 - 1.73) = -1.73 and the up
        // offset is 2 + 1 = 3.
        float cos = distanceFromCharacter - Mathf.Cos(Mathf.Deg2Rad * rotationX) * distanceFromCharacter;
        float sin = Mathf.Sin(Mathf.Deg2Rad * rotationX) * distanceFromCharacter;

        transform.position = character.transform.position + character.transform.up * 2 - character.transform.forward * distanceFromCharacter;
        transform.position += sin * character.transform.up;
        transform.position += cos * character.transform.forward;
    }
}
