// Stand-in for Photon PUN 1.x (offline, in one process): connecting and room calls succeed locally,
// rooms live in memory, the local player is master, PhotonView.RPC invokes the [RPC] method of that
// name on the views that share the view id (buffered calls are kept for views made later), and
// PhotonNetwork.Instantiate builds the prefab object the host or a test handed the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Method)]
    public class RPC : Attribute { }

    public struct NetworkPlayer { }
}

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView { get { return GetComponent<PhotonView>(); } }
    }
}

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered }

public enum ConnectionState { Disconnected, Connecting, Connected, Disconnecting, InitializingApplication }

public enum PeerState { Uninitialized, Connecting, Connected, Joining, Joined, Leaving, Disconnecting, Disconnected }

public class NetworkingPeer
{
    public PeerState State = PeerState.Uninitialized;
}

public class PhotonPlayer
{
    static int s_nextId = 1;
    public readonly int ID = s_nextId++;
    public string name = "";
    public bool isLocal;
    public Hashtable customProperties = new Hashtable();
    public bool isMasterClient { get { return PhotonNetwork.room != null && PhotonNetwork.room.m_master == this; } }

    public override string ToString() { return "#" + ID + " '" + name + "'"; }
}

public class RoomInfo
{
    internal readonly List<PhotonPlayer> m_players = new List<PhotonPlayer>();
    internal PhotonPlayer m_master;
    public string name;
    public int maxPlayers;
    public bool open = true;
    public bool visible = true;
    public Hashtable customProperties = new Hashtable();
    public int playerCount { get { return m_players.Count; } }
}

public class Room : RoomInfo { }

public struct PhotonViewID
{
    public int ID;
}

public class PhotonMessageInfo
{
    public PhotonPlayer sender;
    public PhotonView photonView;
}

/// <summary>Serialization: what the owner's copy writes is read by the other copies.</summary>
public class PhotonStream
{
    readonly Queue<object> m_data;
    readonly bool m_writing;

    public PhotonStream(bool write, Queue<object> data)
    {
        m_writing = write;
        m_data = data;
    }

    public bool isWriting { get { return m_writing; } }
    public bool isReading { get { return !m_writing; } }
    public void SendNext(object obj) { m_data.Enqueue(obj); }
    public object ReceiveNext() { return m_data.Count > 0 ? m_data.Dequeue() : null; }
}

public class PhotonView : Photon.MonoBehaviour
{
    public PhotonViewID viewID;
    public PhotonPlayer owner;
    public bool isSceneView;

    public bool isMine { get { return isSceneView ? PhotonNetwork.isMasterClient : owner == PhotonNetwork.player; } }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        PhotonNetwork.SendRPC(this, methodName, target, parameters);
    }
}

public static class PhotonNetwork
{
    static readonly List<Room> s_rooms = new List<Room>();
    static readonly List<KeyValuePair<int, KeyValuePair<string, object[]>>> s_buffered = new List<KeyValuePair<int, KeyValuePair<string, object[]>>>();
    static int s_nextViewId = 1001;
    static Room s_room;

    public static ConnectionState connectionState = ConnectionState.Disconnected;
    public static NetworkingPeer networkingPeer = new NetworkingPeer();
    public static PhotonPlayer player = new PhotonPlayer { isLocal = true };
    public static bool autoCleanUpPlayerObjects = true;
    public static bool isMessageQueueRunning = true;

    public static bool connected { get { return connectionState == ConnectionState.Connected; } }
    public static Room room { get { return s_room; } }
    public static bool isMasterClient { get { return s_room == null || s_room.m_master == player; } }
    public static string playerName { get { return player.name; } set { player.name = value; } }

    static void Broadcast(string message, params object[] args)
    {
        foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(UnityEngine.MonoBehaviour)))
        {
            MethodInfo m = o.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m == null || m.GetParameters().Length != args.Length) continue;
            try { m.Invoke(o, args.Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }
    }

    public static bool ConnectUsingSettings(string gameVersion)
    {
        connectionState = ConnectionState.Connected;
        networkingPeer.State = PeerState.Connected;
        Broadcast("OnConnectedToPhoton");
        Broadcast("OnJoinedLobby");
        return true;
    }

    public static void Disconnect()
    {
        if (s_room != null) LeaveRoom();
        connectionState = ConnectionState.Disconnected;
        networkingPeer.State = PeerState.Disconnected;
        Broadcast("OnDisconnectedFromPhoton");
    }

    public static int GetPing() { return 0; }

    public static RoomInfo[] GetRoomList() { return s_rooms.FindAll(r => r.visible).ToArray(); }

    public static void SetPlayerCustomProperties(Hashtable customProperties)
    {
        foreach (DictionaryEntry e in customProperties) player.customProperties[e.Key] = e.Value;
    }

    public static void CreateRoom(string roomName, bool isVisible, bool isOpen, int maxPlayers, Hashtable customRoomProperties, string[] propsToListInLobby)
    {
        if (s_rooms.Exists(r => r.name == roomName)) { Broadcast("OnPhotonCreateRoomFailed"); return; }
        Room room = new Room { name = roomName, visible = isVisible, open = isOpen, maxPlayers = maxPlayers };
        if (customRoomProperties != null) foreach (DictionaryEntry e in customRoomProperties) room.customProperties[e.Key] = e.Value;
        s_rooms.Add(room);
        Enter(room);
        Broadcast("OnCreatedRoom");
        Broadcast("OnJoinedRoom");
    }

    public static void JoinRoom(RoomInfo roomInfo) { JoinRoom(roomInfo.name); }

    public static void JoinRoom(string roomName)
    {
        Room room = s_rooms.Find(r => r.name == roomName);
        if (room == null || !room.open || room.playerCount >= room.maxPlayers) { Broadcast("OnPhotonJoinRoomFailed"); return; }
        Enter(room);
        Broadcast("OnJoinedRoom");
    }

    static void Enter(Room room)
    {
        networkingPeer.State = PeerState.Joined;
        room.m_players.Add(player);
        if (room.m_master == null) room.m_master = player;
        s_room = room;
    }

    /// <summary>A second player enters the local room (the stand-in's other side).</summary>
    public static PhotonPlayer AddRemotePlayer(string name)
    {
        PhotonPlayer other = new PhotonPlayer { name = name };
        s_room.m_players.Add(other);
        Broadcast("OnPhotonPlayerConnected", other);
        return other;
    }

    /// <summary>The other side leaves the local room.</summary>
    public static void RemoveRemotePlayer(PhotonPlayer other)
    {
        s_room.m_players.Remove(other);
        Broadcast("OnPhotonPlayerDisconnected", other);
    }

    public static void LeaveRoom()
    {
        if (s_room == null) return;
        s_room.m_players.Remove(player);
        if (s_room.m_players.Count == 0) s_rooms.Remove(s_room);
        s_room = null;
        s_buffered.Clear();
        networkingPeer.State = PeerState.Connected;
        Broadcast("OnLeftRoom");
    }

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group)
    {
        return InstantiateFor(player, prefabName, position, rotation, s_nextViewId++);
    }

    /// <summary>Makes a player's copy of a networked prefab; a copy of another player's object shares its view id.</summary>
    public static GameObject InstantiateFor(PhotonPlayer owner, string prefabName, Vector3 position, Quaternion rotation, int viewId)
    {
        GameObject prefab = Resources.Load(prefabName, typeof(GameObject)) as GameObject;
        if (prefab == null)
        {
            Debug.LogError("PhotonNetwork.Instantiate: no prefab \"" + prefabName + "\" in Resources.");
            return null;
        }
        GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab, position, rotation);
        PhotonView view = go.GetComponent<PhotonView>();
        view.owner = owner;
        view.viewID = new PhotonViewID { ID = viewId };
        PhotonMessageInfo info = new PhotonMessageInfo { sender = owner, photonView = view };
        go.SendMessage("OnPhotonInstantiate", info, SendMessageOptions.DontRequireReceiver);
        foreach (var b in s_buffered.ToArray()) if (b.Key == viewId) Deliver(view, b.Value.Key, b.Value.Value);
        return go;
    }

    internal static void SendRPC(PhotonView from, string methodName, PhotonTargets target, object[] parameters)
    {
        bool buffered = target == PhotonTargets.AllBuffered || target == PhotonTargets.OthersBuffered;
        bool others = target == PhotonTargets.Others || target == PhotonTargets.OthersBuffered;
        if (buffered) s_buffered.Add(new KeyValuePair<int, KeyValuePair<string, object[]>>(from.viewID.ID, new KeyValuePair<string, object[]>(methodName, parameters)));
        foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(PhotonView)))
        {
            PhotonView v = (PhotonView)o;
            if (v.viewID.ID != from.viewID.ID) continue;
            if (others && v == from) continue;
            if (target == PhotonTargets.MasterClient && !(v.isSceneView || v.owner == null || v.owner.isMasterClient)) continue;
            Deliver(v, methodName, parameters);
        }
    }

    static void Deliver(PhotonView view, string methodName, object[] parameters)
    {
        bool found = false;
        foreach (Component c in view.GetComponents<Component>())
        {
            if (!(c is UnityEngine.MonoBehaviour)) continue;
            foreach (MethodInfo m in c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (m.Name != methodName || m.GetCustomAttributes(typeof(RPC), true).Length == 0) continue;
                found = true;
                try { m.Invoke(c, parameters != null && parameters.Length > 0 ? parameters : null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                break;
            }
        }
        if (!found) Debug.LogError("PhotonView with ID " + view.viewID.ID + " has no method \"" + methodName + "\" marked with the [RPC] attribute.");
    }
}
