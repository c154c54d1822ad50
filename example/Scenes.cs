// The scenes' objects, laid out as the Unity editor would: built by name whenever SceneManager loads a scene.
using System;
using System.IO;
using System.Linq;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// Build compares a loaded scene's name against these exactly, so a scene loaded under any
    /// other name gets no objects; ThankYou has no branch and stays empty.
    /// </summary>
    public const string Menu = "Menu", Herding = "FirstPerson_Herding", ThankYou = "ThankYou_Scene", ExpOne = "ExpOne", ExpTwo = "ExpTwo";

    // what the scene wires into its UI events: the login screen's inputs and the experiment's manager
    public static TMP_InputField nameInput, roomInput;
    /// <summary>
    /// Typed dynamic so one field can hold either experiment manager; the members BuildExperiment
    /// sets on it are bound at run time, so a name the chosen type lacks fails only when that line
    /// runs.
    /// </summary>
    public static dynamic experiment;

    // builds each scene as it loads, with Application.dataPath at the project's src/Assets
    public static void Register()
    {
        // Walks up from the program's folder to the first one holding src/Assets; with none up to
        // the root, dir becomes null and the loop throws.
        DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(dir.FullName, "src", "Assets"))) dir = dir.Parent;
        Application.dataPath = Path.Combine(dir.FullName, "src", "Assets");
        // Unsubscribing first keeps Build attached once however often Register runs; two
        // subscriptions would build every scene's objects twice.
        SceneManager.sceneLoaded -= Build;
        SceneManager.sceneLoaded += Build;
    }

    static void Build(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == Menu) BuildMenu();
        else if (scene.name == Herding) BuildHerding();
        else if (scene.name == ExpOne) BuildExperiment<GameManager_ExpOne>();
        else if (scene.name == ExpTwo) BuildExperiment<GameManager_ExpTwo>();
        // ThankYou_Scene is empty
    }

    /// <summary>
    /// Parents the object, then sets its world position (the origin by default), then its active
    /// state; callers pass active: false for screens and panels that start hidden.
    /// </summary>
    static GameObject New(string name, Transform parent = null, Vector3 position = default, bool active = true)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent;
        go.transform.position = position;
        go.SetActive(active);
        return go;
    }

    static T Widget<T>(string name, GameObject screen) where T : Component, new() => New(name, screen.transform).AddComponent<T>();

    static void BuildMenu()
    {
        // The PhotonView is both added to the object and stored on the component, so RPC calls
        // through it reach this object's [PunRPC] methods.
        NetworkManager network = New("NetworkManager").AddComponent<NetworkManager>();
        network.photonView = network.gameObject.AddComponent<PhotonView>();

        MenuController menu = New("MenuController").AddComponent<MenuController>();
        menu.phView = menu.gameObject.AddComponent<PhotonView>();
        menu.loginScreen = New("LoginScreen", menu.transform);
        nameInput = Widget<TMP_InputField>("PlayerNameInput", menu.loginScreen);
        roomInput = Widget<TMP_InputField>("RoomNameInput", menu.loginScreen);
        menu.loginButton = Widget<Button>("LoginButton", menu.loginScreen);
        menu.errorText = Widget<Text>("ErrorText", menu.loginScreen);
        menu.lobbyScreen = New("LobbyScreen", menu.transform, active: false);
        menu.experimenterNameText = Widget<TextMeshProUGUI>("ExperimenterNameText", menu.lobbyScreen);
        menu.playerListText = Widget<TextMeshProUGUI>("PlayerListText", menu.lobbyScreen);
        menu.playButton = Widget<Button>("PlayButton", menu.lobbyScreen);
        menu.exitButton = Widget<Button>("ExitButton", menu.lobbyScreen);
        menu.iniFileNameDropdown = Widget<Dropdown>("IniFileNameDropdown", menu.lobbyScreen);
        menu.iniFileText = Widget<Text>("IniFileText", menu.lobbyScreen);

        LostExperimenterController lost = New("LostExperimenterController").AddComponent<LostExperimenterController>();
        lost.gameObject.AddComponent<PhotonView>();
        // The panel starts hidden under the controller.
        lost.lostExperimenterPanel = New("LostExperimenterPanel", lost.transform, active: false);
    }

    // a herder with its body and a camera at eye height
    static GameObject Herder(string name, Vector3 position, out Camera camera)
    {
        GameObject herder = New(name, null, position);
        herder.AddComponent<Rigidbody>();
        // The camera is a child placed 0.8 above the herder in world space: a herder at (-20, 1,
        // -25) gets its camera at (-20, 1.8, -25).
        camera = New("Camera", herder.transform, position + new Vector3(0f, 0.8f, 0f)).AddComponent<Camera>();
        return herder;
    }

    static Transform ContainmentArea()
    {
        Transform area = New("ContainmentArea").transform;
        // A 7 by 7 area at the origin, handed to each TargetMovement_Controller as its
        // containmentArea.
        area.localScale = new Vector3(7f, 1f, 7f);
        return area;
    }

    static void BuildHerding()
    {
        Transform area = ContainmentArea();
        GameObject herd = New("Herd");
        GameObject obstacles = New("Obstacles");
        // Two obstacles under one parent, at x = -20 and x = 20 (i = 0 and 1), both at z = 25.
        for (int i = 0; i < 2; i++) New("Obstacle" + i, obstacles.transform, new Vector3(-20f + 40f * i, 1f, 25f));

        Herder_PlayerController[] players = new Herder_PlayerController[2];
        Herder_DMPController[] agents = new Herder_DMPController[2];
        for (int i = 0; i < 2; i++)
        {
            // Players stand at x = -20 and agents at x = 20, each at z = -25 and z = -20, so
            // herder i of each kind shares a row.
            GameObject player = Herder("PlayerHerder" + i, new Vector3(-20f, 1f, -25f + 5f * i), out Camera playerCamera);
            players[i] = player.AddComponent<Herder_PlayerController>();
            players[i].playerCamera = playerCamera;

            GameObject agent = Herder("AgentHerder" + i, new Vector3(20f, 1f, -25f + 5f * i), out Camera agentCamera);
            agents[i] = agent.AddComponent<Herder_DMPController>();
            agents[i].targetHerd = herd;
            agents[i].Obstacles = obstacles;
            agents[i].headingGoal = New("HeadingGoal" + i);
            // Agents are built with active set to false; TrialRunner receives both arrays below.
            agents[i].active = false;
            agent.AddComponent<TargetSelector>();
            agent.AddComponent<Herder_Head_DMPController>().playerCamera = agentCamera;
        }

        // Players come first (indices 0 and 1), then agents (2 and 3); this one array is shared by
        // every sheep.
        Transform[] herders = players.Select(p => p.transform).Concat(agents.Select(a => a.transform)).ToArray();
        for (int i = 0; i < 4; i++)
        {
            // Sheep sit under Herd at x = -6, -2, 2 and 6 and z = 20, so they are children of the
            // herd object given to the agents and to Herd_Functions.
            GameObject animal = New("Sheep" + i, herd.transform, new Vector3(-6f + 4f * i, 0.5f, 20f));
            animal.layer = 9;
            animal.AddComponent<Rigidbody>();
            animal.AddComponent<Collider>();
            TargetMovement_Controller movement = animal.AddComponent<TargetMovement_Controller>();
            movement.herders = herders;
            movement.containmentArea = area;
        }

        // One object carries the herd functions, the ini reader and the TrialRunner.
        GameObject controller = New("GameController");
        Herd_Functions herdFunctions = controller.AddComponent<Herd_Functions>();
        herdFunctions.herd = herd;
        controller.AddComponent<iniDataReader>();
        TrialRunner runner = controller.AddComponent<TrialRunner>();
        runner.herdFunctions = herdFunctions;
        runner.playerHerders = players;
        runner.agentHerders = agents;
        runner.Obstacles = obstacles;
    }

    static void BuildExperiment<T>() where T : MonoBehaviour, new()
    {
        // A single player herder at the origin, with the target 10 units ahead at z = 10.
        GameObject herder = Herder("Herder", new Vector3(0f, 1f, 0f), out Camera camera);
        herder.AddComponent<Herder_PlayerController>().playerCamera = camera;
        Rigidbody target = New("Target", null, new Vector3(0f, 0.2f, 10f)).AddComponent<Rigidbody>();
        TargetMovement_Controller movement = target.gameObject.AddComponent<TargetMovement_Controller>();
        // Its herders array holds only this herder.
        movement.herders = new[] { herder.transform };
        movement.containmentArea = ContainmentArea();

        GameObject managerObject = New("GameManager");
        // The static field takes the new manager each time an experiment scene loads, so it always
        // refers to the latest one.
        experiment = managerObject.AddComponent<T>();
        managerObject.AddComponent<DataRecorder>();
        experiment.recordDataOn = true;
        experiment.herderAgent = herder.transform;
        experiment.targetObject = target;
        // The manager and the target's movement share one containment area transform.
        experiment.containmentArea = movement.containmentArea;
        experiment.resetPanel = New("ResetPanel", active: false);
        experiment.InstructionsPanel = New("InstructionsPanel", active: false);
        experiment.gameOverPanel = New("GameOverPanel", active: false);
        GameObject participantIdField = New("ParticipantIDField");
        participantIdField.AddComponent<TMP_InputField>();
        // The manager gets the field's GameObject, not the TMP_InputField component on it.
        experiment.participantidfield = participantIdField;
    }
}
