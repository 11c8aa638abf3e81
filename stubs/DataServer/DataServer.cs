// Stand-in for the game's data server and chat server that dataCenter talks to (in memory, on 127.0.0.1).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

// Data server: one line "code|args|userId;session" per connection, one reply line, then close; args split on ';'.
// s: needs the session issued at login, else $3$;session; a: the session's user must also have the admin login name,
// else $3$;admin. An unknown userId, clan or picId (own: of the session's user) answers $0$;user, $0$;clan or $0$;pic.
// A user entry is "id,name"; a picture line is id;ownerId;theme;data;date;likes;published(1/0);base64.
// code    handler(args) -> reply (failures)
// eb1y0   login(ID;username;password;version) -> userId;name;clan;session, registers an unknown username ($3$;password, $3$;banned, $0$;username)
// 57n1t   getTopPlayers(maxResults) -> id,name,likes;... most likes first ($0$;users)
// 8xl4i   getUserData(userId) -> userId;name;clan;diamonds;likes;info
// 788sw s setUserData(diamondsDelta;likesDelta) -> diamonds;likes, the new totals
// c059o s uploadPic(theme;data;date;likes;base64) -> the new picture's id
// 05c9o   getPicsCount(userId) -> count
// 99x4y   getPic(userId;numDelta;byPOP;picId) -> picture line of picId, or if picId is empty of the user's numDelta-th (from 0)
//         picture, newest first or most liked first if byPOP=true ($0$;pic)
// x99ym s likePic(ownerId;picId) -> the picture's likes, +1 once per user ($3$;liked)
// x12yg s changeInfo(flag;value) -> flag;value; 1 login, 2 password, 3 name, 4 info ($3$;login if taken or empty, $0$;flag)
// g19ag s deletePic(own picId) -> pictures left
// n39ga s publicatePic(own picId) -> picId;1
// l2uyt s depublicatePic(own picId) -> picId;0
// iuq14   getGalleryPic(delta;byPOP) -> picture line of the delta-th published picture, ordered as in getPic
// ygq12   checkIfClanExists(clan) -> 1 or 0
// ywe22 s createClan(clan;key) -> clan;members ($0$;clan if empty, $3$;key if empty, $3$;exists, $3$;inclan)
// vve28 s joinClan(clan;key) -> clan;members ($3$;key, $3$;inclan)
// pow94 s quitClan(clan) -> members left; the next member becomes creator, an empty clan goes ($0$;member)
// jjaw2   getUserIdByName(name) -> userId
// iipot s forceQuitClan(userId;clan) -> members left ($3$;creator unless the creator asks, $0$;member)
// cxcqm s friendRequest(userId) -> userId ($3$;self, $3$;friend)
// tttrz s deleteFriend(userId) -> friends left ($0$;friend)
// hhgap   getFriends(userId) -> id,name;... ($0$;friends)
// bbnre   getClanCreator(clan) -> the creator's userId
// jjhqr   checkIfFriend(userIdToCheck;userIdWhereCheck) -> 1 or 0
// vbbew s friendRequestAccept(userId who asked) -> id,name of the new friend ($0$;request)
// jjhgq   getClanRating(clan) -> the members' likes summed
// ghfdp   getClanPlayers(clan;names) -> member ids, or id,name entries if names=true, joined by ';'
// gggdd   getTopClans(maxResults) -> clan,rating,members;... highest rating first ($0$;clans)
// ghtaa s userAddLike(userId;+1 or -1) -> the user's likes ($3$;self)
// bbgtq a admDltFrmGllr(userId;picId) -> picId;0, out of the gallery
// jjkre a admBnUsr(userId;1 or 0;bnDs) -> userId;1 or 0;bnDs, a ban ends the session
// hhgzq a admSetUsrDt(userId;) -> userId;0;0, diamonds and likes set to 0
// Other lines: $0$;code. Chat server: first line "1:userID:clan"; then "sender:^9^,clan,text" goes to the other
// clients of that clan, any other line to every other client, as sent.
namespace DataServerStub;

public class DataServer
{
    class User
    {
        public int Id, Diamonds, Likes;
        public string Login, Password, Name, Info = "", Clan = "", Session;
        public bool Banned;
        public HashSet<int> Friends = new HashSet<int>(), Requests = new HashSet<int>();
    }
    class Pic { public int Id, Owner, Likes; public string Theme, Data, Date, Base64; public bool Published; public HashSet<int> LikedBy = new HashSet<int>(); }
    class Clan { public string Name, Key; public List<int> Members = new List<int>(); } // Members[0] is the creator
    class Chatter { public TcpClient Client; public StreamWriter Out; public string Clan; }
    class Refused : Exception { public Refused(string reply) : base(reply) { } }

    static readonly Encoding Utf8 = new UTF8Encoding(false);
    static readonly string[] Open = { "eb1y0", "57n1t", "8xl4i", "05c9o", "99x4y", "iuq14", "ygq12", "jjaw2", "hhgap", "bbnre", "jjhqr", "jjhgq", "ghfdp", "gggdd" };
    static readonly string[] Admin = { "bbgtq", "jjkre", "hhgzq" };

    readonly object gate = new object();
    readonly List<User> users = new List<User>(); // users[id - 1]
    readonly List<Pic> pics = new List<Pic>();
    readonly List<Clan> clans = new List<Clan>();
    readonly List<Chatter> chatters = new List<Chatter>();
    readonly Dictionary<string, Func<string[], User, string>> handlers;
    readonly Random random = new Random();
    readonly string admin;
    TcpListener dataListener, chatListener;
    int nextPic = 1;
    public int DataPort, ChatPort;

    public DataServer(int dataPort, int chatPort, string admin)
    {
        DataPort = dataPort;
        ChatPort = chatPort;
        this.admin = admin;
        handlers = new Dictionary<string, Func<string[], User, string>>
        {
            { "eb1y0", login }, { "57n1t", getTopPlayers }, { "8xl4i", getUserData }, { "788sw", setUserData },
            { "c059o", uploadPic }, { "05c9o", getPicsCount }, { "99x4y", getPic }, { "x99ym", likePic },
            { "x12yg", changeInfo }, { "g19ag", deletePic }, { "n39ga", publicatePic }, { "l2uyt", depublicatePic },
            { "iuq14", getGalleryPic }, { "ygq12", checkIfClanExists }, { "ywe22", createClan }, { "vve28", joinClan },
            { "pow94", quitClan }, { "jjaw2", getUserIdByName }, { "iipot", forceQuitClan }, { "cxcqm", friendRequest },
            { "tttrz", deleteFriend }, { "hhgap", getFriends }, { "bbnre", getClanCreator }, { "jjhqr", checkIfFriend },
            { "vbbew", friendRequestAccept }, { "jjhgq", getClanRating }, { "ghfdp", getClanPlayers }, { "gggdd", getTopClans },
            { "ghtaa", userAddLike }, { "bbgtq", admDltFrmGllr }, { "jjkre", admBnUsr }, { "hhgzq", admSetUsrDt },
        };
    }

    public static void Main(string[] args)
    {
        var server = new DataServer(args.Length > 0 ? int.Parse(args[0]) : 7001, args.Length > 1 ? int.Parse(args[1]) : 7002, args.Length > 2 ? args[2] : "admin");
        server.Start();
        Console.WriteLine("data server on 127.0.0.1:" + server.DataPort + ", chat server on 127.0.0.1:" + server.ChatPort + ", admin " + server.admin);
        Thread.Sleep(Timeout.Infinite);
    }

    public void Start()
    {
        dataListener = Listen(ref DataPort, ServeData);
        chatListener = Listen(ref ChatPort, ServeChat);
    }

    public void Stop()
    {
        dataListener.Stop();
        chatListener.Stop();
        lock (gate)
        {
            chatters.ForEach(c => c.Client.Close());
            chatters.Clear();
        }
    }

    static TcpListener Listen(ref int port, Action<TcpClient> serve)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port;
        Background(() =>
        {
            try { while (true) { var client = listener.AcceptTcpClient(); Background(() => serve(client)); } }
            catch (Exception) { } // the listener was stopped
        });
        return listener;
    }

    static void Background(ThreadStart run) { new Thread(run) { IsBackground = true }.Start(); }

    static string Short(string text) { return text.Length > 120 ? text.Substring(0, 120) + "..." : text; }

    void ServeData(TcpClient client)
    {
        try
        {
            using (client)
            {
                var stream = client.GetStream();
                string line = new StreamReader(stream, Utf8).ReadLine();
                if (line == null) return;
                string reply = Serve(line);
                Console.WriteLine("data " + Short(line) + " -> " + Short(reply));
                byte[] bytes = Utf8.GetBytes(reply + "\n");
                stream.Write(bytes, 0, bytes.Length);
            }
        }
        catch (Exception) { } // the client went away
    }

    string Serve(string line)
    {
        string[] parts = line.Split('|');
        Func<string[], User, string> handler;
        if (parts.Length < 3 || !handlers.TryGetValue(parts[0], out handler)) return "$0$;code";
        // missing args read as ""
        string[] args = string.Join("|", parts, 1, parts.Length - 2).Split(';').Concat(Enumerable.Repeat("", 5)).ToArray();
        string[] tail = parts[parts.Length - 1].Split(';');
        lock (gate)
        {
            User me = tail.Length == 2 ? U(tail[0]) : null;
            if (me != null && (me.Session == null || me.Session != tail[1])) me = null;
            if (me == null && !Open.Contains(parts[0])) return "$3$;session";
            if (Admin.Contains(parts[0]) && me.Login != admin) return "$3$;admin";
            try { return handler(args, me); }
            catch (Refused refused) { return refused.Message; }
        }
    }

    // helpers, called under the lock
    static int Num(string s) { int n; return int.TryParse(s, out n) ? n : 0; }
    static T Need<T>(T thing, string what) where T : class { if (thing == null) throw new Refused("$0$;" + what); return thing; }
    static void Check(bool ok, string what) { if (!ok) throw new Refused("$3$;" + what); }
    User U(int id) { return id >= 1 && id <= users.Count ? users[id - 1] : null; }
    User U(string id) { return U(Num(id)); }
    Clan C(string name) { return clans.FirstOrDefault(c => c.Name == name); }
    Pic OwnPic(User owner, string picId) { return Need(pics.FirstOrDefault(p => p.Id.ToString() == picId && p.Owner == owner?.Id), "pic"); }
    int Rating(Clan c) { return c.Members.Sum(id => U(id).Likes); }
    static string Profile(User u) { return string.Join(";", u.Id, u.Name, u.Clan, u.Diamonds, u.Likes, u.Info); }
    static string Entry(User u) { return u.Id + "," + u.Name; }
    static string Line(Pic p) { return string.Join(";", p.Id, p.Owner, p.Theme, p.Data, p.Date, p.Likes, p.Published ? 1 : 0, p.Base64); }
    static string Nth(IEnumerable<Pic> list, string n, string byPop)
    {
        var ordered = byPop == "true" ? list.OrderByDescending(p => p.Likes).ThenByDescending(p => p.Id) : list.OrderByDescending(p => p.Id);
        return Line(Need(ordered.Skip(Num(n)).FirstOrDefault(), "pic"));
    }
    static string Listed(IEnumerable<string> entries, string none)
    {
        var list = entries.ToList();
        return list.Count > 0 ? string.Join(";", list) : "$0$;" + none;
    }
    string Join(Clan c, User u)
    {
        Check(u.Clan == "", "inclan");
        c.Members.Add(u.Id);
        u.Clan = c.Name;
        return c.Name + ";" + c.Members.Count;
    }
    string Leave(Clan c, User u)
    {
        Need(c.Members.Contains(u.Id) ? c : null, "member").Members.Remove(u.Id);
        u.Clan = "";
        if (c.Members.Count == 0) clans.Remove(c);
        return c.Members.Count.ToString();
    }
    static string Publish(Pic p, bool published)
    {
        p.Published = published;
        return p.Id + ";" + (published ? 1 : 0);
    }

    // handlers, named after the dataSender method that sends the code
    string login(string[] a, User me)
    {
        if (a[1] == "") return "$0$;username";
        var u = users.FirstOrDefault(x => x.Login == a[1]);
        if (u == null) users.Add(u = new User { Id = users.Count + 1, Login = a[1], Password = a[2], Name = a[1] });
        Check(u.Password == a[2], "password");
        Check(!u.Banned, "banned");
        u.Session = random.Next().ToString("x8") + random.Next().ToString("x8");
        return u.Id + ";" + u.Name + ";" + u.Clan + ";" + u.Session;
    }
    string getTopPlayers(string[] a, User me) =>
        Listed(users.OrderByDescending(u => u.Likes).ThenBy(u => u.Id).Take(Num(a[0])).Select(u => Entry(u) + "," + u.Likes), "users");
    string getUserData(string[] a, User me) => Profile(Need(U(a[0]), "user"));
    string setUserData(string[] a, User me)
    {
        me.Diamonds += Num(a[0]);
        me.Likes += Num(a[1]);
        return me.Diamonds + ";" + me.Likes;
    }
    string uploadPic(string[] a, User me)
    {
        pics.Add(new Pic { Id = nextPic, Owner = me.Id, Theme = a[0], Data = a[1], Date = a[2], Likes = Num(a[3]), Base64 = a[4] });
        return (nextPic++).ToString();
    }
    string getPicsCount(string[] a, User me)
    {
        var u = Need(U(a[0]), "user");
        return pics.Count(p => p.Owner == u.Id).ToString();
    }
    string getPic(string[] a, User me) =>
        a[3] != "" ? Line(OwnPic(U(a[0]), a[3])) : Nth(pics.Where(p => p.Owner == U(a[0])?.Id), a[1], a[2]);
    string likePic(string[] a, User me)
    {
        var p = OwnPic(U(a[0]), a[1]);
        Check(p.LikedBy.Add(me.Id), "liked");
        return (++p.Likes).ToString();
    }
    string changeInfo(string[] a, User me)
    {
        switch (a[0])
        {
            case "1":
                Check(a[1] != "" && !users.Any(u => u.Login == a[1] && u != me), "login");
                me.Login = a[1];
                break;
            case "2": me.Password = a[1]; break;
            case "3": me.Name = a[1]; break;
            case "4": me.Info = a[1]; break;
            default: return "$0$;flag";
        }
        return a[0] + ";" + a[1];
    }
    string deletePic(string[] a, User me)
    {
        pics.Remove(OwnPic(me, a[0]));
        return pics.Count(p => p.Owner == me.Id).ToString();
    }
    string publicatePic(string[] a, User me) => Publish(OwnPic(me, a[0]), true);
    string depublicatePic(string[] a, User me) => Publish(OwnPic(me, a[0]), false);
    string getGalleryPic(string[] a, User me) => Nth(pics.Where(p => p.Published), a[0], a[1]);
    string checkIfClanExists(string[] a, User me) => C(a[0]) != null ? "1" : "0";
    string createClan(string[] a, User me)
    {
        if (a[0] == "") return "$0$;clan";
        Check(a[1] != "", "key");
        Check(C(a[0]) == null, "exists");
        var c = new Clan { Name = a[0], Key = a[1] };
        string reply = Join(c, me);
        clans.Add(c);
        return reply;
    }
    string joinClan(string[] a, User me)
    {
        var c = Need(C(a[0]), "clan");
        Check(c.Key == a[1], "key");
        return Join(c, me);
    }
    string quitClan(string[] a, User me) => Leave(Need(C(a[0]), "clan"), me);
    string getUserIdByName(string[] a, User me) => Need(users.FirstOrDefault(u => u.Name == a[0]), "user").Id.ToString();
    string forceQuitClan(string[] a, User me)
    {
        var c = Need(C(a[1]), "clan");
        Check(c.Members[0] == me.Id, "creator");
        return Leave(c, Need(U(a[0]), "user"));
    }
    string friendRequest(string[] a, User me)
    {
        var u = Need(U(a[0]), "user");
        Check(u != me, "self");
        Check(!me.Friends.Contains(u.Id), "friend");
        u.Requests.Add(me.Id);
        return u.Id.ToString();
    }
    string deleteFriend(string[] a, User me)
    {
        var u = Need(U(a[0]), "user");
        Need(me.Friends.Remove(u.Id) ? u : null, "friend").Friends.Remove(me.Id);
        return me.Friends.Count.ToString();
    }
    string getFriends(string[] a, User me) => Listed(Need(U(a[0]), "user").Friends.Select(id => Entry(U(id))), "friends");
    string getClanCreator(string[] a, User me) => Need(C(a[0]), "clan").Members[0].ToString();
    string checkIfFriend(string[] a, User me) => Need(U(a[1]), "user").Friends.Contains(Num(a[0])) ? "1" : "0";
    string friendRequestAccept(string[] a, User me)
    {
        var u = Need(U(a[0]), "user");
        Need(me.Requests.Remove(u.Id) ? u : null, "request").Friends.Add(me.Id);
        me.Friends.Add(u.Id);
        return Entry(u);
    }
    string getClanRating(string[] a, User me) => Rating(Need(C(a[0]), "clan")).ToString();
    string getClanPlayers(string[] a, User me) =>
        string.Join(";", Need(C(a[0]), "clan").Members.Select(id => a[1] == "true" ? Entry(U(id)) : id.ToString()));
    string getTopClans(string[] a, User me) =>
        Listed(clans.OrderByDescending(Rating).ThenBy(c => c.Name).Take(Num(a[0])).Select(c => c.Name + "," + Rating(c) + "," + c.Members.Count), "clans");
    string userAddLike(string[] a, User me)
    {
        var u = Need(U(a[0]), "user");
        Check(u != me, "self");
        u.Likes += Math.Sign(Num(a[1]));
        return u.Likes.ToString();
    }
    string admDltFrmGllr(string[] a, User me) => Publish(OwnPic(U(a[0]), a[1]), false);
    string admBnUsr(string[] a, User me)
    {
        var u = Need(U(a[0]), "user");
        u.Banned = a[1] == "1";
        if (u.Banned) u.Session = null;
        return string.Join(";", u.Id, u.Banned ? 1 : 0, a[2]);
    }
    string admSetUsrDt(string[] a, User me)
    {
        var u = Need(U(a[0]), "user");
        u.Diamonds = u.Likes = 0;
        return string.Join(";", u.Id, u.Diamonds, u.Likes);
    }

    void ServeChat(TcpClient client)
    {
        var stream = client.GetStream();
        var reader = new StreamReader(stream, Utf8);
        var me = new Chatter { Client = client, Out = new StreamWriter(stream, Utf8) { AutoFlush = true, NewLine = "\n" } };
        try
        {
            string line = reader.ReadLine();
            if (line == null) return;
            string[] first = line.Split(':');
            me.Clan = first.Length > 2 ? first[2] : "";
            lock (gate)
            {
                Console.WriteLine("chat login " + line);
                chatters.Add(me);
            }
            while ((line = reader.ReadLine()) != null)
            {
                int colon = line.IndexOf(':');
                string rest = colon < 0 ? "" : line.Substring(colon + 1);
                string clan = rest.StartsWith("^9^,") ? rest.Substring(4).Split(',')[0] : null;
                lock (gate)
                {
                    Console.WriteLine("chat " + Short(line));
                    foreach (var other in chatters.Where(c => c != me && (clan == null || c.Clan == clan)))
                        try { other.Out.WriteLine(line); }
                        catch (Exception) { } // that client went away; its own reader drops it
                }
            }
        }
        catch (Exception) { } // the connection broke
        finally
        {
            lock (gate) chatters.Remove(me);
            client.Close();
        }
    }
}
