/*
 * Drives the local player's physics movement, mouse yaw and locomotion animations, and holds the
 * death state. FixedUpdate runs only on the owning client while input is enabled. In it,
 * InputToState reads keys into a state, speed and axis values, Rotate turns the body from smoothed
 * mouse X, and Move shifts the Rigidbody unless the player is idle. Death locks input and stops
 * this loop, and DeadEnd then passes the owner's death to PlayerInfo to despawn.
 */
using Photon.Pun;
using UnityEngine;

public class PlayerMovement : MonoBehaviourPunCallbacks
{
    public float sensitivity = 5f;
    public float smoothing = 2f;

    private PhotonView PV;
    private Animator animator;
    private Rigidbody rigidbody;
    private PlayerInfo playerInfo;
    public bool inputEnabled = true;
    private float horizontalMove = 0;
    private float verticalMove = 0;
    private Vector2 mouseLook;
    private Vector2 smoothV;
    private bool mouseInputEnabled = true;

    /// <summary>
    /// Units per second; InputToState switches it between walkSpeed and runSpeed.
    /// </summary>
    private int speed = walkSpeed;
    public enum MovementState
    {
        Idle,
        Walk,
        Run,
        Dead
    }
    public bool playerDestroying { get; private set; }
    public MovementState CurrentState { get; private set; }
    private const int walkSpeed = 3;
    private const int runSpeed = 8;
    private void Awake()
    {
        PV = GetComponent<PhotonView>();
        animator = GetComponent<Animator>();
        rigidbody = GetComponent<Rigidbody>();
        playerInfo = GetComponent<PlayerInfo>();
    }

    void FixedUpdate()
    {
        if (CurrentState == MovementState.Dead)
        {
            return;
        }
        if (inputEnabled && PV.IsMine)
        {
            InputToState();
            Rotate();
            if(CurrentState != MovementState.Idle)
            {
                Move();
            }
        }
    }

    /// <summary>
    /// Destroying a living player still runs Death, and playerDestroying is raised first so it
    /// already reads true during that call.
    /// </summary>
    private void OnDestroy()
    {
        if(CurrentState != MovementState.Dead)
        {
            playerDestroying = true;
            Death();
        }
    }

    void Move()
    {
        Vector3 vMove = verticalMove * transform.forward;
        Vector3 hMove = horizontalMove * transform.right;
        Vector3 move = vMove + hMove;
        // Normalising keeps diagonal input as fast as straight input. At walk speed 3 and Unity's
        // default fixed step of 0.02 s, each step moves 0.06 units.
        move = move.normalized;
        move = move.normalized * speed * Time.deltaTime;
        // Vertical movement is dropped before the position is added, so MovePosition keeps the
        // current height.
        move.y = 0;

        move += transform.position;

        rigidbody.MovePosition(move);
    }
    /// <summary>
    /// Raw mouse input is scaled by sensitivity times smoothing, then lerped with factor
    /// 1/smoothing as a low-pass filter. With the defaults, a steady raw X of 1 becomes 10, and
    /// smoothV.x moves 5, 7.5, 8.75 towards 10. mouseLook accumulates the total yaw, and only its x
    /// part is applied.
    /// </summary>
    void Rotate()
    {
        Vector2 mouseDir = new Vector2(Input.GetAxisRaw("Mouse X"), Input.GetAxisRaw("Mouse Y"));

        mouseDir = Vector2.Scale(mouseDir,
            new Vector2(sensitivity * smoothing, sensitivity * smoothing));

        smoothV.x = Mathf.Lerp(smoothV.x, mouseDir.x, 1f / smoothing);
        smoothV.y = Mathf.Lerp(smoothV.y, mouseDir.y, 1f / smoothing);

        mouseLook += smoothV;

        transform.localRotation = Quaternion.AngleAxis(mouseLook.x, transform.up);
    }


    void InputToState()
    {
        // Axis values are read only while a movement key is down; releasing all keys zeroes them
        // in the else branch, so the player stops at once.
        if (Input.GetKey("w") || Input.GetKey("a") || Input.GetKey("s") || Input.GetKey("d"))
        {
            horizontalMove = Input.GetAxis("Horizontal");
            verticalMove = Input.GetAxis("Vertical");

            animator.SetFloat("animX", horizontalMove);
            animator.SetFloat("animZ", verticalMove);

            if (Input.GetKey(KeyCode.LeftShift))
            {
                CurrentState = MovementState.Run;
                animator.SetBool("Run", true);
                // Backing up with Shift keeps walk speed, even though the Run state and animation
                // are set.
                if (!Input.GetKey("s"))
                {
                    speed = runSpeed;
                }
                else
                {
                    speed = walkSpeed;
                }
            }
            else
            {
                CurrentState = MovementState.Walk;
                animator.SetBool("Run", false);
                animator.SetBool("Walk", true);
                speed = walkSpeed;
            }
        }
        else
        {
            CurrentState = MovementState.Idle;
            animator.SetBool("Walk", false);
            animator.SetBool("Run", false);
            horizontalMove = 0f;
            verticalMove = 0f;
            speed = walkSpeed;
        }
    }

    /// <summary>
    /// With input off and the state Dead, FixedUpdate returns early from now on.
    /// </summary>
    public void Death()
    {
        Debug.Log("Death");
        animator.SetBool("Death", true);
        CurrentState = MovementState.Dead;
        inputEnabled = false;
    }
    public void DeadStart()
    {
        animator.SetBool("Death", false);
    }
    /// <summary>
    /// Only the owner forwards the death, so the despawn is requested once.
    /// </summary>
    public void DeadEnd()
    {
        Debug.Log("DeadEnd");
        if (PV.IsMine)
        {
            playerInfo.Death();
        }
    }

}
