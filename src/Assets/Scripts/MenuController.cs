/*
 * Drives the login and lobby screens for a Photon room. The login button stays disabled until the
 * master-server connection is made, and a name of at least minPlayerNameLength sets the nickname.
 * Login tries to join the typed room; in the experimenter build a failed join creates that room
 * instead. After joining, every client rebuilds its lobby view through an RPC. Only the master
 * client can pick an ini file from the iniData folder and start the game, which stores the session
 * and file names on NetworkManager and switches all clients to the herding scene.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine.UI;
using System.IO;

public class MenuController : MonoBehaviourPunCallbacks
{
    private string sessionText = "session";
    private string roomCode = "";
    [Header("Compile AS:")]
    public bool ExperimenterVersion = true;

    [Header("Menu Screens")]
    public GameObject loginScreen;
    public GameObject lobbyScreen;

    [Header("Login Screen")]
    public Button loginButton;
    public Text errorText;

    //IMPORTANT None of this is locked down so can be hacked
    public int minPlayerNameLength = 4;

    [Header("Lobby Screen")]
    public TextMeshProUGUI experimenterNameText;
    public TextMeshProUGUI playerListText;
    public Button playButton;
    public Button exitButton;
    public Dropdown iniFileNameDropdown;
    public Text iniFileText;

    [Header("Components")]
    public PhotonView phView;


    private void Start()
    {
        loginButton.interactable = false;
    }

    #region Photon Callbacks
    public override void OnConnectedToMaster()
    {
        loginButton.interactable = true;
    }
    #endregion

    #region UI Callbacks

    /// <summary>
    /// Hides both screens before showing the requested one, so exactly one is visible.
    /// </summary>
    private void SetScreen(GameObject screen)
    {
        loginScreen.SetActive(false);
        lobbyScreen.SetActive(false);

        screen.SetActive(true);
    }

    public void OnPlayerNameUpdate(TMP_InputField playerNameInput)
    {
        // A shorter name leaves the previous nickname unchanged and only shows the message.
        if (playerNameInput.text.Length >= minPlayerNameLength)
        {
            PhotonNetwork.NickName = playerNameInput.text;
            errorText.text = null;
        }
        else
        {
            errorText.text = "player name must be a minimum of " + minPlayerNameLength + " characters";
        }
    }

    public void OnCreateRoomButtonClicked(TMP_InputField roomNameInput) // no-longer in play
    {
        roomCode = roomNameInput.text;
        NetworkManager.instance.CreateRoom(roomCode);
    }

    public void OnLoginButtonClicked(TMP_InputField roomNameInput)
    {
        roomCode = roomNameInput.text;
        NetworkManager.instance.JoinRoom(roomCode);

    }

    #endregion

    #region Photon Callbacks
    public override void OnJoinedRoom()
    {
        SetScreen(lobbyScreen);
        photonView.RPC("UpdateLobbyUI", RpcTarget.All);

    }

    /// <summary>
    /// roomCode is the code saved when the login button was pressed.
    /// </summary>
    public override void OnJoinRoomFailed(short returnCode, string message)
    {
        if (ExperimenterVersion == true)
        {
            NetworkManager.instance.CreateRoom(roomCode);
            return;
        }
        errorText.text = "invalid room name/code, check and try again";
    }

    /// <summary>
    /// This callback runs on each remaining client, so a local refresh is enough here.
    /// </summary>
    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        UpdateLobbyUI();
    }

    [PunRPC]
    public void UpdateLobbyUI()
    {
        experimenterNameText.text = "";
        playerListText.text = "";
        sessionText = "session";
        // sessionText becomes "session" followed by each nickname and an underscore, so players A
        // and B give "sessionA_B_". The master's name appears both in the experimenter field and
        // in the list.
        foreach (KeyValuePair<int, Player> player  in PhotonNetwork.CurrentRoom.Players)
        {
            if (player.Value.IsMasterClient == true)
            {
                experimenterNameText.text = (player.Value.NickName + " [" + PhotonNetwork.CloudRegion + "]");
                playerListText.text += (player.Value.NickName + " [" + PhotonNetwork.CloudRegion +"]\n");
            }
            else
            {
                playerListText.text += (player.Value.NickName + " [" + PhotonNetwork.CloudRegion + "]\n");
            }
            sessionText += player.Value.NickName + "_";
        }



        // Only the master client gets working buttons and a refreshed ini file list; the others
        // see a waiting message.
        if (PhotonNetwork.IsMasterClient)
        {
            if (PhotonNetwork.PlayerList.Length > 0)
            {
                playButton.interactable = true;
            }
            else
            {
                playButton.interactable = false;
            }
            
            exitButton.interactable = true;
            GetIniFileNamesForDropdown();
        }
        else
        {
            playButton.interactable = false;
            exitButton.interactable = false;
            iniFileNameDropdown.enabled = false;
            iniFileText.text = "Experimenter will start game...please wait";
        }

    }


    #endregion

    #region Button Functions
    public void OnLeaveLobbyButton()
    {
        PhotonNetwork.LeaveRoom();
        SetScreen(loginScreen);
    }

    public void OnPlayGameButton()
    {
        NetworkManager.instance.sessionString = sessionText;
        // The chosen file name is the dropdown's current option text, one of the .csv names listed
        // from iniData.
        NetworkManager.instance.iniFileName = iniFileNameDropdown.options[iniFileNameDropdown.value].text;
        NetworkManager.instance.photonView.RPC("ChangeScene", RpcTarget.All, "FirstPerson_Herding");

    }

    #endregion

    public void GetIniFileNamesForDropdown()
    {

        List<Dropdown.OptionData> menuOptions = new List<Dropdown.OptionData>();
        // Lists the *.csv files in dataPath/iniData/ by file name only, replacing the earlier
        // options on each call.
        DirectoryInfo info = new DirectoryInfo(Application.dataPath + "/iniData/");
        FileInfo[] fileInfo = info.GetFiles("*.csv");
        iniFileNameDropdown.ClearOptions();
        foreach (FileInfo fileData in fileInfo)
        {
            Dropdown.OptionData menuOption = new Dropdown.OptionData();
            menuOption.text = fileData.Name;
            menuOptions.Add(menuOption);
        }

        iniFileNameDropdown.AddOptions(menuOptions);
    }


}
