/*
 * Steers an autonomous herder each physics step with a damped turning model. The goal is a point
 * beyond the selected target animal, pushed outward from the world origin. Obstacles, the origin
 * and every herd animal add angle-weighted turning terms on top of the goal term. TargetSelector
 * on the same object picks the current animal by index into the herd's rigidbodies, and all gains
 * come from an iniModelSettings instance. Rotation is integrated from a stored turn value, then
 * the herder moves forward at a speed that falls off near the goal, and its z position is clamped.
 */
using UnityEngine;

public class Herder_DMPController : MonoBehaviour
{
    private Transform tr;
    private Rigidbody rb;
    public float movementSpeed = 1f;
    public GameObject targetHerd;
    [SerializeField]
    private Rigidbody[] targetObjects;
    [SerializeField]
    public Transform currentTargetObject;
    public GameObject Obstacles;
    [SerializeField]
    private Transform[] trObstacles;
    public iniModelSettings modelSettings = new iniModelSettings();
    public GameObject headingGoal;

    private Vector3 gLoc;
    private float tgD;
    private float tRV;
    private float aDx;

    public bool active = true;

    private TargetSelector targetSelector;

    public void Start()
    {
        tr = GetComponent<Transform>();
        rb = GetComponent < Rigidbody>();
        currentTargetObject = null;

        targetObjects = targetHerd.GetComponentsInChildren<Rigidbody>();
        trObstacles = getChildren(Obstacles);

        targetSelector = GetComponent<TargetSelector>();

    }


    private void FixedUpdate()
    {
        if(!active)
        {
            return;
        }
        // Velocities are cleared every step, so the body moves only through the transform changes
        // below.
        rb.velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;

        if (targetSelector.currentTargetNumber > -1)
        {
            currentTargetObject = targetObjects[targetSelector.currentTargetNumber].transform;
        }
        else
        {
            currentTargetObject = null;
        }

        if (currentTargetObject != null)
        {
            // The goal lies offSet further from the origin along the target's radial direction.
            // For example, a target at (3, 0, 4) with offSet 6.5 gives (6.9, 0, 9.2). Without a
            // target, gLoc keeps its last value.
            gLoc = currentTargetObject.position + currentTargetObject.position.normalized * modelSettings.offSet;
            headingGoal.transform.position = gLoc;
            // sheep velocity - to see if we are slowing down
            tRV = (currentTargetObject.position.magnitude - tgD) / Time.fixedDeltaTime;
            tgD = currentTargetObject.position.magnitude;
        }

        // Calculate heading and needed turn
        Vector3 Gvector = gLoc - tr.position; // vector to goal
        // Signed yaw angle in radians from the goal direction to the current facing, measured
        // about world up.
        float pSij = Mathf.Deg2Rad * Vector3.SignedAngle(Gvector, transform.forward, Vector3.up);

        // Avoid Obstacles
        float pgk = 0;
        float pkh = 0;
        Vector3 Okvector = Vector3.zero;
        float pOki;
        Vector3 Cvector = Vector3.zero;

        for (int i = 0; i < trObstacles.Length; i++)
        {
            Okvector = trObstacles[i].position - tr.position;
            pkh = Mathf.Deg2Rad * Vector3.SignedAngle(Okvector, transform.forward, Vector3.up);
            // Each obstacle adds gain × angle, a term that grows with the angle up to 1/c8_o
            // radians, then fades, and decays with distance.
            pgk += modelSettings.k_o * pkh * Mathf.Exp(-modelSettings.c8_o * Mathf.Abs(pkh)) * Mathf.Exp(-modelSettings.c9_o * Okvector.magnitude);
        }

        Cvector = -tr.position; // origin
        pOki = Mathf.Deg2Rad * Vector3.SignedAngle(Cvector, transform.forward, Vector3.up);
        pgk += modelSettings.k_c * pOki * Mathf.Exp(-modelSettings.c6_c * Mathf.Abs(pOki)) * Mathf.Exp(-modelSettings.c7_c * Cvector.magnitude);

        // pull to target objects
        if (targetObjects.Length != 0)
        {

            for (int i = 0; i < targetObjects.Length; i++)
            {
                Vector3 Ovector = targetObjects[i].position - tr.position;
                pkh = Mathf.Deg2Rad * Vector3.SignedAngle(Ovector, transform.forward, Vector3.up);
                // Every herd animal pulls on the heading, scaled by switching_function. That
                // factor depends only on the current target, so the same factor applies to all
                // animals.
                pgk += modelSettings.k_t * pkh * Mathf.Exp(-modelSettings.c3_t * Mathf.Abs(pkh)) * Mathf.Exp(-modelSettings.c4_t * Ovector.magnitude) * switching_function();
            }

        }

        // Calculate acceleration
        float aDxx = -modelSettings.b * aDx - modelSettings.k_g * pSij * (Mathf.Exp(-modelSettings.c1_g * Gvector.magnitude) + modelSettings.c2_g) + pgk;
        // aDx is both the turn applied this step, in radians and converted to degrees below, and
        // the damping input for the next step.
        aDx = aDxx * Time.deltaTime;

        // Rotate & Move forward
        transform.Rotate(Vector3.up * (aDx * Mathf.Rad2Deg));

        // The factor 1 - e^-(d - 0.2) is 0 at distance 0.2 from the goal, about 0.63 at 1.2 and
        // close to 1 far away. Inside 0.2 it is negative, so the herder moves backward.
        transform.localPosition += transform.forward * (movementSpeed*(1f - Mathf.Exp(-(Gvector.magnitude-0.2f)))) * Time.fixedDeltaTime; // slow down when approaching the goal

        // Keep inside arena - big fance size
        if(transform.position.z < -29.9f)
        {
            // Only z is clamped to ±29.9; x is not limited here.
            transform.position = new Vector3(transform.position.x, transform.position.y, -29.9f);
        }

        if (transform.position.z > 29.9f)
        {
            transform.position = new Vector3(transform.position.x, transform.position.y, 29.9f);
        }
    }

    float sigmoid(float x)
    {
        return 1f / (1f + Mathf.Exp(-x));
    }

    /// <summary>
    /// Returns 1 for x &gt; 0 and 0 otherwise, including at zero.
    /// </summary>
    float heaviside(float x)
    {
        float r = 0f;
        if(x>0f)
        {
            r = 1f;
        }
        else
        {
            r = 0f;
        }
        return r;

    }

    float switching_function() // 180 degree angle between target obj, sheep, lead herder (so angle between obj and sheep can't be more than 5 degrees, so just check obj - sheep)
    {
        float r = 0f;

        if (currentTargetObject == null)
        {
            return 1f;
        }

        // angle between goal, player and sheep
        float psigmasgj = Vector3.SignedAngle(currentTargetObject.position, tr.position, Vector3.up);
        // psigmasgj is the angle in degrees between the two position vectors as seen from the
        // origin. An angle of 0 gives 1 - sigmoid(5) ≈ 0.007, 5 gives 0.5 and 180 gives about 1.
        // So target pulls are suppressed when the herder and the target lie in the same direction
        // from the origin.
        float d_min = 5f;
        r = 1f-sigmoid(d_min - Mathf.Abs(psigmasgj)); // if this is 180 then we know that the target object is required for this one

        return r;
    }

    /// <summary>
    /// Returns direct children only, including inactive ones, in hierarchy order. The parent check
    /// filters out deeper descendants.
    /// </summary>
    private Transform[] getChildren(GameObject parent)
    {
        Transform[] all = parent.GetComponentsInChildren<Transform>(true);
        Transform[] children = new Transform[parent.transform.childCount];

        int childCount = 0;
        foreach (Transform child in all)
        {
            if (child.parent == parent.transform)
            {
                children[childCount] = child;
                childCount++;
            }
        }
        return children;
    }
}
