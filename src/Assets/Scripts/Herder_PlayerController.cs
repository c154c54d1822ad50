/*
 * Lets a player walk and turn with keyboard and mouse once active is set, locking and hiding the
 * cursor while active. Velocities are zeroed each frame, so motion comes only from transform
 * edits.
 */
using UnityEngine;

// BIG FENCE 30 X 30 
// SMALL FENCE 12 X 12
public class Herder_PlayerController : MonoBehaviour
{

    public float movementSpeed = 5f;
    private float rotationSpeed = 1f;

    public bool active;

    public Camera playerCamera;

    private void Start()
    {
        active = false;
    }
    private void Update()
    {
        if (active)
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;

            GetComponent<Rigidbody>().velocity = Vector3.zero;
            GetComponent<Rigidbody>().angularVelocity = Vector3.zero;

            transform.Rotate(0f, Input.GetAxis("Mouse X") * rotationSpeed, 0f);

            Vector3 movmentDirection = Vector3.zero;
            // W takes precedence over S and D over A. Diagonal input adds two unit vectors without
            // normalizing, so diagonal movement is about 1.41 times faster.
            if (Input.GetKey(KeyCode.W))
            {
                movmentDirection += transform.forward;
            }
            else if (Input.GetKey(KeyCode.S))
            {
                movmentDirection += transform.forward * -1f;
            }

            if (Input.GetKey(KeyCode.D))
            {
                movmentDirection += transform.right;
            }
            else if (Input.GetKey(KeyCode.A))
            {
                movmentDirection += transform.right * -1f;
            }

            transform.localPosition += movmentDirection * movementSpeed * Time.deltaTime;
        }

    }



}
