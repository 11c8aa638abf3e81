// Stand-in for the room service's server (Photon's cloud), in-process: one object shared by every player of a run, each player in its own AppDomain.
using System;
using System.Collections.Generic;
using System.Linq;

// One message from the server to a player, handled at the start of that player's next frame.
[Serializable]
public class PhotonMessage
{
    public string kind;
    public int actor;
    // The room clock when it was sent.
    public double at;
    public object[] data;
    public PhotonMessage(string kind, int actor, params object[] data) { this.kind = kind; this.actor = actor; this.data = data; }
}

[Serializable]
public class PlayerInfo
{
    public int id;
    public string nick;
    public Dictionary<object, object> props;
}

public class RoomServer : MarshalByRefObject
{
    public const int MaxPlayers = 12;

    class Peer
    {
        public PlayerInfo info = new PlayerInfo { nick = "", props = new Dictionary<object, object>() };
        public Room room;
        public readonly List<PhotonMessage> queue = new List<PhotonMessage>();
    }

    class Room
    {
        public string name;
        public bool open = true, visible = true;
        public int master;
        public readonly List<Peer> peers = new List<Peer>();
        // Instantiations and buffered RPCs, in order, replayed to each player who joins.
        public readonly List<PhotonMessage> buffer = new List<PhotonMessage>();
    }

    readonly Dictionary<int, Peer> peers = new Dictionary<int, Peer>();
    readonly List<Room> rooms = new List<Room>();
    int lastId, roomCount;

    // The room clock, which the host advances.
    public double Time { get; private set; }
    public void Advance(double seconds) { Time += seconds; }

    public override object InitializeLifetimeService() { return null; }

    public int Connect()
    {
        Peer p = new Peer();
        p.info.id = ++lastId;
        peers[p.info.id] = p;
        Post(p, new PhotonMessage("OnJoinedLobby", p.info.id));
        return p.info.id;
    }

    public void JoinRandom(int id)
    {
        Room room = rooms.FirstOrDefault(r => r.open && r.visible && r.peers.Count < MaxPlayers);
        if (room == null) Post(peers[id], new PhotonMessage("OnPhotonRandomJoinFailed", id));
        else Join(peers[id], room);
    }

    public void Create(int id, string name)
    {
        Room room = new Room { name = name ?? "Room" + ++roomCount, master = id };
        rooms.Add(room);
        Join(peers[id], room);
    }

    void Join(Peer p, Room room)
    {
        Send(room, p.info.id, new PhotonMessage("Enter", p.info.id, p.info));
        room.peers.Add(p);
        p.room = room;
        Post(p, new PhotonMessage("Joined", p.info.id, room.name, room.open, room.visible, room.master, room.peers.Select(x => x.info).ToArray()));
        p.queue.AddRange(room.buffer);
    }

    // Drops the player with its objects and buffered RPCs; the master passes to the lowest ID left.
    public void Leave(int id)
    {
        Peer p;
        if (!peers.TryGetValue(id, out p)) return;
        peers.Remove(id);
        Room room = p.room;
        if (room == null) return;
        room.peers.Remove(p);
        room.buffer.RemoveAll(m => m.actor == id);
        if (room.peers.Count == 0)
        {
            rooms.Remove(room);
            return;
        }
        Send(room, id, new PhotonMessage("Leave", id));
        if (room.master == id) SetMaster(id, room.peers.Min(x => x.info.id), room);
    }

    public void SetMaster(int id, int master) { SetMaster(id, master, peers[id].room); }

    void SetMaster(int id, int master, Room room)
    {
        room.master = master;
        Send(room, 0, new PhotonMessage("Master", id, master));
    }

    // Merges a player's name and properties and tells the others in the room.
    public void SetPlayer(int id, int target, string nick, Dictionary<object, object> props)
    {
        PlayerInfo info = peers[target].info;
        info.nick = nick;
        foreach (var p in props) info.props[p.Key] = p.Value;
        if (peers[id].room != null) Send(peers[id].room, id, new PhotonMessage("Props", target, nick, props));
    }

    public void SetRoom(int id, bool open, bool visible)
    {
        Room room = peers[id].room;
        room.open = open;
        room.visible = visible;
        Send(room, id, new PhotonMessage("Room", id, open, visible));
    }

    // An instantiation or RPC from a player, passed to the others in the room and kept for late joiners when buffered.
    public void Relay(int id, string kind, bool buffered, params object[] data)
    {
        Room room = peers[id].room;
        if (room == null) return;
        PhotonMessage m = new PhotonMessage(kind, id, data);
        if (buffered) room.buffer.Add(m);
        Send(room, id, m);
    }

    void Send(Room room, int except, PhotonMessage m)
    {
        foreach (Peer p in room.peers) if (p.info.id != except) Post(p, m);
    }

    void Post(Peer p, PhotonMessage m)
    {
        m.at = Time;
        p.queue.Add(m);
    }

    // The messages sent to the player before this frame of the room clock, in order: what is sent during a frame arrives at the next.
    public PhotonMessage[] Fetch(int id)
    {
        Peer p;
        if (!peers.TryGetValue(id, out p)) return new PhotonMessage[0];
        int n = p.queue.TakeWhile(m => m.at < Time).Count();
        PhotonMessage[] due = p.queue.Take(n).ToArray();
        p.queue.RemoveRange(0, n);
        return due;
    }
}
