// Stand-in for Photon PUN 1.x (offline, in one process): connecting and room calls succeed locally,
// rooms live in memory, the local player is master of the rooms it creates, PhotonView.RPC invokes
// the [RPC] method of that name on this client's views that share the view id (what would go to the
// other clients is kept in PhotonNetwork.Sent), OnPhotonSerializeView streams are plain queues from
// the owner's copy to the others, and PhotonNetwork.Instantiate builds the prefab object the host or
// a test handed the engine. The other side is played through AddRemotePlayer, CreateRoomFor,
// InstantiateFor, RPCFrom and SerializeFrom.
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

public enum ConnectionState { Disconnected, Connecting, Connected }

public enum PeerState { Uninitialized, Connected, Joining, Joined, Disconnected }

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

    public override string ToString() { return "Room: '" + name + "' " + (visible ? "visible" : "hidden") + "," + (open ? "open" : "closed") + " " + playerCount + "/" + maxPlayers; }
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

/// <summary>An RPC as it goes over the network: what the other clients' copies of the view receive.</summary>
public class PhotonMessage
{
    public PhotonPlayer sender;
    public int viewID;
    public string methodName;
    public PhotonTargets target;
    public object[] parameters;

    public override string ToString() { return methodName + "(" + string.Join(", ", Array.ConvertAll(parameters ?? new object[0], p => "" + p)) + ") on " + viewID; }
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
        PhotonNetwork.SendRPC(PhotonNetwork.player, viewID.ID, methodName, target, parameters);
    }

    /// <summary>The owner's copy writes its stream every frame; this client's other copies of the view read it.</summary>
    void Update()
    {
        if (!isMine || PhotonNetwork.room == null) return;
        Queue<object> data = new Queue<object>();
        PhotonNetwork.Serialize(this, new PhotonStream(true, data));
        if (data.Count > 0) PhotonNetwork.SerializeFrom(PhotonNetwork.player, viewID.ID, data.ToArray());
    }
}

public static class PhotonNetwork
{
    static readonly List<Room> s_rooms = new List<Room>();
    static readonly List<PhotonMessage> s_buffered = new List<PhotonMessage>();
    static readonly List<Action> s_held = new List<Action>();
    static int s_nextViewId = 1001;
    static Room s_room;
    static bool s_messageQueueRunning = true;

    public static ConnectionState connectionState = ConnectionState.Disconnected;
    public static NetworkingPeer networkingPeer = new NetworkingPeer();
    public static PhotonPlayer player = new PhotonPlayer { isLocal = true };
    public static bool autoCleanUpPlayerObjects = true;

    /// <summary>RPCs this client sent that the other clients receive, oldest first.</summary>
    public static readonly List<PhotonMessage> Sent = new List<PhotonMessage>();

    public static bool connected { get { return connectionState == ConnectionState.Connected; } }
    public static Room room { get { return s_room; } }
    public static bool isMasterClient { get { return s_room == null || s_room.m_master == player; } }
    public static string playerName { get { return player.name; } set { player.name = value; } }

    /// <summary>While false, the other players' RPCs and streams are held back, and they are delivered when it is set true again.</summary>
    public static bool isMessageQueueRunning
    {
        get { return s_messageQueueRunning; }
        set
        {
            s_messageQueueRunning = value;
            while (s_messageQueueRunning && s_held.Count > 0)
            {
                Action next = s_held[0];
                s_held.RemoveAt(0);
                next();
            }
        }
    }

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
        Enter(NewRoom(roomName, isVisible, isOpen, maxPlayers, customRoomProperties));
        Broadcast("OnCreatedRoom");
        Broadcast("OnJoinedRoom");
    }

    /// <summary>Another player made a room and waits in it (the lobby lists it); that player is its master.</summary>
    public static Room CreateRoomFor(PhotonPlayer creator, string roomName, bool isVisible, bool isOpen, int maxPlayers, Hashtable customRoomProperties)
    {
        Room room = NewRoom(roomName, isVisible, isOpen, maxPlayers, customRoomProperties);
        room.m_players.Add(creator);
        room.m_master = creator;
        return room;
    }

    static Room NewRoom(string roomName, bool isVisible, bool isOpen, int maxPlayers, Hashtable customRoomProperties)
    {
        Room room = new Room { name = roomName, visible = isVisible, open = isOpen, maxPlayers = maxPlayers };
        if (customRoomProperties != null) foreach (DictionaryEntry e in customRoomProperties) room.customProperties[e.Key] = e.Value;
        s_rooms.Add(room);
        return room;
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

    /// <summary>The other side leaves the local room; if it was master, this client takes over.</summary>
    public static void RemoveRemotePlayer(PhotonPlayer other)
    {
        s_room.m_players.Remove(other);
        s_buffered.RemoveAll(m => m.sender == other);
        Broadcast("OnPhotonPlayerDisconnected", other);
        if (s_room.m_master == other)
        {
            s_room.m_master = player;
            Broadcast("OnMasterClientSwitched", player);
        }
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

    /// <summary>
    /// Makes a player's copy of a networked prefab; a copy of another player's object shares its view
    /// id. The view has its owner and id before Awake, and then gets OnPhotonInstantiate and the
    /// buffered RPCs the other players sent for that view.
    /// </summary>
    public static GameObject InstantiateFor(PhotonPlayer owner, string prefabName, Vector3 position, Quaternion rotation, int viewId)
    {
        GameObject prefab = Resources.Load(prefabName, typeof(GameObject)) as GameObject;
        if (prefab == null)
        {
            Debug.LogError("PhotonNetwork.Instantiate: no prefab \"" + prefabName + "\" in Resources.");
            return null;
        }
        PhotonView source = prefab.GetComponent<PhotonView>();
        PhotonPlayer sourceOwner = source.owner;
        PhotonViewID sourceId = source.viewID;
        source.owner = owner;
        source.viewID = new PhotonViewID { ID = viewId };
        GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab, position, rotation);
        source.owner = sourceOwner;
        source.viewID = sourceId;
        PhotonView view = go.GetComponent<PhotonView>();
        go.SendMessage("OnPhotonInstantiate", new PhotonMessageInfo { sender = owner, photonView = view }, SendMessageOptions.DontRequireReceiver);
        foreach (PhotonMessage m in s_buffered.ToArray()) if (m.viewID == viewId) Deliver(view, m.methodName, m.parameters);
        return go;
    }

    /// <summary>
    /// An RPC another player's client sends on a view id (its own or another's). It reaches this
    /// client's copies of that view for every target but MasterClient when this client is not master;
    /// buffered ones also reach copies made later.
    /// </summary>
    public static void RPCFrom(PhotonPlayer sender, int viewID, string methodName, PhotonTargets target, params object[] parameters)
    {
        SendRPC(sender, viewID, methodName, target, parameters);
    }

    internal static void SendRPC(PhotonPlayer sender, int viewID, string methodName, PhotonTargets target, object[] parameters)
    {
        PhotonMessage message = new PhotonMessage { sender = sender, viewID = viewID, methodName = methodName, target = target, parameters = parameters };
        bool local = sender == player;
        bool others = target == PhotonTargets.Others || target == PhotonTargets.OthersBuffered;
        bool here = target == PhotonTargets.MasterClient ? isMasterClient : !(local && others);
        if (local && !(target == PhotonTargets.MasterClient && isMasterClient)) Sent.Add(message);
        if (!local && (target == PhotonTargets.AllBuffered || target == PhotonTargets.OthersBuffered)) s_buffered.Add(message);
        if (!here) return;
        Action delivery = () =>
        {
            foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(PhotonView)))
            {
                PhotonView v = (PhotonView)o;
                if (v.viewID.ID == viewID) Deliver(v, methodName, parameters);
            }
        };
        // This client's own calls run here at once; what comes from the others waits while the queue is held.
        if (local) delivery();
        else Receive(delivery);
    }

    /// <summary>What another player's copy of a view wrote in OnPhotonSerializeView, read by this client's other copies.</summary>
    public static void SerializeFrom(PhotonPlayer sender, int viewID, params object[] values)
    {
        Receive(() =>
        {
            foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(PhotonView)))
            {
                PhotonView v = (PhotonView)o;
                if (v.viewID.ID != viewID || (sender == player && v.isMine)) continue;
                Serialize(v, new PhotonStream(false, new Queue<object>(values)));
            }
        });
    }

    static void Receive(Action delivery)
    {
        if (s_messageQueueRunning) delivery();
        else s_held.Add(delivery);
    }

    internal static void Serialize(PhotonView view, PhotonStream stream)
    {
        PhotonMessageInfo info = new PhotonMessageInfo { sender = view.owner, photonView = view };
        foreach (Component c in view.GetComponents<Component>())
        {
            if (!(c is UnityEngine.MonoBehaviour)) continue;
            MethodInfo m = c.GetType().GetMethod("OnPhotonSerializeView", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m == null) continue;
            try { m.Invoke(c, new object[] { stream, info }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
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
