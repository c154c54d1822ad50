/*
 * Tests for the herding scene, its CSV trial reader and the herd helper functions, each run
 * against a freshly loaded scene. Most tests build the scene through Herding, which keeps the
 * TrialRunner from starting a trial and hides every animal. Each test then places only the
 * animals, herders and obstacles it needs with Show and Agent, and advances time with Engine.Frame
 * or Engine.Run. The two reader tests first call IniFolder so that they read and write inside an
 * empty temporary folder.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class HerdingTests
{
    // the herding scene with its trial start held back, so each test sets the herd itself
    static TrialRunner Herding(Action<TrialRunner> beforeStart = null)
    {
        Scenes.Register();
        SceneManager.LoadScene(Scenes.Herding);
        // Takes the first TrialRunner found, so the scene must hold at least one; an empty array
        // would throw here.
        TrialRunner runner = GameObject.FindObjectsOfType<TrialRunner>()[0];
        runner.enabled = false;
        beforeStart?.Invoke(runner);
        Engine.Frame();
        // Hidden after the first frame, so tests begin with no active animals and Show brings in
        // only the ones they place.
        runner.herdFunctions.DisplayAllAnimals(false);
        return runner;
    }

    /// <summary>
    /// Returns the herd child at the same index as the animal, so child order must match animal
    /// numbers. A shown animal's height is set to 0.5 whatever y is given, as the last test checks.
    /// </summary>
    static Transform Show(TrialRunner runner, int animal, float x, float z)
    {
        runner.herdFunctions.DisplayAnimal(animal, true);
        runner.herdFunctions.MoveAnimalToLocation(animal, new Vector3(x, 0f, z));
        return runner.herdFunctions.herd.transform.GetChild(animal);
    }

    /// <summary>
    /// Herders stand at height 1 and the heading is a yaw in degrees (90 faces +x). They are
    /// switched on here by hand because the disabled runner never activates them.
    /// </summary>
    static Herder_DMPController Agent(TrialRunner runner, int number, float x, float z, float heading)
    {
        Herder_DMPController agent = runner.agentHerders[number];
        agent.transform.position = new Vector3(x, 1f, z);
        agent.transform.rotation = Quaternion.Euler(0f, heading, 0f);
        agent.active = true;
        return agent;
    }

    static string IniFolder()
    {
        // Each call points dataPath at a new, uniquely named temporary folder, so no test sees
        // files left by another.
        Application.dataPath = Path.Combine(Path.GetTempPath(), "herding-tests-" + Guid.NewGuid());
        Directory.CreateDirectory(Application.dataPath + "/iniData");
        return Application.dataPath + "/iniData/";
    }

    [Fact]
    public void ReaderParsesEachSettingAndSkipsModelWithoutAgents()
    {
        // Row 7 holds 1 player, 1 agent, 2 targets and 1 obstacle, so its fields run: player x, z
        // and heading, agent x, z and heading, two target pairs, one obstacle pair, then 16 model
        // values from 1.5 to 16. Row 8 has no agents, so it ends after its player and one target
        // pair.
        File.WriteAllText(IniFolder() + "t.csv", "header\n"
            + "7,cond,30,1,1,2,1,-1,-2,45,3,4,90,5,6,7,8,9,10,1.5,2,3,4,5,6,7,8,9,10,11,12,13,14,15,16\n"
            + "8,solo,20,1,0,1,0,1,2,3,4,5\n");
        iniDataReader reader = new GameObject().AddComponent<iniDataReader>();
        // Two data rows under the header give 2; a missing file gives 0.
        Assert.Equal(2, reader.ImportIniData("t.csv"));

        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // the file's decimal point stays a point
        // Rows are counted from 1 after the header, so 1 selects the line starting with 7.
        reader.GetIniData(1);
        CultureInfo.CurrentCulture = culture;
        Assert.Equal(("7", "cond", 30, 1, 1, 2, 1), (reader.trialInfo.trialID, reader.trialInfo.cond_info, reader.trialInfo.trial_length,
            reader.trialInfo.num_players, reader.trialInfo.num_herderagents, reader.trialInfo.num_targets, reader.trialInfo.num_obstacles));
        Assert.Equal((-1f, -2f, 45f), (reader.herderPlayerSettings[0].xpos, reader.herderPlayerSettings[0].zpos, reader.herderPlayerSettings[0].heading_angle));
        Assert.Equal((3f, 4f, 90f), (reader.herderAgentSettings[0].xpos, reader.herderAgentSettings[0].zpos, reader.herderAgentSettings[0].heading_angle));
        Assert.Equal((7f, 8f), (reader.targetSettings[1].xpos, reader.targetSettings[1].zpos));
        Assert.Equal((9f, 10f), (reader.obstacleSettings[0].xpos, reader.obstacleSettings[0].zpos));
        // offSet is the first model value (1.5), stopping_distance the second (2) and c9_o the
        // sixteenth (16).
        Assert.Equal((1.5f, 2f, 16f), (reader.modelSettings.offSet, reader.modelSettings.stopping_distance, reader.modelSettings.c9_o));

        iniModelSettings agentsModel = reader.modelSettings;
        reader.GetIniData(2);
        Assert.Empty(reader.herderAgentSettings);
        // A row without agents keeps the earlier model settings object rather than replacing or
        // clearing it.
        Assert.Same(agentsModel, reader.modelSettings);
    }

    [Fact]
    public void ReaderLogsAMissingFileAndReturnsZero()
    {
        // The new empty folder guarantees that missing.csv does not exist.
        IniFolder();
        StringWriter log = new StringWriter();
        TextWriter standardError = Console.Error;
        // Console.Error is swapped for a StringWriter to catch the reader's message, then restored
        // before any assert can fail.
        Console.SetError(log);
        int lastLine = new GameObject().AddComponent<iniDataReader>().ImportIniData("missing.csv");
        Console.SetError(standardError);
        Assert.Equal(0, lastLine);
        Assert.Contains("!! ini file could not be read/found !!", log.ToString());
    }

    [Fact]
    public void StartRunsEachTrialLineForItsLengthThenStopsTheHerders()
    {
        Scenes.Register();
        // The runner takes its file name from the NetworkManager singleton, so one is created if
        // no earlier test left one.
        NetworkManager.instance ??= new GameObject().AddComponent<NetworkManager>();
        NetworkManager.instance.iniFileName = "sample_trials.csv";
        SceneManager.LoadScene(Scenes.Herding);
        TrialRunner runner = GameObject.FindObjectsOfType<TrialRunner>()[0];
        Engine.Run(0.1f);

        Transform player = runner.playerHerders[0].transform;
        // The yaw is rounded because eulerAngles read back from a rotation carries float error.
        Assert.Equal((-12f, -12f, 45f), (player.position.x, player.position.z, Mathf.RoundToInt(player.eulerAngles.y)));
        Assert.True(runner.playerHerders[0].active && runner.agentHerders[0].active);
        Assert.False(runner.playerHerders[1].active || runner.agentHerders[1].active);
        // Agents share the reader's model settings object rather than holding copies.
        Assert.Same(runner.GetComponent<iniDataReader>().modelSettings, runner.agentHerders[0].modelSettings);
        Assert.Equal(3, runner.herdFunctions.NumberOfActiveAnimals());
        Assert.Equal(new Vector3(10f, 0.5f, -6f), runner.herdFunctions.herd.transform.GetChild(0).position);
        Assert.Equal(new Vector3(0f, 1f, 9f), runner.Obstacles.transform.GetChild(0).position);

        // After 10.1 s the second trial line is running, with two herders of each kind and four
        // animals. After 20.1 s every herder is inactive.
        Engine.Run(10f);
        Assert.True(runner.playerHerders[1].active && runner.agentHerders[1].active);
        Assert.Equal(4, runner.herdFunctions.NumberOfActiveAnimals());

        Engine.Run(10f);
        Assert.False(runner.playerHerders.Any(p => p.active) || runner.agentHerders.Any(a => a.active));
    }

    [Fact]
    public void AgentTurnsTowardsTheGoalBehindItsTargetAndStaysInTheArena()
    {
        TrialRunner runner = Herding();
        Show(runner, 0, 10f, 0f);
        Herder_DMPController agent = Agent(runner, 0, 16.5f, -10f, 90f);
        Herder_DMPController edge = Agent(runner, 1, -5f, 29.8f, 0f);
        Vector3 goal = new Vector3(16.5f, 1f, 0f);
        // The agent at (16.5, -10) faces +x while the goal lies straight ahead along +z, so this
        // starts at 90 degrees and must fall below 60 within two seconds.
        float before = Vector3.Angle(goal - agent.transform.position, agent.transform.forward);

        // The goal is 6.5 units beyond the animal at x = 10 along the same line. The edge agent
        // starts 0.2 below z = 30 facing +z and must stay at or under 29.9.
        Engine.Run(2f);
        Assert.True(Vector3.Distance(goal, agent.headingGoal.transform.position) < 0.5f);
        Assert.True(Vector3.Angle(goal - agent.transform.position, agent.transform.forward) < before - 30f);
        Assert.True(edge.transform.position.z <= 29.9f);
    }

    // where the agent is after a second, with the last obstacle of two at that place
    static Vector3 AgentAfterASecond(Vector3 lastObstacle)
    {
        TrialRunner runner = Herding();
        Show(runner, 0, 0f, 10f);
        // The first obstacle is parked 200 units away, so only the second one, placed by the
        // caller, can be near the agent's path.
        runner.Obstacles.transform.GetChild(0).position = new Vector3(-200f, 1f, -200f);
        runner.Obstacles.transform.GetChild(1).position = lastObstacle;
        Herder_DMPController agent = Agent(runner, 0, 0f, -20f, 0f);
        Engine.Run(1f);
        return agent.transform.position;
    }

    [Fact]
    public void AgentAvoidsTheLastObstacle()
    {
        // The agent starts at (0, -20) heading +z toward the animal at (0, 10), so this obstacle
        // sits 3 units ahead and 1 to the side. The far run places it at (200, 200) for
        // comparison.
        Vector3 obstacle = new Vector3(1f, 1f, -17f);
        Vector3 far = AgentAfterASecond(new Vector3(200f, 1f, 200f)), near = AgentAfterASecond(obstacle);
        Assert.True(Vector3.Distance(near, obstacle) > Vector3.Distance(far, obstacle) + 0.1f);
    }

    [Fact]
    public void AgentRunsWithAnInactiveObstacle()
    {
        TrialRunner runner = Herding(r => r.Obstacles.transform.GetChild(0).gameObject.SetActive(false));
        Herder_DMPController agent = Agent(runner, 0, 0f, -20f, 0f);
        Engine.Run(0.5f);
        // No animal is shown, yet with one obstacle switched off before the first frame the agent
        // must still advance from z = -20.
        Assert.True(agent.transform.position.z > -20f);
    }

    [Fact]
    public void SelectorPicksTheFarthestUncontainedActiveTarget()
    {
        TrialRunner runner = Herding();
        TargetSelector selector = runner.agentHerders[0].GetComponent<TargetSelector>();
        Show(runner, 0, 0f, 1f);
        Show(runner, 1, 5f, 0f);
        Show(runner, 2, 0f, -10f);
        Show(runner, 3, 30f, 30f);
        runner.herdFunctions.DisplayAnimal(3, false);
        Engine.Frame();
        // Active animals lie 1, 5 and 10 units from the origin, so animal 2 is chosen. Animal 3 at
        // about 42 units is ignored because it is hidden.
        Assert.Equal(2, selector.currentTargetNumber);

        runner.herdFunctions.DisplayAnimal(1, false);
        runner.herdFunctions.DisplayAnimal(2, false);
        Engine.Frame();
        // Only animal 0, one unit from the origin, is left; it counts as contained, so -1 means
        // the selector has no target.
        Assert.Equal(-1, selector.currentTargetNumber);
    }

    [Fact]
    public void HeadTurnsTheCameraFromItsTargetAndLeavesItWithoutOne()
    {
        TrialRunner runner = Herding();
        Herder_DMPController agent = runner.agentHerders[0];
        Herder_Head_DMPController head = agent.GetComponent<Herder_Head_DMPController>();
        Transform camera = head.playerCamera.transform;
        Engine.Run(0.1f);
        Assert.Equal(Quaternion.identity, camera.localRotation);

        agent.currentTargetObject = Show(runner, 0, -10f, 10f);
        Engine.Run(10f);
        // SignedAngle about the vertical axis checks only yaw, within one degree, between the
        // camera's forward and the direction to the target.
        Assert.InRange(Vector3.SignedAngle(agent.currentTargetObject.position - agent.transform.position, camera.forward, Vector3.up), -1f, 1f);

        agent.currentTargetObject = null;
        Quaternion turned = camera.localRotation;
        Engine.Run(0.1f);
        // Clearing the target leaves the camera where it last turned instead of resetting it.
        Assert.Equal(turned, camera.localRotation);
    }

    [Fact]
    public void HerdFunctionsCountShowCentreCollectAndMove()
    {
        TrialRunner runner = Herding();
        Herd_Functions herd = runner.herdFunctions;
        GameObject area = GameObject.FindObjectsOfType<TargetMovement_Controller>()[0].containmentArea.gameObject;
        Assert.Equal((4, 0), (herd.NumberOfAnimals(), herd.NumberOfActiveAnimals()));
        // Hidden animals sit at height 100 and shown ones at 0.5.
        Assert.Equal(100f, herd.herd.transform.GetChild(0).position.y);

        herd.DisplayAllAnimals(true);
        Assert.Equal(4, herd.NumberOfActiveAnimals());
        Assert.Equal(0.5f, herd.herd.transform.GetChild(0).position.y);
        herd.DisplayAnimal(3, false);
        Assert.Equal(3, herd.NumberOfActiveAnimals());

        herd.MoveAnimalToLocation(0, new Vector3(1f, 7f, 1f));
        herd.MoveAnimalToLocation(1, new Vector3(-1f, 7f, 2f));
        herd.MoveAnimalToLocation(2, new Vector3(0f, 7f, 3f));
        Assert.Equal(new Vector3(1f, 0.5f, 1f), herd.herd.transform.GetChild(0).position);
        // Only the three shown animals count: x = (1 - 1 + 0) / 3 = 0 and z = (1 + 2 + 3) / 3 = 2.
        Assert.Equal((0f, 2f), (herd.GetHerdCOM().x, herd.GetHerdCOM().z));
        Assert.True(herd.HerdCollected_InTarget(area));
        Assert.False(herd.HerdCollected_InCom(2f)); // the hidden fourth animal is far off

        herd.DisplayAnimal(3, true);
        herd.MoveAnimalToLocation(3, new Vector3(0f, 0f, 2f));
        // With animal 3 at (0, 2), the centre of all four is (0, 2). The farthest animal, at (1,
        // 1), is about 1.41 from it, inside the radius of 2.
        Assert.True(herd.HerdCollected_InCom(2f));
        herd.MoveAnimalToLocation(2, new Vector3(0f, 0f, 9f));
        Assert.False(herd.HerdCollected_InTarget(area));
    }
}
