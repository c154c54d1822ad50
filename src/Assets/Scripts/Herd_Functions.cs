/*
 * Manages a group of rigidbody animals found under one parent object: counting them, hiding or
 * showing them, scattering them at random, moving single animals and testing whether they are
 * gathered. Awake caches the rigidbodies once, and every other method works on that fixed array,
 * by index or in order. Each animal's TargetMovement_Controller.active flag is the shared state.
 * Hiding and random placement clear it and showing sets it. The active count, the centre and the
 * target-zone check consider only animals with the flag set, while HerdCollected_InCom compares
 * against the cached total. Positions are written through the Transform after zeroing velocities.
 */
using UnityEngine;

// some useful functions for dealing with the herd of animals
public class Herd_Functions : MonoBehaviour
{
    public GameObject herd;
    [SerializeField]
    Rigidbody[] animals;
    int num_animals;
    static Vector3 herd_COM;

    /// <summary>
    /// Bit masks passed as the layerMask argument of Physics.OverlapSphere, so each query counts
    /// only colliders on the matching layer.
    /// </summary>
    int animal_layer = 512; // check the layer setting can't be read in from ini file
    int fence_layer = 2048;


    private void Awake()
    {
        // GetComponentsInChildren also returns a Rigidbody on the herd object itself. The array
        // and the count are fixed here, so animals added later are not seen by any method.
        animals = herd.GetComponentsInChildren<Rigidbody>();
        num_animals = herd.GetComponentsInChildren<Rigidbody>().Length;
        herd_COM = Vector3.zero;

    }
    // get the number of animals
    public int NumberOfAnimals()
    {
        return num_animals;
    }

    /// <summary>
    /// Counts animals whose controller flag is set, so hidden or freshly scattered animals are
    /// skipped.
    /// </summary>
    public int NumberOfActiveAnimals()
    {
        int r_Active = 0;
        foreach (Rigidbody animal in animals)
        {
            if (animal.GetComponent<TargetMovement_Controller>().active == true)
            {
                r_Active++;
            }
        }

        return r_Active;
    }

    /// <summary>
    /// Showing restores only the height from initPos, keeping the current x and z, and turns
    /// gravity back on. Hiding lifts the animal to y = 100, stops it and turns gravity off so it
    /// stays up there.
    /// </summary>
    public void DisplayAllAnimals(bool display) // show or hide the animals
    {
        if (display == true)
        {
            foreach (Rigidbody animal in animals)
            {
                Vector3 init_pos = animal.gameObject.GetComponent<TargetMovement_Controller>().initPos;
                animal.transform.position = new Vector3(animal.transform.position.x, init_pos.y, animal.transform.position.z);
                animal.GetComponent < Rigidbody>().useGravity = true;
                animal.GetComponent<TargetMovement_Controller>().active = true;
            }
        }
        else
        {
            foreach (Rigidbody animal in animals)
            {
                animal.transform.position = new Vector3(animal.transform.position.x, 100f, animal.transform.position.z);
                animal.velocity = Vector3.zero;
                animal.angularVelocity = Vector3.zero;
                animal.GetComponent<Rigidbody>().useGravity = false;
                animal.GetComponent<TargetMovement_Controller>().active = false;
            }
        }
    }

    public void DisplayAnimal(int animalNumber, bool display)
    {
        // Indices at or above the array length are ignored and nothing changes.
        if(animalNumber < animals.Length)
        {
            Rigidbody animal = animals[animalNumber];
            if (display == true)
            {
                Vector3 init_pos = animal.gameObject.GetComponent<TargetMovement_Controller>().initPos;
                animal.transform.position = new Vector3(animal.transform.position.x, init_pos.y, animal.transform.position.z);
                animal.GetComponent<Rigidbody>().useGravity = true;
                animal.GetComponent<TargetMovement_Controller>().active = true;
            }
            else
            {
                animal.transform.position = new Vector3(animal.transform.position.x, 100f, animal.transform.position.z);
                animal.velocity = Vector3.zero;
                animal.angularVelocity = Vector3.zero;
                animal.GetComponent<Rigidbody>().useGravity = false;
                animal.GetComponent<TargetMovement_Controller>().active = false;
            }
        }
    }

    /// <summary>
    /// Uses rejection sampling: each animal draws an x and z inside the box until no collider on
    /// the animal layer lies within minInteranimalDistance of the spot. The animal's own collider
    /// counts too, so a draw close to where it already stands is rejected as well. There is no
    /// retry limit, so the loop ends only once a free spot is found. Placed animals are left
    /// inactive with gravity off, so they drop out of GetHerdCOM until they are shown.
    /// </summary>
    public void SetRandomAnimalPositions( Vector3 minPosition, Vector3 maxPosition, float minInteranimalDistance) // set random start locations that are outside of a certain radius of where objects are already
    {
        foreach (Rigidbody animal in animals)
        {
            bool tryPos = true;
            while(tryPos)
            {
                Vector3 candidatePostion = new Vector3(Random.Range(minPosition.x, maxPosition.x), animal.transform.position.y, Random.Range(minPosition.z, maxPosition.z));
                Collider[] withinRange_animals = Physics.OverlapSphere(candidatePostion, minInteranimalDistance, animal_layer);
                if (withinRange_animals.Length == 0)
                {
                    animal.velocity = Vector3.zero;
                    animal.angularVelocity = Vector3.zero;
                    animal.transform.position = candidatePostion;
                    animal.GetComponent<Rigidbody>().useGravity = false; // initialise 
                    animal.GetComponent<TargetMovement_Controller>().active = false;
                    tryPos = false;
                }

            }
        }
    }

    /// <summary>
    /// Averages x and z over active animals only. For example, active animals at x = 1 and x = 3
    /// give x = 2.
    /// </summary>
    public Vector3 GetHerdCOM() {
        Vector3 herdCOM = Vector3.zero;
        int active_animals = 0;
        foreach (Rigidbody animal in animals)
        {
            if (animal.GetComponent<TargetMovement_Controller>().active == true)
            {
                Vector3 animal_pos = animal.GetComponent<Transform>().position;
                herdCOM = new Vector3(herdCOM.x + animal_pos.x, animal_pos.y, herdCOM.z + animal_pos.z);
                active_animals++;
            }
        }

        herdCOM /= active_animals;

        return herdCOM;
    }

    /// <summary>
    /// Returns true only if the sphere around the centre holds as many animal-layer colliders as
    /// the cached total of animals, active or not, and touches no fence-layer collider.
    /// </summary>
    public bool HerdCollected_InCom(float com_radius)
    {
        // assumes the fence is attatched to the same COM
        Vector3 COM = GetHerdCOM();
        Collider[] withinRange_animals = Physics.OverlapSphere(COM, com_radius, animal_layer);
        Collider[] withinRange_fence = Physics.OverlapSphere(COM, com_radius, fence_layer);

        bool allWithin = (num_animals == withinRange_animals.Length);
        bool rtn = false;
        if(allWithin && withinRange_fence.Length ==0)
        {
            rtn = true;
        }
        return rtn;
    }

    public bool HerdCollected_InTarget(GameObject target)
    {
        bool rtn = false;
        int activeAnimals = NumberOfActiveAnimals();
        // With no active animals the result stays false.
        if (activeAnimals > 0)
        {
            // The target is treated as a sphere whose diameter is its x scale, so a target scaled
            // 4 wide gives radius 2.
            Collider[] withinRange_animals = Physics.OverlapSphere(target.transform.position, target.transform.lossyScale.x / 2f, animal_layer);
            rtn = (activeAnimals == withinRange_animals.Length);
        }

        return rtn;
    }
    /// <summary>
    /// Random.Range with ints excludes the upper bound, so any index from 0 to Length - 1 can be
    /// picked, whether that animal is active or not.
    /// </summary>
    public void MoveRandomAnimal( float min_seperation, float max_seperation)
    {
        Vector3 COM = GetHerdCOM();
        int animalNumber = Random.Range(0, animals.Length);
        Rigidbody animal = animals[animalNumber];
        Vector3 rndPoint = Vector3.zero;
        bool tryPos = true;
        while (tryPos)
        {
            float r = Random.Range(min_seperation, max_seperation);
            float theta = Random.Range(-Mathf.PI,Mathf.PI);

            // Picks a point at distance r and angle theta from the herd centre in the x-z plane.
            // It is kept only if it lies inside a 1.4 by 0.7 box around the world origin. For
            // example, with the centre at the origin and r = 0.5, theta = 0 gives (0.5, 0) and is
            // kept, while theta = π/2 gives z = 0.5 and is redrawn. There is no retry limit.
            rndPoint = new Vector3(r * Mathf.Cos(theta) + COM.x, animal.transform.position.y, r * Mathf.Sin(theta) + COM.z); // just arc path
            if(Mathf.Abs(rndPoint.x) < 0.7f && Mathf.Abs(rndPoint.z) < 0.35f)
            {
                tryPos = false;
            }
        }

        animal.velocity = Vector3.zero;
        animal.angularVelocity = Vector3.zero;
        animal.transform.position = rndPoint;
    }

    public void MoveAnimalToRandomLocation(int animalNumber, Vector3 maxPosition, float min_seperation, float max_seperation)
    {
        Vector3 COM = GetHerdCOM();
        Rigidbody animal = animals[animalNumber];
        Vector3 rndPoint = Vector3.zero;
        bool tryPos = true;
        while (tryPos)
        {
            float r = Random.Range(min_seperation, max_seperation);
            float theta = Random.Range(-Mathf.PI, Mathf.PI);

            rndPoint = new Vector3(r * Mathf.Cos(theta) + COM.x, animal.transform.position.y, r * Mathf.Sin(theta) + COM.z); // just arc path
            // Uses the same polar draw as MoveRandomAnimal, but the accepted box is ±maxPosition.x
            // by ±maxPosition.z around the origin.
            if (Mathf.Abs(rndPoint.x) < maxPosition.x && Mathf.Abs(rndPoint.z) < maxPosition.z)
            {
                tryPos = false;
            }
        }

        animal.velocity = Vector3.zero;
        animal.angularVelocity = Vector3.zero;
        animal.transform.position = rndPoint;
    }

    public void MoveAnimalToLocation(int animalNumber, Vector3 location)
    {
        Rigidbody animal = animals[animalNumber];
        Vector3 loc = location;
        // Only x and z come from the argument, so the animal keeps its current height.
        loc.y = animal.transform.position.y;
        animal.velocity = Vector3.zero;
        animal.angularVelocity = Vector3.zero;
        animal.transform.position = loc;
    }
}
