/*
 * Turns the camera toward the herder's current target each frame with a damped yaw. The target
 * comes from Herder_DMPController on the same object, and delta is the signed angle from the
 * target direction to the camera's forward. The turn aDx = (-b·aDx - kg·delta)·deltaTime is
 * applied in degrees to the camera's local rotation.
 */
using UnityEngine;

public class Herder_Head_DMPController : MonoBehaviour
{
    public Camera playerCamera;
    public GameObject HMD;
    public Transform currentTargetObject;
    private float aDx;

    public float b = 1f; // damping
    public float kg = 1f; // gain

    public  void Start()
    {
        currentTargetObject = null;
    }

    private void Update()
    {
        currentTargetObject = GetComponent<Herder_DMPController>().currentTargetObject;

        if(currentTargetObject == null)
        {
            return;
        }

        float psigmagj = Vector3.SignedAngle(currentTargetObject.position - transform.position, transform.forward, Vector3.up);
        float delta = Vector3.SignedAngle(currentTargetObject.position - transform.position, playerCamera.transform.forward, Vector3.up);

        Debug.Log(psigmagj.ToString() + "  "+delta.ToString());

        // Calculate acceleration
        float aDxx = -b * aDx - kg * delta;
        aDx = aDxx * Time.deltaTime;

        Quaternion newHeadRotation = Quaternion.Euler(new Vector3(0f, aDx, 0f));
        Debug.Log(newHeadRotation);

        playerCamera.transform.localRotation *= newHeadRotation;

    }
}
