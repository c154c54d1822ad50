// Stand-in for Photon PUN (Photon.Pun, Photon.Realtime) and its cloud: an in-process service of rooms in a region
// of its own. The local client's requests are answered on a later frame, through every live MonoBehaviourPunCallbacks,
// as a real service's replies come; RemoteJoin and RemoteLeave play other machines' clients.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Photon.Realtime;

namespace Photon.Realtime
{
    public class Player
    {
        public int ActorNumber;
        public string NickName = "";
        internal Room room;
        public bool IsMasterClient => room != null && room.masterClientId == ActorNumber;
    }

    public class Room
    {
        public string Name;
        public int MaxPlayers;
        internal int masterClientId;
        public Dictionary<int, Player> Players = new Dictionary<int, Player>();
    }

    public class RoomOptions
    {
        public int MaxPlayers;
    }
}

namespace Photon.Pun
{
    public enum RpcTarget { All }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public class PhotonView : MonoBehaviour
    {
        // only this client runs here: the call reaches its own [PunRPC] method of that name
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            foreach (MonoBehaviour script in gameObject.components.OfType<MonoBehaviour>())
            {
                MethodInfo method = script.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (method != null && method.IsDefined(typeof(PunRPC)))
                {
                    method.Invoke(script, BindingFlags.DoNotWrapExceptions, null, parameters, null);
                }
            }
        }
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        public PhotonView photonView => GetComponent<PhotonView>();
    }

    public class MonoBehaviourPunCallbacks : MonoBehaviourPun
    {
        public virtual void OnConnectedToMaster() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnJoinRoomFailed(short returnCode, string message) { }
        public virtual void OnPlayerLeftRoom(Player otherPlayer) { }
        public virtual void OnMasterClientSwitched(Player newMasterClient) { }
    }

    public static class PhotonNetwork
    {
        /// <summary>
        /// A fixed name here; ConnectUsingSettings in PUN reports whichever cloud region it
        /// reached.
        /// </summary>
        public const string Region = "local";
        static readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
        static readonly List<(int frame, Action<MonoBehaviourPunCallbacks> callback)> replies = new List<(int, Action<MonoBehaviourPunCallbacks>)>();
        static int lastActorNumber;

        public static Player LocalPlayer { get; private set; } = new Player();
        public static string NickName { get => LocalPlayer.NickName; set => LocalPlayer.NickName = value; }
        public static string CloudRegion { get; private set; }
        public static int SendRate = 30;
        public static int SerializationRate = 10;
        public static Room CurrentRoom => LocalPlayer.room;
        public static Player[] PlayerList => CurrentRoom == null ? new Player[0] : CurrentRoom.Players.Values.OrderBy(p => p.ActorNumber).ToArray();
        public static bool IsMasterClient => LocalPlayer.IsMasterClient;

        public static bool ConnectUsingSettings()
        {
            CloudRegion = Region;
            Reply(c => c.OnConnectedToMaster());
            return true;
        }

        public static bool CreateRoom(string roomName, RoomOptions roomOptions)
        {
            // A taken room name gives false here with no callback; in PUN it reaches
            // OnCreateRoomFailed instead.
            if (CloudRegion == null || CurrentRoom != null || rooms.ContainsKey(roomName)) return false;
            rooms[roomName] = new Room { Name = roomName, MaxPlayers = roomOptions.MaxPlayers };
            Enter(rooms[roomName], LocalPlayer);
            Reply(c => c.OnJoinedRoom());
            return true;
        }

        public static bool JoinRoom(string roomName)
        {
            if (CloudRegion == null || CurrentRoom != null) return false;
            if (!rooms.TryGetValue(roomName, out Room room)) Reply(c => c.OnJoinRoomFailed(32758, "Game does not exist"));
            else if (room.MaxPlayers > 0 && room.Players.Count >= room.MaxPlayers) Reply(c => c.OnJoinRoomFailed(32765, "Game full"));
            else
            {
                Enter(room, LocalPlayer);
                Reply(c => c.OnJoinedRoom());
            }
            return true;
        }

        public static bool LeaveRoom()
        {
            if (CurrentRoom == null) return false;
            Leave(LocalPlayer);
            // Only OnConnectedToMaster follows a leave here; PUN also calls OnLeftRoom.
            Reply(c => c.OnConnectedToMaster());
            return true;
        }

        /// <summary>
        /// Loads the scene on this machine only; in PUN, with AutomaticallySyncScene on, the master
        /// client's call also loads it for the room's other clients.
        /// </summary>
        public static void LoadLevel(string levelName) => SceneManager.LoadScene(levelName);

        // another machine's client joins the room, opening it when there is none
        public static Player RemoteJoin(string roomName, string nickName)
        {
            if (!rooms.TryGetValue(roomName, out Room room)) rooms[roomName] = room = new Room { Name = roomName, MaxPlayers = 10 };
            Player player = new Player { NickName = nickName };
            Enter(room, player);
            return player;
        }

        // another machine's client leaves its room
        public static void RemoteLeave(Player player) => Leave(player);

        static void Enter(Room room, Player player)
        {
            player.ActorNumber = ++lastActorNumber;
            player.room = room;
            if (room.Players.Count == 0) room.masterClientId = player.ActorNumber;
            room.Players[player.ActorNumber] = player;
        }

        // the master leaving passes master to the next player; an empty room closes
        static void Leave(Player player)
        {
            Room room = player.room;
            room.Players.Remove(player.ActorNumber);
            player.room = null;
            if (room.Players.Count == 0)
            {
                rooms.Remove(room.Name);
                return;
            }
            Player master = room.Players.Values.OrderBy(p => p.ActorNumber).First();
            bool switched = room.masterClientId == player.ActorNumber;
            room.masterClientId = master.ActorNumber;
            if (room != CurrentRoom) return;
            if (switched) Reply(c => c.OnMasterClientSwitched(master));
            Reply(c => c.OnPlayerLeftRoom(player));
        }

        static void Reply(Action<MonoBehaviourPunCallbacks> callback)
        {
            if (UnityEngine.Object.FindObjectsOfType<PhotonHandler>().Length == 0)
            {
                GameObject handler = new GameObject("PhotonMono");
                handler.AddComponent<PhotonHandler>();
                UnityEngine.Object.DontDestroyOnLoad(handler);
            }
            replies.Add((Time.frameCount, callback));
        }

        // the service's replies reach the callbacks a frame after the request
        class PhotonHandler : MonoBehaviour
        {
            void Update()
            {
                var due = replies.Where(r => r.frame < Time.frameCount).ToList();
                replies.RemoveAll(due.Contains);
                foreach (var reply in due)
                    foreach (MonoBehaviourPunCallbacks callbacks in FindObjectsOfType<MonoBehaviourPunCallbacks>()) reply.callback(callbacks);
            }
        }
    }
}
