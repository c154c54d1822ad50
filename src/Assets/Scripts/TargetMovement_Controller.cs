/*
 * Each physics step sets the animal's Rigidbody velocity to the sum of pushes away from every
 * herder nearer than flightDistance on the ground plane. The velocity is zero while the animal is
 * inactive or no herder is near. inContainmentArea checks x and z against half the area's scale.
 */
using UnityEngine;

// a target (sheep): flees the herders that come nearer than its flight distance, faster the nearer
public class TargetMovement_Controller : MonoBehaviour
{
    public bool active;
    public Vector3 initPos;
    public Transform[] herders;
    public Transform containmentArea;
    public float flightDistance = 8f;
    public float maxSpeed = 3f;

    public bool inContainmentArea
    {
        get
        {
            Vector3 offset = transform.position - containmentArea.position;
            return Mathf.Abs(offset.x) < containmentArea.lossyScale.x / 2f && Mathf.Abs(offset.z) < containmentArea.lossyScale.z / 2f;
        }
    }

    private void Awake()
    {
        initPos = transform.position;
    }

    private void FixedUpdate()
    {
        Vector3 velocity = Vector3.zero;
        if (active)
        {
            foreach (Transform herder in herders)
            {
                Vector3 away = transform.position - herder.position;
                away.y = 0f;
                if (away.magnitude < flightDistance)
                {
                    // At the defaults, a herder 2 units away adds 3 × (1 − 2/8) = 2.25 units per
                    // second directly away from it.
                    velocity += away.normalized * maxSpeed * (1f - away.magnitude / flightDistance);
                }
            }
        }
        GetComponent<Rigidbody>().velocity = velocity;
    }
}
