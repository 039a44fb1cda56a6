// Stand-in for Photon PUN classic's types (views, players, rooms, callbacks): plain objects for one client in this process.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object> { }
}

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView { get { return GetComponent<PhotonView>(); } }
    }

    /// <summary>Receives PhotonNetwork's callbacks; override the ones needed.</summary>
    public class PunBehaviour : MonoBehaviour
    {
        /// <summary>
        /// PUN's PunBehaviour has more callbacks than these, such as OnCreatedRoom and OnLeftRoom,
        /// and this stub's PhotonNetwork never raises OnFailedToConnectToPhoton, OnConnectionFail,
        /// OnPhotonPlayerConnected or OnPhotonPlayerDisconnected.
        /// </summary>
        public virtual void OnConnectedToPhoton() { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnPhotonRandomJoinFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonCreateRoomFailed(object[] codeAndMsg) { }
        public virtual void OnDisconnectedFromPhoton() { }
        public virtual void OnFailedToConnectToPhoton(DisconnectCause cause) { }
        public virtual void OnConnectionFail(DisconnectCause cause) { }
        public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }
        public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }
        public virtual void OnMasterClientSwitched(PhotonPlayer newMasterClient) { }
    }
}

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered }

public enum DisconnectCause { ExceptionOnConnect, DisconnectByServerTimeout }

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public class TypedLobby { }

public class RoomOptions
{
    public byte MaxPlayers;
    public bool IsVisible = true;
    public bool IsOpen = true;
}

public class RoomInfo
{
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
    internal PhotonPlayer master;
    internal int lastActor;
    protected bool open;
    public string Name { get; internal set; }
    public byte MaxPlayers { get; internal set; }
    public bool IsOpen { get { return open; } }
    public bool IsVisible { get; internal set; }
    public int PlayerCount { get { return players.Count; } }
    public ExitGames.Client.Photon.Hashtable CustomProperties { get; } = new ExitGames.Client.Photon.Hashtable();
}

public class Room : RoomInfo
{
    public new bool IsOpen { get { return open; } set { open = value; } }
    public void SetCustomProperties(ExitGames.Client.Photon.Hashtable props) { PhotonPlayer.Merge(CustomProperties, props); }
}

public class PhotonPlayer
{
    /// <summary>Actor number in the current room, -1 outside rooms.</summary>
    public int ID { get; internal set; } = -1;
    public string UserId { get; internal set; }
    public ExitGames.Client.Photon.Hashtable CustomProperties { get; } = new ExitGames.Client.Photon.Hashtable();
    public bool IsMasterClient { get { return PhotonNetwork.room != null && PhotonNetwork.room.master == this; } }

    public void SetCustomProperties(ExitGames.Client.Photon.Hashtable props) { Merge(CustomProperties, props); }

    /// <summary>The room's player with the next higher ID (wrapping), null when alone.</summary>
    public PhotonPlayer GetNext()
    {
        var others = PhotonNetwork.playerList.Where(p => p != this).OrderBy(p => p.ID).ToList();
        return others.FirstOrDefault(p => p.ID > ID) ?? others.FirstOrDefault();
    }

    /// <summary>
    /// Copies each pair locally, null values included, and raises no callback; in PUN a null value
    /// removes that property and a change raises OnPhotonPlayerPropertiesChanged or
    /// OnPhotonCustomRoomPropertiesChanged.
    /// </summary>
    internal static void Merge(ExitGames.Client.Photon.Hashtable into, ExitGames.Client.Photon.Hashtable props)
    {
        if (props == null || props == into) return;
        foreach (var kv in props) into[kv.Key] = kv.Value;
    }

    public override string ToString() { return "#" + ID + " " + UserId; }
}

public class PhotonView : UnityEngine.MonoBehaviour
{
    public List<Component> ObservedComponents = new List<Component>();
    public int viewID;

    /// <summary>Runs the [PunRPC] method on every component of this object that has it, for each target that is this client.</summary>
    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        if (!PhotonNetwork.inRoom) { Debug.LogError("RPC " + methodName + " not sent: not in a room"); return; }
        bool here = target == PhotonTargets.All || target == PhotonTargets.AllBuffered
            || (target == PhotonTargets.MasterClient && PhotonNetwork.isMasterClient);
        if (!here) return;
        object[] args = (parameters ?? new object[0]).Select(a => a is Array arr ? arr.Clone() : a).ToArray();
        bool found = false;
        foreach (var c in GetComponents<UnityEngine.MonoBehaviour>())
        {
            var m = Find(c.GetType(), methodName, args);
            if (m == null) continue;
            found = true;
            try { m.Invoke(c, args); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }
        if (!found) Debug.LogError("PhotonView " + viewID + " has no [PunRPC] method " + methodName + " for these arguments");
    }

    static MethodInfo Find(Type t, string name, object[] args)
    {
        for (; t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
            foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (m.Name == name && m.IsDefined(typeof(PunRPC), true) && Fits(m.GetParameters(), args)) return m;
        return null;
    }

    static bool Fits(ParameterInfo[] ps, object[] args)
    {
        if (ps.Length != args.Length) return false;
        for (int i = 0; i < ps.Length; i++)
            if (args[i] == null ? ps[i].ParameterType.IsValueType : !ps[i].ParameterType.IsInstanceOfType(args[i])) return false;
        return true;
    }
}
