// Stand-in for Photon PUN classic's PhotonNetwork: the game server kept in this process, with this one client; answers on later frames.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class PhotonNetwork
{
    enum State { Disconnected, Connecting, Master, Lobby, Joining, Joined, Disconnecting }

    static State state;
    static readonly List<Room> rooms = new List<Room>();
    static readonly List<KeyValuePair<int, Action>> queue = new List<KeyValuePair<int, Action>>();
    static PhotonHandler handler;

    public static bool autoJoinLobby = true;
    public static PhotonPlayer player { get; private set; } = new PhotonPlayer();
    public static Room room { get; private set; }
    public static readonly NetworkingPeer networkingPeer = new NetworkingPeer();

    static PhotonNetwork() { EngineHost.OnReset += Clear; }

    static void Clear()
    {
        state = State.Disconnected;
        rooms.Clear();
        queue.Clear();
        handler = null;
        autoJoinLobby = true;
        player = new PhotonPlayer();
        room = null;
    }

    public static bool connected { get { return state != State.Disconnected && state != State.Connecting && state != State.Disconnecting; } }
    public static bool connectedAndReady { get { return state == State.Master || state == State.Lobby || state == State.Joined; } }
    public static bool insideLobby { get { return state == State.Lobby; } }
    public static bool inRoom { get { return state == State.Joined; } }
    public static bool isMasterClient { get { return player.IsMasterClient; } }
    public static PhotonPlayer[] playerList { get { return room == null ? new PhotonPlayer[0] : room.players.ToArray(); } }

    public static RoomInfo[] GetRoomList()
    {
        return insideLobby ? rooms.Where(r => r.IsVisible).ToArray<RoomInfo>() : new RoomInfo[0];
    }

    /// <summary>
    /// Connecting always succeeds a frame later and reads no server settings; PUN may instead raise
    /// OnFailedToConnectToPhoton, which this stub never does.
    /// </summary>
    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (state != State.Disconnected) { Debug.LogError("Photon: ConnectUsingSettings while " + state); return false; }
        state = State.Connecting;
        Debug.Log("Photon: connecting, game version " + gameVersion);
        Later(() =>
        {
            if (state != State.Connecting) return;
            state = State.Master;
            player.UserId = Guid.NewGuid().ToString();
            Debug.Log("Photon: connected");
            Send(b => b.OnConnectedToPhoton());
            if (autoJoinLobby) Later(() =>
            {
                if (state != State.Master) return;
                state = State.Lobby;
                Debug.Log("Photon: joined lobby");
                Send(b => b.OnJoinedLobby());
            });
        });
        return true;
    }

    public static bool JoinRandomRoom()
    {
        if (!connectedAndReady || inRoom) { Debug.LogError("Photon: JoinRandomRoom while " + state); return false; }
        var back = state;
        state = State.Joining;
        Later(() =>
        {
            if (state != State.Joining) return;
            var r = rooms.FirstOrDefault(x => x.IsOpen && x.IsVisible && (x.MaxPlayers == 0 || x.PlayerCount < x.MaxPlayers));
            if (r != null) { Enter(r); return; }
            state = back;
            Debug.Log("Photon: no open room to join");
            Send(b => b.OnPhotonRandomJoinFailed(new object[] { (short)32760, "No match found" }));
        });
        return true;
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (!connectedAndReady || inRoom) { Debug.LogError("Photon: CreateRoom while " + state); return false; }
        var back = state;
        state = State.Joining;
        var o = roomOptions ?? new RoomOptions();
        Later(() =>
        {
            if (state != State.Joining) return;
            string name = roomName ?? Guid.NewGuid().ToString();
            if (rooms.Any(x => x.Name == name))
            {
                state = back;
                Debug.Log("Photon: room " + name + " already exists");
                Send(b => b.OnPhotonCreateRoomFailed(new object[] { (short)32766, "A game with the specified id already exists" }));
                return;
            }
            var r = new Room { Name = name, MaxPlayers = o.MaxPlayers, IsVisible = o.IsVisible, IsOpen = o.IsOpen };
            rooms.Add(r);
            Debug.Log("Photon: created room " + name);
            // Goes straight to OnJoinedRoom, whereas PUN raises OnCreatedRoom before OnJoinedRoom
            // for the client that created the room.
            Enter(r);
        });
        return true;
    }

    static void Enter(Room r)
    {
        player.ID = ++r.lastActor;
        r.players.Add(player);
        if (r.master == null) r.master = player;
        room = r;
        state = State.Joined;
        Debug.Log("Photon: joined room " + r.Name + " as player " + player.ID + (isMasterClient ? " (master client)" : ""));
        Send(b => b.OnJoinedRoom());
    }

    public static void Disconnect()
    {
        if (state == State.Disconnected || state == State.Disconnecting) return;
        // The room is left at once and no OnLeftRoom is raised, unlike PUN, which raises it when a
        // client leaves its room.
        if (room != null)
        {
            room.players.Remove(player);
            if (room.PlayerCount == 0) rooms.Remove(room);
            room = null;
            player.ID = -1;
        }
        state = State.Disconnecting;
        Later(() =>
        {
            if (state != State.Disconnecting) return;
            state = State.Disconnected;
            Debug.Log("Photon: disconnected");
            Send(b => b.OnDisconnectedFromPhoton());
        });
    }

    public static bool SetMasterClient(PhotonPlayer masterClientPlayer)
    {
        if (!isMasterClient || !room.players.Contains(masterClientPlayer)) return false;
        if (room.master != masterClientPlayer)
        {
            room.master = masterClientPlayer;
            Later(() => Send(b => b.OnMasterClientSwitched(masterClientPlayer)));
        }
        return true;
    }

    static void Later(Action a)
    {
        if (handler == null)
        {
            var go = new GameObject("PhotonMono");
            UnityEngine.Object.DontDestroyOnLoad(go);
            handler = go.AddComponent<PhotonHandler>();
        }
        queue.Add(new KeyValuePair<int, Action>(Time.frameCount, a));
    }

    internal static void Dispatch()
    {
        while (queue.Count > 0 && queue[0].Key < Time.frameCount)
        {
            var a = queue[0].Value;
            queue.RemoveAt(0);
            a();
        }
    }

    /// <summary>
    /// Only enabled PunBehaviour components on active objects get callbacks; PUN classic sends them
    /// as messages to any MonoBehaviour that has a method of that name.
    /// </summary>
    static void Send(Action<Photon.PunBehaviour> callback)
    {
        var targets = EngineHost.AllObjects().Where(go => go.activeInHierarchy)
            .SelectMany(go => go.GetComponents<Photon.PunBehaviour>()).Where(b => b.enabled).ToList();
        foreach (var b in targets) callback(b);
    }
}

public class NetworkingPeer
{
    /// <summary>Operations reach the in-process server at once, so nothing is ever left to send.</summary>
    public bool SendOutgoingCommands() { return false; }
}

class PhotonHandler : MonoBehaviour
{
    void Update() { PhotonNetwork.Dispatch(); }
}
