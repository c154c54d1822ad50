/*
 * Tests for the menu scene: name checks, login and room joins, the lobby as seen by the master and
 * by a participant, leaving, and starting the herding scene. Menu resets the shared network state
 * through the thank-you scene and returns a connected menu, and LogIn enters a name and a room the
 * way the input fields would. Other players are simulated with PhotonNetwork.RemoteJoin and
 * RemoteLeave. Parallel test runs are switched off for the whole assembly because these tests and
 * the herding tests share statics such as the NetworkManager singleton, the Photon room,
 * Application.dataPath and Console.Error.
 */
using System.IO;
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class MenuTests
{
    // a fresh menu scene, connected, as the program starts it
    static MenuController Menu(bool experimenterVersion = true)
    {
        SceneManager.LoadScene(Scenes.ThankYou);
        // The old singleton is deactivated and cleared so the menu scene starts without one from
        // an earlier test. The run after leaving the room lets the leave finish before the menu
        // loads.
        if (NetworkManager.instance != null) NetworkManager.instance.gameObject.SetActive(false);
        NetworkManager.instance = null;
        PhotonNetwork.LeaveRoom();
        Engine.Run(0.04f);
        Scenes.Register();
        SceneManager.LoadScene(Scenes.Menu);
        MenuController menu = Object.FindObjectsOfType<MenuController>()[0];
        // Set before any frame of the new scene runs.
        menu.ExperimenterVersion = experimenterVersion;
        Engine.Run(0.04f);
        return menu;
    }

    static void LogIn(MenuController menu, string name, string room)
    {
        Scenes.nameInput.text = name;
        menu.OnPlayerNameUpdate(Scenes.nameInput);
        Scenes.roomInput.text = room;
        menu.OnLoginButtonClicked(Scenes.roomInput);
        // Name first, then room; the run gives the join or room creation time to finish.
        Engine.Run(0.1f);
    }

    [Fact]
    public void NameShorterThanFourIsRefused()
    {
        MenuController menu = Menu();
        // Five letters pass, so the nickname is taken and no error text is set. The three-letter
        // name below leaves the nickname unchanged.
        Scenes.nameInput.text = "Alice";
        menu.OnPlayerNameUpdate(Scenes.nameInput);
        Assert.Equal("Alice", PhotonNetwork.NickName);
        Assert.Null(menu.errorText.text);

        Scenes.nameInput.text = "Bob";
        menu.OnPlayerNameUpdate(Scenes.nameInput);
        Assert.Equal("Alice", PhotonNetwork.NickName);
        Assert.Equal("player name must be a minimum of 4 characters", menu.errorText.text);
    }

    [Fact]
    public void LoginButtonIsOffUntilConnected()
    {
        Menu();
        SceneManager.LoadScene(Scenes.Menu);
        MenuController menu = Object.FindObjectsOfType<MenuController>()[0];
        // The login button is still off after the first frame and on after the second, once the
        // connection is made.
        Engine.Frame();
        Assert.False(menu.loginButton.interactable);
        Engine.Frame();
        Assert.True(menu.loginButton.interactable);
    }

    [Fact]
    public void FailedJoinShowsErrorToParticipantAndCreatesRoomForExperimenter()
    {
        MenuController participant = Menu(experimenterVersion: false);
        // A participant cannot create a room, so joining an unknown one keeps the login screen and
        // no room. The experimenter logging in below creates the room instead.
        LogIn(participant, "Bobby", "no-such-room");
        Assert.Equal("invalid room name/code, check and try again", participant.errorText.text);
        Assert.True(participant.loginScreen.activeSelf);
        Assert.Null(PhotonNetwork.CurrentRoom);

        MenuController experimenter = Menu();
        LogIn(experimenter, "Alice", "new-room");
        Assert.Equal("new-room", PhotonNetwork.CurrentRoom.Name);
        Assert.True(experimenter.lobbyScreen.activeSelf);
        Assert.False(experimenter.loginScreen.activeSelf);
    }

    [Fact]
    public void LobbyAsMasterListsPlayersAndTrialFiles()
    {
        MenuController menu = Menu();
        LogIn(menu, "Alice", "master-room");
        Assert.Equal("Alice [" + PhotonNetwork.CloudRegion + "]", menu.experimenterNameText.text);
        // Each player entry is followed by a newline, including the last.
        Assert.Equal("Alice [" + PhotonNetwork.CloudRegion + "]\n", menu.playerListText.text);
        Assert.True(menu.playButton.interactable && menu.exitButton.interactable && menu.iniFileNameDropdown.enabled);
        string[] files = Directory.GetFiles(Application.dataPath + "/iniData/", "*.csv").Select(Path.GetFileName).ToArray();
        Assert.Contains("sample_trials.csv", files);
        // The dropdown lists the .csv files in iniData in the same order Directory.GetFiles
        // returns them.
        Assert.Equal(files, menu.iniFileNameDropdown.options.Select(o => o.text));
    }

    [Fact]
    public void ParticipantWaitsThenSeesLeaversAndLostExperimenter()
    {
        Player experimenter = PhotonNetwork.RemoteJoin("shared-room", "Alice");
        Player other = PhotonNetwork.RemoteJoin("shared-room", "Carol");
        MenuController menu = Menu(experimenterVersion: false);
        LogIn(menu, "Bobby", "shared-room");
        Assert.True(menu.lobbyScreen.activeSelf);
        Assert.Equal("Alice [local]", menu.experimenterNameText.text);
        // The list follows join order, and the first to join, Alice, is named as the experimenter.
        Assert.Equal("Alice [local]\nCarol [local]\nBobby [local]\n", menu.playerListText.text);
        Assert.False(menu.playButton.interactable || menu.exitButton.interactable || menu.iniFileNameDropdown.enabled);
        Assert.Equal("Experimenter will start game...please wait", menu.iniFileText.text);

        PhotonNetwork.RemoteLeave(other);
        Engine.Run(0.04f);
        Assert.Equal("Alice [local]\nBobby [local]\n", menu.playerListText.text);
        LostExperimenterController lost = Object.FindObjectsOfType<LostExperimenterController>()[0];
        // A participant leaving does not raise the lost-experimenter panel; the experimenter
        // leaving does, and Bobby becomes the named experimenter.
        Assert.False(lost.lostExperimenterPanel.activeSelf);

        PhotonNetwork.RemoteLeave(experimenter);
        Engine.Run(0.04f);
        Assert.True(lost.lostExperimenterPanel.activeSelf);
        Assert.Equal("Bobby [local]", menu.experimenterNameText.text);
        lost.OnExitButtonClicked();
        Assert.Equal(Scenes.ThankYou, SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void LeavingTheLobbyShowsLogin()
    {
        MenuController menu = Menu();
        LogIn(menu, "Alice", "leave-room");
        menu.OnLeaveLobbyButton();
        Assert.True(menu.loginScreen.activeSelf);
        Assert.False(menu.lobbyScreen.activeSelf);
        Assert.Null(PhotonNetwork.CurrentRoom);
    }

    [Fact]
    public void PlayHandsSessionAndTrialFileOnAndLoadsHerding()
    {
        MenuController menu = Menu();
        LogIn(menu, "Alice", "play-room");
        // Joining and leaving another player makes the lobby update once more before play is
        // pressed.
        PhotonNetwork.RemoteLeave(PhotonNetwork.RemoteJoin("play-room", "Carol")); // the lobby updates again
        Engine.Run(0.04f);
        menu.OnPlayGameButton();
        // The session string is "session" plus the master's name and an underscore. The file name
        // comes from the untouched dropdown.
        Assert.Equal("sessionAlice_", NetworkManager.instance.sessionString);
        Assert.Equal("sample_trials.csv", NetworkManager.instance.iniFileName);
        Assert.Equal(Scenes.Herding, SceneManager.GetActiveScene().name);
        Assert.Single(Object.FindObjectsOfType<TrialRunner>());
    }
}
