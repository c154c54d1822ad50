/*
 * Shows a panel when the master client changes. Its exit button tells every client through an RPC
 * to load ThankYou_Scene via NetworkManager.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Photon.Pun;
using Photon.Realtime;

public class LostExperimenterController : MonoBehaviourPunCallbacks // make sure this is only on the lost scene screen
{
    public GameObject lostExperimenterPanel;

    public override void OnMasterClientSwitched(Player newMasterClient)
    {

        lostExperimenterPanel.SetActive(true);
    }

    public void OnExitButtonClicked()
    {
        photonView.RPC("ExitToThankYouScene", RpcTarget.All);
    }

    [PunRPC]
    void ExitToThankYouScene()
    {
        NetworkManager.instance.ChangeScene("ThankYou_Scene");
    }
}
