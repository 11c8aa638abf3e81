// Stand-in for the room service (Photon PUN): the client side a player's scripts call, talking to the in-process RoomServer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace ExitGames.Client.Photon
{
    // A key it lacks reads as null.
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { object v; TryGetValue(key, out v); return v; }
            set { base[key] = value; }
        }
    }
}

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView { get { return GetComponent<PhotonView>(); } }
    }
}

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public enum PhotonTargets { All, Others, AllBuffered }
public enum CloudRegionCode { eu, us, asia }

public class NetworkingPeer
{
    public CloudRegionCode CloudRegion { get; internal set; }
}

public class PhotonPlayer
{
    internal string nick = "";
    public int ID { get; internal set; }
    public readonly Hashtable CustomProperties = new Hashtable();

    public string NickName
    {
        get { return nick; }
        set
        {
            nick = value;
            SetCustomProperties(new Hashtable());
        }
    }

    // Merged here at once and on every other player of the room through the server.
    public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
    {
        // The expectedValues and webForward arguments are ignored in this stub. In PUN,
        // expectedValues makes the server apply the change only if the current values match, and
        // webForward passes the change on to webhooks.
        foreach (var p in propertiesToSet) CustomProperties[p.Key] = p.Value;
        if (PhotonNetwork.player.ID > 0) PhotonNetwork.roomServer.SetPlayer(PhotonNetwork.player.ID, ID, nick, new Dictionary<object, object>(propertiesToSet));
    }

    internal void Take(PlayerInfo info)
    {
        ID = info.id;
        nick = info.nick;
        foreach (var p in info.props) CustomProperties[p.Key] = p.Value;
    }
}

public class Room
{
    internal bool open = true, visible = true;
    public string Name { get; internal set; }
    public bool IsOpen { get { return open; } set { open = value; Changed(); } }
    public bool IsVisible { get { return visible; } set { visible = value; Changed(); } }
    void Changed() { PhotonNetwork.roomServer.SetRoom(PhotonNetwork.player.ID, open, visible); }
}

public class PhotonView : Photon.MonoBehaviour
{
    public int viewID;
    // 0 for an object of the scene, which is the master client's.
    public int ownerId;
    public PhotonPlayer owner { get { return PhotonNetwork.Find(ownerId); } }
    public bool isMine { get { return ownerId == 0 ? PhotonNetwork.isMasterClient : ownerId == PhotonNetwork.player.ID; } }

    void Awake() { PhotonNetwork.views.Add(this); }

    // All and AllBuffered run here at once; the others get it through the server.
    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        if (target != PhotonTargets.Others) PhotonNetwork.Execute(this, methodName, parameters);
        PhotonNetwork.roomServer.Relay(PhotonNetwork.player.ID, "RPC", target == PhotonTargets.AllBuffered, viewID, methodName, parameters);
    }
}

public static class PhotonNetwork
{
    // Set by the host: this run's room server, and the prefabs that Instantiate builds by name.
    public static RoomServer roomServer;
    public static readonly Dictionary<string, Func<GameObject>> prefabs = new Dictionary<string, Func<GameObject>>();

    public static readonly PhotonPlayer player = new PhotonPlayer { ID = -1 };
    public static readonly NetworkingPeer networkingPeer = new NetworkingPeer();
    public static Room room { get; private set; }
    public static double time { get; private set; }
    internal static readonly List<PhotonView> views = new List<PhotonView>();
    static readonly List<PhotonPlayer> others = new List<PhotonPlayer>();
    static readonly Queue<PhotonMessage> incoming = new Queue<PhotonMessage>();
    static int masterId, lastView;

    static PhotonNetwork() { Engine.BeforeUpdate += Dispatch; }

    public static PhotonPlayer[] playerList { get { return room == null ? new PhotonPlayer[0] : others.Concat(new[] { player }).OrderBy(p => p.ID).ToArray(); } }
    public static PhotonPlayer[] otherPlayers { get { return others.OrderBy(p => p.ID).ToArray(); } }
    public static bool isMasterClient { get { return room != null && masterId == player.ID; } }
    // The round trip to the in-process server, which takes no measurable time.
    public static int GetPing() { return 0; }

    internal static PhotonPlayer Find(int id) { return id == player.ID ? player : others.FirstOrDefault(p => p.ID == id); }

    /// <summary>
    /// The gameVersion is ignored here, so every player can meet every other. PUN keeps players of
    /// different game versions apart and connects asynchronously.
    /// </summary>
    public static bool ConnectUsingSettings(string gameVersion)
    {
        player.ID = roomServer.Connect();
        player.SetCustomProperties(new Hashtable());
        return true;
    }

    public static bool JoinRandomRoom() { roomServer.JoinRandom(player.ID); return true; }
    public static bool CreateRoom(string roomName) { roomServer.Create(player.ID, roomName); return true; }
    /// <summary>
    /// In this stub any player can name the master and the result is always true. In PUN, only the
    /// current master client may do this, and any other caller gets false.
    /// </summary>
    public static bool SetMasterClient(PhotonPlayer masterClientPlayer) { roomServer.SetMaster(player.ID, masterClientPlayer.ID); return true; }

    /// <summary>
    /// Here leaving takes effect at once and no OnDisconnectedFromPhoton message is sent. PUN
    /// disconnects asynchronously and then calls that callback.
    /// </summary>
    public static void Disconnect()
    {
        roomServer.Leave(player.ID);
        player.ID = -1;
        room = null;
        others.Clear();
        incoming.Clear();
    }

    /// <summary>
    /// The group argument is ignored in this stub. PUN assigns it as the new view's interest group.
    /// </summary>
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group)
    {
        int viewId = player.ID * 1000 + ++lastView;
        GameObject go = Spawn(prefabName, viewId, player.ID, position, rotation);
        roomServer.Relay(player.ID, "Instantiate", true, prefabName, viewId, position, rotation);
        return go;
    }

    // Builds the prefab with its view's owner set before it wakes.
    static GameObject Spawn(string prefabName, int viewId, int owner, Vector3 position, Quaternion rotation)
    {
        return Engine.Build(() =>
        {
            GameObject go = prefabs[prefabName]();
            PhotonView view = go.GetComponent<PhotonView>();
            view.viewID = viewId;
            view.ownerId = owner;
            go.transform.position = position;
            go.transform.rotation = rotation;
            return go;
        });
    }

    // Calls every [PunRPC] method of that name, public or not, on the view's object.
    internal static void Execute(PhotonView view, string method, object[] args)
    {
        foreach (UnityEngine.MonoBehaviour b in view.gameObject.components.OfType<UnityEngine.MonoBehaviour>().ToList())
            for (Type t = b.GetType(); t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == method && m.IsDefined(typeof(PunRPC), false)) Engine.Guard(b, method, () => m.Invoke(b, args));
    }

    static void Broadcast(string method, object arg = null)
    {
        foreach (GameObject o in Engine.Objects) if (o.activeInHierarchy) o.SendMessage(method, arg);
    }

    // The player's incoming messages, handled at the start of its frame; they wait while a scene is loading.
    static void Dispatch()
    {
        if (player.ID < 0) return;
        time = roomServer.Time;
        foreach (PhotonMessage m in roomServer.Fetch(player.ID)) incoming.Enqueue(m);
        views.RemoveAll(v => v == null);
        while (incoming.Count > 0 && !Engine.LevelPending) Handle(incoming.Dequeue());
    }

    static void Handle(PhotonMessage m)
    {
        object[] d = m.data;
        PhotonPlayer p;
        switch (m.kind)
        {
            case "Joined":
                room = new Room { Name = (string)d[0], open = (bool)d[1], visible = (bool)d[2] };
                masterId = (int)d[3];
                others.Clear();
                foreach (PlayerInfo info in (PlayerInfo[])d[4])
                    if (info.id != player.ID) others.Add(Player(info));
                Broadcast("OnJoinedRoom");
                break;
            case "Enter":
                p = Player((PlayerInfo)d[0]);
                others.Add(p);
                Broadcast("OnPhotonPlayerConnected", p);
                break;
            case "Leave":
                p = Find(m.actor);
                others.Remove(p);
                foreach (PhotonView v in views.Where(v => v != null && v.ownerId == m.actor)) UnityEngine.Object.Destroy(v.gameObject);
                Broadcast("OnPhotonPlayerDisconnected", p);
                break;
            case "Master":
                masterId = (int)d[0];
                Broadcast("OnMasterClientSwitched", Find(masterId));
                break;
            case "Props":
                p = Find(m.actor);
                if (p != null) p.Take(new PlayerInfo { id = m.actor, nick = (string)d[0], props = (Dictionary<object, object>)d[1] });
                break;
            case "Room":
                room.open = (bool)d[0];
                room.visible = (bool)d[1];
                break;
            case "Instantiate":
                Spawn((string)d[0], (int)d[1], m.actor, (Vector3)d[2], (Quaternion)d[3]);
                break;
            case "RPC":
                PhotonView target = views.FirstOrDefault(v => v != null && v.viewID == (int)d[0]);
                if (target != null) Execute(target, (string)d[1], (object[])d[2]);
                else Debug.Log("RPC " + d[1] + " for a view that does not exist here: " + d[0]);
                break;
            default:
                Broadcast(m.kind);
                break;
        }
    }

    static PhotonPlayer Player(PlayerInfo info)
    {
        PhotonPlayer p = new PhotonPlayer();
        p.Take(info);
        return p;
    }
}
