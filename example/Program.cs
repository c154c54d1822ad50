// The example plays the engine's part and the user's: it builds the scenes (Scenes.cs), types, clicks and holds keys,
// advances frames and prints what the screens and the scene show. Debug.Log lines go to standard error.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// Each session loads a scene with SceneManager.LoadScene. It feeds that scene the user's input by
// setting fields and calling the controllers' handlers directly. It advances time with
// Engine.Frame for one step or Engine.Run for a span of seconds at 0.02 s a frame. Login is the
// shared first half of the experimenter and participant sessions: it loads the menu, plays its
// first frames, enters the name and room, and returns the menu for later clicks. Show reads the
// menu and lost-experimenter panels back out of whatever scene is active. The exit code is 1 when
// the arguments match no session, otherwise 0.
Scenes.Register();
string command = args.Length > 0 ? args[0] : "";
// Every session needs at least its name and room, or its id, keys and seconds. With fewer
// arguments, or an unknown first word, the usage text is printed. Numbers are parsed in the
// invariant culture, so "2.5" reads the same under any locale, and text that is not a number
// throws FormatException.
if (command == "experimenter" && args.Length > 2)
    Experimenter(args[1], args[2], args.Length > 3 ? args[3] : "sample_trials.csv", args.Length > 4 ? float.Parse(args[4], CultureInfo.InvariantCulture) : 5f);
else if (command == "participant" && args.Length > 2)
    Participant(args[1], args[2], args.Length > 3 ? args[3] : null);
else if ((command == Scenes.ExpOne || command == Scenes.ExpTwo) && args.Length > 3)
    Experiment(command, args[1], args[2], float.Parse(args[3], CultureInfo.InvariantCulture), args.Length > 4 ? float.Parse(args[4], CultureInfo.InvariantCulture) : 0f);
else
{
    Console.WriteLine("usage: experimenter <name> <room> [<trial file> [<seconds>]]");
    Console.WriteLine("       participant <name> <room> [<experimenter's name>]");
    Console.WriteLine("       ExpOne|ExpTwo <participant id> <keys held, e.g. WA> <seconds> [<mouse X>]");
    return 1;
}
return 0;

static string On(Button button) => button.interactable ? "on" : "off";

// A handler runs only when the button is interactable. Clicking an off button therefore leaves the
// scene as it was, as it would for a real user.
static void Click(Button button, Action onClick)
{
    if (button.interactable) onClick();
    else Console.WriteLine("  (" + button.name + " is off: the click does nothing)");
}

static void Show(string step)
{
    Console.WriteLine("[" + step + "] scene: " + SceneManager.GetActiveScene().name);
    MenuController menu = UnityEngine.Object.FindObjectsOfType<MenuController>().FirstOrDefault();
    if (menu == null) return;
    Console.WriteLine("  screen: " + (menu.lobbyScreen.activeSelf ? "lobby" : "login") + ", login button " + On(menu.loginButton) + ", error: " + menu.errorText.text);
    if (menu.lobbyScreen.activeSelf)
    {
        Dropdown dropdown = menu.iniFileNameDropdown;
        Console.WriteLine("  experimenter: " + menu.experimenterNameText.text + "; players: " + menu.playerListText.text.Replace("\n", "; "));
        Console.WriteLine("  play " + On(menu.playButton) + ", exit " + On(menu.exitButton) + ", dropdown " + (dropdown.enabled ? "on" : "off")
            + " [" + string.Join(", ", dropdown.options.Select(o => o.text)) + "] chosen " + dropdown.value + ", text: " + menu.iniFileText.text);
    }
    // First throws when the active scene has no LostExperimenterController, so every scene reached
    // after the menu check must contain one.
    LostExperimenterController lost = UnityEngine.Object.FindObjectsOfType<LostExperimenterController>().First();
    Console.WriteLine("  lost-experimenter panel: " + (lost.lostExperimenterPanel.activeSelf ? "shown" : "hidden"));
}

static MenuController Login(string name, string room, bool experimenterVersion)
{
    // ExperimenterVersion is set after LoadScene but before the first Engine.Frame. That way it is
    // already in place when that frame sends the menu its Awake and Start.
    SceneManager.LoadScene(Scenes.Menu);
    MenuController menu = UnityEngine.Object.FindObjectsOfType<MenuController>().First();
    menu.ExperimenterVersion = experimenterVersion;
    Engine.Frame();
    Show("menu started, connecting");
    Engine.Frame();
    Show("connected");
    Scenes.nameInput.text = name;
    menu.OnPlayerNameUpdate(Scenes.nameInput);
    Show("typed name " + name + ", nickname: " + PhotonNetwork.NickName);
    Scenes.roomInput.text = room;
    Click(menu.loginButton, () => menu.OnLoginButtonClicked(Scenes.roomInput));
    // At 0.02 s a frame, Run(0.1f) plays 5 frames.
    Engine.Run(0.1f);
    Show("logged in with room code " + room);
    return menu;
}

static void Experimenter(string name, string room, string trialFile, float seconds)
{
    MenuController menu = Login(name, room, true);
    // FindIndex gives -1 for a file name that is not in the list, and Math.Max turns that into 0,
    // so the first option is chosen instead.
    menu.iniFileNameDropdown.value = Math.Max(0, menu.iniFileNameDropdown.options.FindIndex(o => o.text == trialFile));
    Show("chose " + trialFile);
    Click(menu.playButton, menu.OnPlayGameButton);
    Show("play");
    if (SceneManager.GetActiveScene().name != Scenes.Herding) return;
    Console.WriteLine("  session: " + NetworkManager.instance.sessionString + ", trial file: " + NetworkManager.instance.iniFileName);
    TrialRunner runner = UnityEngine.Object.FindObjectsOfType<TrialRunner>().First();
    // Only whole seconds are played: for seconds = 2.5 the loop runs for 1 and 2, each Run(1f)
    // being 50 frames.
    for (int second = 1; second <= seconds; second++)
    {
        Engine.Run(1f);
        Console.WriteLine(second + "s");
        foreach (Herder_PlayerController player in runner.playerHerders)
            Console.WriteLine("  " + player.name + " " + player.transform.position + (player.active ? " active" : " stopped"));
        foreach (Herder_DMPController agent in runner.agentHerders)
            Console.WriteLine("  " + agent.name + " " + agent.transform.position + (agent.active ? " active" : " stopped") + ", target " + agent.GetComponent<TargetSelector>().currentTargetNumber);
        foreach (TargetMovement_Controller target in runner.herdFunctions.herd.GetComponentsInChildren<TargetMovement_Controller>().Where(t => t.active))
            Console.WriteLine("  " + target.name + " " + target.transform.position + (target.inContainmentArea ? " contained" : ""));
    }
}

static void Participant(string name, string room, string experimenter)
{
    // The experimenter joins before this user logs in, and only when a name was given; null skips
    // the leave-and-exit steps below.
    Player remoteExperimenter = experimenter == null ? null : PhotonNetwork.RemoteJoin(room, experimenter);
    Login(name, room, false);
    if (remoteExperimenter == null) return;
    PhotonNetwork.RemoteLeave(remoteExperimenter);
    Engine.Run(0.1f);
    Show(experimenter + " left the room");
    UnityEngine.Object.FindObjectsOfType<LostExperimenterController>().First().OnExitButtonClicked();
    Show("clicked exit on the lost-experimenter panel");
}

static void Experiment(string scene, string participantId, string keys, float seconds, float mouseX)
{
    string folder = Path.Combine(Application.dataPath, "OutData", "CSV");
    // The files already in the CSV folder are noted before the scene starts, so later counts take
    // in only what this run writes. A missing folder counts as empty.
    string[] before = Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
    SceneManager.LoadScene(scene);
    dynamic manager = Scenes.experiment;
    Engine.Frame();
    manager.participantidfield.GetComponent<TMPro.TMP_InputField>().text = participantId;
    manager.OnStartButtonClicked();
    // Each character must name a KeyCode member (A, D, S or W); any other letter makes Enum.Parse
    // throw ArgumentException.
    foreach (char key in keys.ToUpperInvariant()) Input.keysHeld.Add(Enum.Parse<KeyCode>(key.ToString()));
    Input.mouseX = mouseX;
    Console.WriteLine(scene + ": participant " + participantId + ", holding [" + string.Join(" ", Input.keysHeld) + "], mouse X " + mouseX);
    for (int second = 1; second <= seconds; second++)
    {
        Engine.Run(1f);
        // The trial number is the count of CSV files written so far in this run, because each
        // trial opens a file of its own.
        int trial = Directory.GetFiles(folder).Except(before).Count();
        Console.WriteLine(second + "s trial " + trial + (manager.resetPanel.activeSelf ? " (reset panel)" : "") + (manager.gameOverPanel.activeSelf ? " (game over)" : "")
            + ": herder " + manager.herderAgent.position + ", target " + manager.targetObject.position);
    }
    foreach (string file in Directory.GetFiles(folder).Except(before).OrderBy(f => f))
        Console.WriteLine("written: " + Path.GetRelativePath(Directory.GetCurrentDirectory(), file) + " (" + File.ReadLines(file).Count() + " lines)");
}
