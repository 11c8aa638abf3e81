/*
 * Integration tests drive dataSender and chatClient against the in-process DataServer over
 * loopback TCP and check the exact reply text of each request. DataCenterHarness gives every test
 * a running server. Its Call and Pump helpers turn dataSender's callback style into a blocking
 * call: a request is sent with success and failure handlers that record "ok:" or "err:" plus the
 * reply, and the pending-request list is polled until a handler has run. Chat tests use SendUntil
 * to resend until the receiver shows the expected line, because text sent before the connection is
 * up can be lost. FreePort and OneReplyPort supply a port with no server behind it and a server
 * that gives one fixed reply.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using dataCenter;
using DataServerStub;
using Xunit;

// Starts the data/chat server stand-in on free loopback ports (admin "admin") for each test and
// waits for dataSender replies the way a caller's loop does.
public class DataCenterHarness : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance of the test class for every test, so each test gets its own
    /// server and user ids count from 1 again, which literal replies such as "1;ann;" rely on.
    /// </summary>
    protected readonly DataServer Server = new DataServer(0, 0, "admin");

    /// <summary>
    /// Started before any test body runs; xUnit calls Dispose after each test, and that stops the
    /// server.
    /// </summary>
    public DataCenterHarness() { Server.Start(); }

    public void Dispose() { Server.Stop(); }

    /// <summary>
    /// Each call gives a new client with its own login, so tests make one per user.
    /// </summary>
    protected dataSender Sender() { return new dataSender("127.0.0.1", Server.DataPort); }

    protected chatClient[] Chats(params string[] userIdAndClan)
    {
        // Each argument is "userId:clan". For example, "3:blue" is split at ':' into "3" and
        // "blue"; an argument without ':' throws on index 1.
        return userIdAndClan.Select(s => new chatClient("127.0.0.1", Server.ChatPort, s.Split(':')[0], s.Split(':')[1])).ToArray();
    }

    // Logs the name in (registering it when unknown) and returns the user's id.
    protected static string Login(dataSender ds, string name)
    {
        // The success reply starts with the id. For example, "ok:1;ann;" gives "1;ann;" after
        // Substring(3), and then "1".
        string reply = Call(ds, (ok, err) => ds.login("dev", name, "pw", "1", ok, err));
        Assert.StartsWith("ok:", reply);
        return reply.Substring(3).Split(';')[0];
    }

    // Sends one request and waits for its handler: "ok:reply" or "err:reply".
    protected static string Call(dataSender ds, Action<Action<string>, Action<string>> send)
    {
        // null means no handler has run yet. Even an empty failure reply sets it, to "err:", so
        // the wait below ends.
        string result = null;
        send(r => result = "ok:" + r, r => result = "err:" + r);
        Pump(ds, () => result != null);
        return result;
    }

    // Hands each finished entry (state success or failure) to the handler with that key, until done().
    // The state is set just before the reply text, so an entry counts as finished once its text is
    // set or its state was already set one poll earlier; handlers run when none is pending.
    protected static void Pump(dataSender ds, Func<bool> done)
    {
        var seen = new HashSet<dataSender.pendingRequest>();
        WaitUntil(() =>
        {
            // One copy serves both the check and the handler calls, so both see the same entries.
            var entries = ds.pendingRequests.ToList();
            // Worked case: a failure with empty text is not run at the poll that first sees it,
            // because seen is updated only after this check; at the next poll, 20 ms later, it is
            // in seen and its handler runs.
            if (entries.All(e => e.state != (int)dataSender.requestState.pending && (e.result != "" || seen.Contains(e))))
                foreach (var e in entries)
                    e.handlers.First(h => h.Key == e.state).Value(e.result);
            seen.UnionWith(entries.Where(e => e.state != (int)dataSender.requestState.pending));
            // done is tested after this poll's handlers have run, so a handler that sets the
            // awaited value ends the wait at once.
            return done();
        });
    }

    protected static void WaitUntil(Func<bool> done, Func<string> got = null)
    {
        var clock = Stopwatch.StartNew();
        while (!done())
        {
            // got() is called on every round, because the message is built before Assert.True
            // checks the condition.
            Assert.True(clock.ElapsedMilliseconds < 10000, "nothing within 10 s" + (got == null ? "" : "; got: " + got()));
            Thread.Sleep(20);
        }
    }

    // Sends again until `to` has the expected line (text sent before the connection is up is
    // dropped) and returns all lines `to` got meanwhile.
    protected static List<string> SendUntil(chatClient to, Action send, string expected)
    {
        var got = new List<string>();
        WaitUntil(() =>
        {
            // Sends on every round, so the expected line can arrive more than once and the
            // returned list may hold repeats.
            send();
            // Gives each send 200 ms to reach `to` before its messages are read.
            Thread.Sleep(200);
            got.AddRange(to.getMessages());
            return got.Contains(expected);
        }, () => string.Join(" | ", got));
        return got;
    }

    /// <summary>
    /// Binding port 0 makes the system pick a free port; stopping the listener then leaves a port
    /// where connections are refused.
    /// </summary>
    protected static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    // A listener that answers one request with the given line.
    protected static int OneReplyPort(string reply)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // Serves one connection on a background thread, which does not keep the test process
        // alive. It reads the request line, writes the reply plus a newline (only "\n" for an
        // empty reply) and stops the listener.
        new Thread(() =>
        {
            using (var client = listener.AcceptTcpClient())
            {
                var stream = client.GetStream();
                new StreamReader(stream).ReadLine();
                byte[] line = System.Text.Encoding.UTF8.GetBytes(reply + "\n");
                stream.Write(line, 0, line.Length);
            }
            listener.Stop();
        }) { IsBackground = true }.Start();
        // The port is known as soon as Start returns, before the thread accepts.
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }
}

public class DataCenterTests : DataCenterHarness
{
    /// <summary>
    /// Stands as picture data; the gallery tests expect this text back unchanged at the end of a
    /// getPic or getGalleryPic reply.
    /// </summary>
    static readonly string Png = Convert.ToBase64String(new byte[] { 137, 80, 78, 71 });

    [Fact]
    public void LoginCarriesIdAndSession_WrongPasswordAndNoLoginFail()
    {
        var ds = Sender();
        // Before any login, a request fails with the session error.
        Assert.Equal("err:$3$;session", Call(ds, (ok, err) => ds.setUserData(1, 0, ok, err)));
        Assert.Equal("ok:1;ann;", Call(ds, (ok, err) => ds.login("dev", "ann", "pw", "1", ok, err)));
        // setUserData adds to the stored values: 3 here, then 1 more gives the 4 expected below.
        Assert.Equal("ok:3;0", Call(ds, (ok, err) => ds.setUserData(3, 0, ok, err)));
        Assert.Equal("err:$3$;password", Call(ds, (ok, err) => ds.login("dev", "ann", "bad", "1", ok, err)));
        // a failed login leaves the id and session as they were
        Assert.Equal("ok:4;0", Call(ds, (ok, err) => ds.setUserData(1, 0, ok, err)));
    }

    [Fact]
    public void ProfileAndRanking()
    {
        var ann = Sender();
        string annId = Login(ann, "ann");
        var bob = Sender();
        Login(bob, "bob");
        Assert.Equal("ok:5;2", Call(ann, (ok, err) => ann.setUserData(5, 2, ok, err)));
        Assert.Equal("ok:3;Ann K", Call(ann, (ok, err) => ann.changeInfo(dataSender.paramsFlags.displayName, "Ann K", ok, err)));
        // Found by the display name set just before, not by the login name.
        Assert.Equal("ok:" + annId, Call(bob, (ok, err) => bob.getUserIdByName("Ann K", ok, err)));
        Assert.Equal("ok:3", Call(bob, (ok, err) => bob.userAddLike(annId, true, ok, err)));
        Assert.Equal("ok:1;Ann K;;5;3;", Call(bob, (ok, err) => bob.getUserData(annId, ok, err)));
        // Entries are joined by ';' and their fields by ','; ann ranks above bob.
        Assert.Equal("ok:1,Ann K,3;2,bob,0", Call(bob, (ok, err) => bob.getTopPlayers(10, ok, err)));
    }

    [Fact]
    public void PictureGallery()
    {
        var ann = Sender();
        string annId = Login(ann, "ann");
        var bob = Sender();
        Login(bob, "bob");
        // The replies 1 and 2 are the values later passed as picture ids to likePic, publicatePic
        // and deletePic.
        Assert.Equal("ok:1", Call(ann, (ok, err) => ann.uploadPic(Png, "cat", "d1", "2024-05-01", 0, ok, err)));
        Assert.Equal("ok:2", Call(ann, (ok, err) => ann.uploadPic(Png, "dog", "d2", "2024-05-02", 0, ok, err)));
        Assert.Equal("ok:2", Call(bob, (ok, err) => bob.getPicsCount(annId, ok, err)));
        // Index 0 gives the latest upload, dog, whose reply starts with its id 2.
        Assert.Equal("ok:2;1;dog;d2;2024-05-02;0;0;" + Png, Call(bob, (ok, err) => bob.getPic(annId, 0, false, "", ok, err)));
        Assert.Equal("ok:1", Call(bob, (ok, err) => bob.likePic(annId, "1", ok, err)));
        Assert.Equal("ok:1;1", Call(ann, (ok, err) => ann.publicatePic("1", ok, err)));
        // Only the published cat is in the gallery, so index 0 gives it.
        Assert.Equal("ok:1;1;cat;d1;2024-05-01;1;1;" + Png, Call(bob, (ok, err) => bob.getGalleryPic(0, true, ok, err)));
        Assert.Equal("ok:1;0", Call(ann, (ok, err) => ann.depublicatePic("1", ok, err)));
        // With nothing published, the gallery reply is a failure rather than an empty success.
        Assert.Equal("err:$0$;pic", Call(bob, (ok, err) => bob.getGalleryPic(0, true, ok, err)));
        Assert.Equal("ok:1", Call(ann, (ok, err) => ann.deletePic("2", ok, err)));
    }

    [Fact]
    public void Clans()
    {
        var ann = Sender();
        Login(ann, "ann");
        var bob = Sender();
        string bobId = Login(bob, "bob");
        // The number after the clan name follows the member count: 1 after creating, 2 after bob
        // joins.
        Assert.Equal("ok:red;1", Call(ann, (ok, err) => ann.createClan("red", "k", ok, err)));
        Assert.Equal("ok:1", Call(bob, (ok, err) => bob.checkIfClanExists("red", ok, err)));
        Assert.Equal("err:$3$;key", Call(bob, (ok, err) => bob.joinClan("red", "bad", ok, err)));
        Assert.Equal("ok:red;2", Call(bob, (ok, err) => bob.joinClan("red", "k", ok, err)));
        Assert.Equal("ok:1", Call(bob, (ok, err) => bob.getClanCreator("red", ok, err)));
        // ann has set no second value and bob sets 4; the clan rating below is 4.
        Call(bob, (ok, err) => bob.setUserData(0, 4, ok, err));
        Assert.Equal("ok:4", Call(bob, (ok, err) => bob.getClanRating("red", ok, err)));
        Assert.Equal("ok:1,ann;2,bob", Call(bob, (ok, err) => bob.getClanPlayers("red", true, ok, err)));
        // Fields are name, rating and member count.
        Assert.Equal("ok:red,4,2", Call(bob, (ok, err) => bob.getTopClans(5, ok, err)));
        Assert.Equal("ok:1", Call(ann, (ok, err) => ann.forceQuitClan(bobId, "red", ok, err)));
        // With bob removed, ann is the last member; her quitting leaves 0 and the clan no longer
        // exists.
        Assert.Equal("ok:0", Call(ann, (ok, err) => ann.quitClan("red", ok, err)));
        Assert.Equal("ok:0", Call(bob, (ok, err) => bob.checkIfClanExists("red", ok, err)));
    }

    [Fact]
    public void Friends()
    {
        var ann = Sender();
        string annId = Login(ann, "ann");
        var bob = Sender();
        string bobId = Login(bob, "bob");
        Assert.Equal("ok:" + bobId, Call(ann, (ok, err) => ann.friendRequest(bobId, ok, err)));
        // Acceptance replies with the requester's id and name.
        Assert.Equal("ok:1,ann", Call(bob, (ok, err) => bob.friendRequestAccept(annId, ok, err)));
        Assert.Equal("ok:1", Call(ann, (ok, err) => ann.checkIfFriend(bobId, annId, ok, err)));
        Assert.Equal("ok:2,bob", Call(ann, (ok, err) => ann.getFriends(annId, ok, err)));
        Assert.Equal("ok:0", Call(ann, (ok, err) => ann.deleteFriend(bobId, ok, err)));
        // An empty friend list is reported as a failure.
        Assert.Equal("err:$0$;friends", Call(ann, (ok, err) => ann.getFriends(annId, ok, err)));
    }

    [Fact]
    public void Moderation_RefusedForOthers_BannedLoginRefused()
    {
        var ann = Sender();
        string annId = Login(ann, "ann");
        var adm = Sender();
        // "admin" is the name passed to the DataServer constructor, so only this sender may
        // moderate.
        Login(adm, "admin");
        Call(ann, (ok, err) => ann.uploadPic(Png, "cat", "d", "2024-05-01", 0, ok, err));
        Call(ann, (ok, err) => ann.publicatePic("1", ok, err));
        Call(ann, (ok, err) => ann.setUserData(7, 3, ok, err));
        Assert.Equal("err:$3$;admin", Call(ann, (ok, err) => ann.admBnUsr(annId, true, 3, ok, err)));
        Assert.Equal("ok:1;0", Call(adm, (ok, err) => adm.admDltFrmGllr(annId, "1", ok, err)));
        Assert.Equal("err:$0$;pic", Call(adm, (ok, err) => adm.getGalleryPic(0, false, ok, err)));
        // Resets ann's values, which were 7 and 3, to 0 and 0.
        Assert.Equal("ok:1;0;0", Call(adm, (ok, err) => adm.admSetUsrDt(annId, ok, err)));
        Assert.Equal("ok:1;1;3", Call(adm, (ok, err) => adm.admBnUsr(annId, true, 3, ok, err)));
        // Once banned, the user can no longer log in.
        Assert.Equal("err:$3$;banned", Call(ann, (ok, err) => ann.login("dev", "ann", "pw", "1", ok, err)));
    }

    [Fact]
    public void MissingRefusedAndEmptyRepliesAreFailures_NAIsAReply()
    {
        var ds = Sender();
        Assert.Equal("err:$0$;user", Call(ds, (ok, err) => ds.getUserData("99", ok, err)));
        // Nothing listens on a free port, so the connection is refused and the failure reply is
        // "$5$".
        var refused = new dataSender("127.0.0.1", FreePort());
        Assert.Equal("err:$5$", Call(refused, (ok, err) => refused.getTopPlayers(5, ok, err)));
        var empty = new dataSender("127.0.0.1", OneReplyPort(""));
        // An empty line back counts as a failure with empty text.
        Assert.Equal("err:", Call(empty, (ok, err) => empty.getTopPlayers(5, ok, err)));
        var na = new dataSender("127.0.0.1", OneReplyPort("NA"));
        // "NA" is passed to the success handler as it is.
        Assert.Equal("ok:NA", Call(na, (ok, err) => na.getTopPlayers(5, ok, err)));
    }

    [Fact]
    public void OverwriteCommandRunsOnlyTheNewestHandler()
    {
        var ds = Sender();
        Login(ds, "ann");
        var ran = new List<string>();
        ds.getTopPlayers(1, r => ran.Add("first " + r), r => ran.Add("first failed " + r));
        // true as the last argument replaces the pending request of the same kind. The first
        // handler therefore never runs, and no entry is left once the second has run.
        ds.getTopPlayers(5, r => ran.Add("second " + r), r => ran.Add("second failed " + r), true);
        Pump(ds, () => ran.Count > 0);
        Assert.Equal(new[] { "second 1,ann,0" }, ran);
        Assert.Empty(ds.pendingRequests);
    }

    [Fact]
    public void ConcurrentRequestsOfOneKindReachTheirOwnHandlers()
    {
        var ann = Sender();
        Login(ann, "ann");
        var bob = Sender();
        Login(bob, "bob");
        string first = null, second = null;
        // Both requests are in flight at once; each reply must reach the handler of its own
        // request, not the latest one.
        ann.getUserData("1", r => first = r);
        ann.getUserData("2", r => second = r);
        Pump(ann, () => first != null && second != null);
        Assert.Equal("1;ann;;0;0;", first);
        Assert.Equal("2;bob;;0;0;", second);
    }

    [Fact]
    public void RequestsMadeWhileOthersFinishAllReachTheirHandlers()
    {
        var ds = Sender();
        Login(ds, "ann");
        int handled = 0;
        // Requests go on being made while the polling threads of the earlier ones find their entries.
        for (int i = 0; i < 2000; i++)
        {
            ds.getTopPlayers(1, r => handled++);
            // Sleeps on i = 0, 10, 20 and so on: 200 sleeps of at least 1 ms among the 2000
            // requests.
            if (i % 10 == 0) Thread.Sleep(1);
        }
        Pump(ds, () => handled == 2000);
    }

    [Fact]
    public void CodingEscapesEverySeparatorAndSurvivesTheServer()
    {
        var ds = Sender();
        string id = Login(ds, "ann");
        // Each of the six separators maps to $(n), with n from 1 to 6 in the order | , ; : ^ ., as
        // the expected text shows.
        const string text = "a|b,c;d:e^f.g";
        string coded = ds.coding(text);
        Assert.Equal("a$(1)b$(2)c$(3)d$(4)e$(5)f$(6)g", coded);
        Assert.Equal(text, ds.encoding(coded));
        Call(ds, (ok, err) => ds.changeInfo(dataSender.paramsFlags.userInfo, coded, ok, err));
        // userInfo is the sixth field, index 5, of the getUserData reply.
        string info = Call(ds, (ok, err) => ds.getUserData(id, ok, err)).Split(';')[5];
        Assert.Equal(text, ds.encoding(info));
    }

    [Fact]
    public void ChatReachesOthersAndTheClan_CloseEndsIt()
    {
        // Users 1 and 2 share clan red; user 3 is in blue.
        var chats = Chats("1:red", "2:red", "3:blue");
        chatClient ann = chats[0], bob = chats[1], cid = chats[2];
        // Chat lines arrive as senderId:text.
        SendUntil(bob, () => ann.sendText("1", "hi all"), "1:hi all");
        SendUntil(cid, () => ann.sendText("1", "hi all"), "1:hi all");
        // Clan text arrives wrapped as ^9^,clan,text.
        SendUntil(bob, () => ann.sendTextToClan("1", "red", "hi red"), "1:^9^,red,hi red");
        var toBlue = SendUntil(cid, () => ann.sendServerText("1", serverMessages.changeStatus, "away"), "1:^7^,away");
        // The blue member must not see the red clan's line.
        Assert.DoesNotContain("1:^9^,red,hi red", toBlue);
        bob.close();
        // Closing makes the client report a line starting with $5$: to its own reader.
        WaitUntil(() => bob.getMessages().Any(m => m.StartsWith("$5$:")));
        ann.close();
        cid.close();
    }

    [Fact]
    public void LinesQueuedWhileTheClientWritesAllArriveInOrder()
    {
        var chats = Chats("1:red", "2:red");
        chatClient ann = chats[0], bob = chats[1];
        // Confirms the connection first so no later line is lost to startup; any repeats of
        // 1:ready this leaves are filtered out below.
        SendUntil(bob, () => ann.sendText("1", "ready"), "1:ready");
        // A line every 50 microseconds for 300 ms, so lines are queued while the client writes its queue.
        var sent = new List<string>();
        var clock = Stopwatch.StartNew();
        while (clock.ElapsedMilliseconds < 300)
        {
            // Line n goes out once n × 0.05 ms have passed, which is about 6000 lines in 300 ms;
            // the loop spins instead of sleeping.
            if (clock.Elapsed.TotalMilliseconds < sent.Count * 0.05) continue;
            sent.Add("line " + sent.Count);
            ann.sendText("1", sent.Last());
        }
        var got = new List<string>();
        WaitUntil(() => { got.AddRange(bob.getMessages().Where(m => m != "1:ready")); return got.Count >= sent.Count; }, () => got.Count + " lines");
        // Every line must arrive in the order sent, none lost or duplicated.
        Assert.Equal(sent.Select(l => "1:" + l), got);
        ann.close();
        bob.close();
    }

    [Fact]
    public void ChatWithNothingListeningReportsFailure()
    {
        // An empty clan is enough here; the client reports the failed connection as a $5$: line.
        var chat = new chatClient("127.0.0.1", FreePort(), "1", "");
        WaitUntil(() => chat.getMessages().Any(m => m.StartsWith("$5$:")));
    }
}
