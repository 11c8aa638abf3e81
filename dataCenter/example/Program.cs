using System;
using System.Linq;
using System.Threading;
using dataCenter;

// Logs in, makes a few requests and sends a chat line: dataCenterExample [host dataPort chatPort]
class Program
{
    static dataSender sender;

    static void Main(string[] args)
    {
        string host = args.Length > 0 ? args[0] : "127.0.0.1";
        int dataPort = args.Length > 1 ? int.Parse(args[1]) : 7001;
        int chatPort = args.Length > 2 ? int.Parse(args[2]) : 7002;
        sender = new dataSender(host, dataPort);

        string me = Call("login", (ok, err) => sender.login("1", "alice", "secret", "1.0", ok, err));
        if (me == null)
            return;
        string id = me.Split(';')[0], clan = me.Split(';')[2];
        Call("getUserData", (ok, err) => sender.getUserData(id, ok, err));
        Call("setUserData", (ok, err) => sender.setUserData(5, 1, ok, err));
        string png = Convert.ToBase64String(new byte[] { 137, 80, 78, 71 });
        Call("uploadPic", (ok, err) => sender.uploadPic(png, "cat", sender.coding("drawn by alice; 1 round"), DateTime.Now.ToString("yyyy-MM-dd"), 0, ok, err));
        Call("getPicsCount", (ok, err) => sender.getPicsCount(id, ok, err));
        Call("getTopPlayers", (ok, err) => sender.getTopPlayers(10, ok, err));

        // The chat server relays a line to the other clients, so a second client listens;
        // both get a second to connect, as text sent before that is dropped.
        var chat = new chatClient(host, chatPort, id, clan);
        var listener = new chatClient(host, chatPort, "0", "");
        Thread.Sleep(1000);
        chat.sendText(id, "hello from alice");
        Thread.Sleep(1000);
        foreach (string line in chat.getMessages().Concat(listener.getMessages()))
            Console.WriteLine("chat: " + line);
        chat.close();
        listener.close();
    }

    // Sends one request, then does what a caller's loop does: hands each finished entry
    // (state success or failure) to its handler for that state, until this request's handler has run.
    static string Call(string name, Action<Action<string>, Action<string>> send)
    {
        string reply = null;
        bool failed = false;
        send(r => reply = r, r => { reply = r; failed = true; });
        for (int waited = 0; reply == null && waited < 10000; waited += 20)
        {
            Thread.Sleep(20);
            // The reply text is stored just after the state, so both are awaited.
            foreach (var entry in sender.pendingRequests.ToList().Where(e => e.state != (int)dataSender.requestState.pending && e.result != ""))
                entry.handlers.First(h => h.Key == entry.state).Value(entry.result);
        }
        Console.WriteLine(name + (failed ? " failed: " : ": ") + (reply ?? "no reply"));
        return failed ? null : reply;
    }
}
