/*
 * Drives 25 herding trials from one fixed set of start layouts. Start seeds the random generator
 * with a constant to make 25 herder, target and heading starts, then reseeds and shuffles a
 * five-card practice deck and a twenty-card main deck that map each trial to a layout. After the
 * start button stores the participant ID and header, OnStartTrial and ResetGame set up each trial,
 * FixedUpdate watches for the target entering the containment area, and StopTrial either loops
 * back to StartTrial or shows the game-over panel once 25 trials are done. With recordDataOn, each
 * physics step writes a CSV row through the DataRecorder on the same object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;
using System.IO;
using System;
using System.Globalization;

public class GameManager_ExpTwo : MonoBehaviour
{

    public Transform herderAgent;
    public Rigidbody targetObject;
    public Transform containmentArea;
    /// <summary>
    /// True only between the end of ResetGame and the moment a trial ends; it gates the containment
    /// check in FixedUpdate.
    /// </summary>
    bool gameOn;
    int trialNumber;
    bool saveData;


    /// <summary>
    /// Indexed by card value minus one. Herder and target rows store x, y, z, and heading rows
    /// store the x and z parts of a unit direction in columns 0 and 1.
    /// </summary>
    float[,] init_conds_herder = new float [25,3];
    float[,] init_conds_target = new float [25,3];
    float[,] init_conds_heading = new float [25,3];

    Vector3 filler;

    Vector2 randomHeadingVector;
    /// <summary>
    /// The first five trials draw from cards 1 to 5 and the last twenty from cards 6 to 25.
    /// </summary>
    int[]  test_deck = {1,2,3,4,5};
    int[]  run_deck = {6,7,8,9,10,11,12,13,14,15,16,17,18,19,20,21,22,23,24,25};

    int[] shuffled_test_deck;
    int[] shuffled_run_deck;
    int trial_idx;

 
    public GameObject resetPanel;
    public GameObject gameOverPanel;
    public GameObject InstructionsPanel;
    public GameObject participantidfield;

    public string participantID = "999";
    public string fileNameIDString = "FWHerding";
    public bool recordDataOn = false;

    string fileHeader;
    string csvDataFilePath;

    // Start is called before the first frame update
    void Start()
    {

        // A constant seed yields the same 25 layouts in every session, so a card number always
        // identifies the same start.
        UnityEngine.Random.seed = 42;

        //generate randomized starting locations... all trials have same starting locations, so can use for new participants to test their understanding
        //then use deck reshuffle
        for (int i = 0; i < 25; i++)
        {
            // With integer arguments the upper bound is excluded, giving x in -35..34 and z in
            // -25..24.
            init_conds_herder[i,0] = UnityEngine.Random.Range(-35, 35);
            init_conds_herder[i,1] = 1;
            init_conds_herder[i,2] = UnityEngine.Random.Range(-25, 25);

            filler = posOutsideContainment(); //this function cannot be called in fixedupdate... if conditional requires it, it will lock environment

            init_conds_target[i,0] = filler.x;
            // The stored target height is always 0.2, replacing the y that posOutsideContainment
            // returns.
            init_conds_target[i,1] = 0.2f;
            init_conds_target[i,2] = filler.z;

            // Normalising a point inside the unit circle gives a unit ground-plane direction,
            // later read as world x and z.
            randomHeadingVector = UnityEngine.Random.insideUnitCircle.normalized;
            init_conds_heading[i,0] = randomHeadingVector[0];
            init_conds_heading[i,1] = randomHeadingVector[1];

        }

        // The tick-count seed makes the deck shuffles below differ between sessions, while the
        // layouts above stay fixed.
        UnityEngine.Random.seed = Environment.TickCount; //so no longer have seed

        // Shuffle works in place, so each shuffled deck field refers to the same array as its
        // source deck.
        shuffled_test_deck = Shuffle(test_deck);
        shuffled_run_deck = Shuffle(run_deck);

        if (Display.displays.Length > 1)
            Display.displays[1].Activate();

         targetObject.GetComponent<TargetMovement_Controller>().active = false;

        saveData = false;
        gameOn = false;
        trialNumber = 0;
        // Missing folders are created so each trial's CSV file has a place to go.
        csvDataFilePath = Application.dataPath + "/OutData/CSV";
        if (!Directory.Exists(csvDataFilePath))
            Directory.CreateDirectory(csvDataFilePath);


    }

    void FixedUpdate()
    {
        // Because RunGameOverSequnce clears gameOn before waiting, only one coroutine starts per
        // contained target.
        if (gameOn && targetObject.GetComponent<TargetMovement_Controller>().inContainmentArea)
            StartCoroutine(RunGameOverSequnce());

        // Recording runs every physics step while recordDataOn is set, independent of gameOn.
        if (recordDataOn)
        {
                DataRecorder dataRecorderScript = GetComponent<DataRecorder>();

                dataRecorderScript.SaveData(GetDataString());
            
        }
    }

    #region Button click events
    public void OnStartButtonClicked()
    {
        trialNumber = 0;      

        // The ID must be read and the header built before StartTrial, because both feed
        // ResetGame's file name and recorder setup.
        participantID =  participantidfield.GetComponent<TMPro.TMP_InputField>().text;
        
        //now that participant ID has been written out, we can set header string
        SetFileHeader();

        StartTrial();
    }

    #endregion

    #region start trial // reset functions

    public void StartTrial()
    {
        StartCoroutine(OnStartTrial());
    }

    /// <summary>
    /// The two-second reset panel comes first; trialNumber is then incremented, so ResetGame sees 1
    /// on the first trial.
    /// </summary>
    IEnumerator OnStartTrial()
    {
        resetPanel.SetActive(true);

        yield return new WaitForSeconds(2);

        trialNumber++;

        ResetGame();

        InstructionsPanel.SetActive(true);

    }

    IEnumerator RunGameOverSequnce()
    {
        //call for any load/cache/ or post time steps
        gameOn = false;

        yield return new WaitForSeconds(0.5f);

        StopTrial();
    }


    /// <summary>
    /// Stops recording and both controllers, then shows the game-over panel once trialNumber
    /// reaches 25, or otherwise calls StartTrial again.
    /// </summary>
    public void StopTrial()
    {
        gameOn = false;
        InstructionsPanel.SetActive(false);

        if (recordDataOn)
        {
            DataRecorder dataRecorderScript = GetComponent<DataRecorder>();

            dataRecorderScript.StopDataRecording();
        }
         
         herderAgent.GetComponent<Herder_PlayerController>().active = false;
         targetObject.GetComponent<TargetMovement_Controller>().active = false;

         if(trialNumber >= 25)
         {
             gameOverPanel.SetActive(true);
         }
         else
         {
            StartTrial();
         }
    }

    
    public void ResetGame()
    {
        Debug.Log(trialNumber);
        // Trial numbers 1 to 5 use shuffled_test_deck[trialNumber-1], and 6 to 25 use
        // shuffled_run_deck[trialNumber-6]. Example: trialNumber 6 with shuffled_run_deck[0] = 20
        // gives trial_idx 19. Values of 0 or above 25 fall outside the decks.
        if(trialNumber <= 5)
        {
            trial_idx = shuffled_test_deck[trialNumber-1]-1;
        }
        else
        {
             trial_idx = shuffled_run_deck[trialNumber-1-5]-1;   
        }

        herderAgent.position = new Vector3(init_conds_herder[trial_idx,0], init_conds_herder[trial_idx,1], init_conds_herder[trial_idx,2]);
        targetObject.position = new Vector3(init_conds_target[trial_idx,0], init_conds_target[trial_idx,1], init_conds_target[trial_idx,2]);
        // A zero y component keeps the herder level while facing the stored direction.
        herderAgent.forward = new Vector3(init_conds_heading[trial_idx,0], 0, init_conds_heading[trial_idx,1]);


        targetObject.GetComponent<TargetMovement_Controller>().active = true;
        herderAgent.GetComponent<Herder_PlayerController>().active = true;

    
        resetPanel.SetActive(false);

        string fileName = "";
        // The file name holds both the play order and the layout card. For trialNumber 12 and
        // trial_idx 0 it reads _trialOrderNumber12_trialIdentifier01_. The date and time parts are
        // unpadded, so different times can print the same digits.
        int realTrialNum = trial_idx+1;
        fileName = fileNameIDString + "_Part" + participantID + 
        "_trialOrderNumber"+ trialNumber.ToString("00")  + "_trialIdentifier"+ realTrialNum.ToString("00") + "_" 
                                                          + System.DateTime.Now.Year.ToString() + 
                                                            System.DateTime.Now.Month.ToString() + 
                                                        System.DateTime.Now.Day.ToString() + "_" + 
                                             System.DateTime.Now.Hour.ToString() +  
                                            System.DateTime.Now.Minute.ToString() + 
                                            System.DateTime.Now.Second.ToString();
        if (recordDataOn)
        {
        DataRecorder dataRecorderScript = GetComponent<DataRecorder>();

        dataRecorderScript.InitializeDataRecording(fileName,csvDataFilePath + "/", fileHeader);
        }
        // Set last, so FixedUpdate resumes its containment check only after the new layout and
        // recording are in place.
        gameOn = true;
    }


    /// <summary>
    /// Retries whole-number points (x in -25..24, z in -20..19) until |x| or |z| reaches at least
    /// 3.5, which for integers means 4. The point keeps the target's current y.
    /// </summary>
    public Vector3 posOutsideContainment()
    {
        Vector3 candidatePos = new Vector3(UnityEngine.Random.Range(-25,25),targetObject.position.y,UnityEngine.Random.Range(-20,20));

        while(true)
        {
            if(Mathf.Abs(candidatePos.x) >= 3.5f || Mathf.Abs(candidatePos.z) >= 3.5f)
            {
                return candidatePos;
            }
            else
            {
                candidatePos = new Vector3(UnityEngine.Random.Range(-25,25),targetObject.position.y,UnityEngine.Random.Range(-20,20));
            }
        }


    }

    /// <summary>
    /// For each index, swaps the element with one at a random index over the whole array, then
    /// returns the same, now-reordered array.
    /// </summary>
    int[] Shuffle(int[] deck)
    {
        for(int i =0; i<deck.Length; i++)
        {
            int temp = deck[i];
            int randomIndex = UnityEngine.Random.Range(0,deck.Length);
            deck[i] = deck[randomIndex];
            deck[randomIndex] = temp;  
        }

        return deck;

    }

    #endregion

    #region data IO
    /// <summary>
    /// The 20 column names must follow the field order in GetDataString: herder, target,
    /// containment, input, then the flag and time columns.
    /// </summary>
    void SetFileHeader()
    {

        //"P1xpos,P1ypos,P1zpos,P1Heading"
        string fileHeaderP1 = "P1xpos," + "P1ypos," + "P1zpos," + "P1Heading,"; //please note spacing in strings

        // targetPosX, targetPosY, targetPosZ, targetVelX, targetVelY, targetVelZ
        string fileHeaderTarget = "Targetxpos," + "Targetypos," + "Targetzpos," + "Targetxvel," + "Targetyvel," + "Targetzvel,"; //please note spacing in strings

        // containmentAreaPosX, containmentAreaPosY, containmentAreaPosZ,
        string fileHeaderContainment = "Containmentxpos," + "Containmentypos," + "Containmentzpos,"; //please note spacing in strings

        // w, a, s, d, mouseX
        string fileHeaderInput = "W," + "A," + "S," + "D," + "Heading,"; //please note spacing in strings

        // targetInCA, trialtime
        string fileEnd = "targetcontained," + "trialtime"; //please note spacing in strings
        


        //combining strings
        fileHeader = fileHeaderP1 + fileHeaderTarget + fileHeaderContainment + fileHeaderInput + fileEnd;
    }

    /// <summary>
    /// The invariant culture keeps decimal points as periods so numbers never split a CSV field.
    /// Heading is Atan2(forward.z, forward.x) in radians, e.g. a forward of (0,0,-1) gives about
    /// -1.5708.
    /// </summary>
    string GetDataString()
    {
        //herder pos and heading

        string data_P1Pos_P1Heading = "";

        string[] _p1posheading = {
            herderAgent.position.x.ToString(CultureInfo.InvariantCulture), ",",
            herderAgent.position.y.ToString(CultureInfo.InvariantCulture), ",",
            herderAgent.position.z.ToString(CultureInfo.InvariantCulture), ",",
            Mathf.Atan2(herderAgent.forward.z, herderAgent.forward.x).ToString(CultureInfo.InvariantCulture), ","
        };
        
        data_P1Pos_P1Heading = String.Concat(_p1posheading);


        //target object position and velocity, goal region location, and input from subject
        string data_TargetPos_TargetVel;

        string[] _targetposvel = {
            targetObject.position.x.ToString(CultureInfo.InvariantCulture), ",",
            targetObject.position.y.ToString(CultureInfo.InvariantCulture), ",",
            targetObject.position.z.ToString(CultureInfo.InvariantCulture), ",",
            targetObject.GetComponent<Rigidbody>().velocity.x.ToString(CultureInfo.InvariantCulture), ",",
            targetObject.GetComponent<Rigidbody>().velocity.y.ToString(CultureInfo.InvariantCulture), ",",
            targetObject.GetComponent<Rigidbody>().velocity.z.ToString(CultureInfo.InvariantCulture), ","
        };
        data_TargetPos_TargetVel = String.Concat(_targetposvel);

        string data_ContainmentPos;

        // These are parent-relative coordinates, not world coordinates.
        string[] _targetcontpos = {
            containmentArea.localPosition.x.ToString(CultureInfo.InvariantCulture), ",",
            containmentArea.localPosition.y.ToString(CultureInfo.InvariantCulture), ",",
            containmentArea.localPosition.z.ToString(CultureInfo.InvariantCulture), ","
            
        };
        data_ContainmentPos = String.Concat(_targetcontpos);

        string InputString;
        // Booleans print as True or False, and the mouse X axis value goes into the column named
        // Heading.
        InputString = Input.GetKey(KeyCode.W).ToString() + "," + Input.GetKey(KeyCode.A).ToString() + ","
         + Input.GetKey(KeyCode.S).ToString() + "," + Input.GetKey(KeyCode.D).ToString() + "," + 
          Input.GetAxis ("Mouse X").ToString(CultureInfo.InvariantCulture) + ",";

        string EndString;

        // The time column counts from scene load, so it keeps rising across trials rather than
        // restarting at each one.
        EndString = targetObject.GetComponent<TargetMovement_Controller>().inContainmentArea.ToString() + "," + Time.timeSinceLevelLoad.ToString(CultureInfo.InvariantCulture);
        


        string fString;


        fString = data_P1Pos_P1Heading + data_TargetPos_TargetVel + data_ContainmentPos + InputString + EndString;

        return fString;
        
    }

    #endregion
}
