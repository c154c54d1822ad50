/*
 * Each physics step recomputes the index of the herd animal the agent should chase. The candidates
 * are the Rigidbodies under the agent's targetHerd, collected once at Start.
 */
using UnityEngine;

// picks the agent's target: the active animal not yet contained that lies farthest from the centre
public class TargetSelector : MonoBehaviour
{
    public int currentTargetNumber = -1;
    private Rigidbody[] targetObjects;

    private void Start()
    {
        targetObjects = GetComponent<Herder_DMPController>().targetHerd.GetComponentsInChildren<Rigidbody>();
    }

    private void FixedUpdate()
    {
        // The index stays -1 when no active, uncontained animal exists. Distance is measured from
        // the world origin, and >= lets the later animal win a tie.
        currentTargetNumber = -1;
        float farthest = 0f;
        for (int i = 0; i < targetObjects.Length; i++)
        {
            TargetMovement_Controller target = targetObjects[i].GetComponent<TargetMovement_Controller>();
            float distance = targetObjects[i].position.magnitude;
            if (target.active && !target.inContainmentArea && distance >= farthest)
            {
                farthest = distance;
                currentTargetNumber = i;
            }
        }
    }
}
