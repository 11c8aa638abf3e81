// The host's example: starts the data/chat server stand-in and the room server in-process, runs the players, each in its own AppDomain,
// and plays a short session with the engine's input only. Usage: example.exe [painter|croc|local] [players]
using System;
using System.IO;
using System.Linq;
using dataCenter;
using UnityEngine;

public static class Program
{
    static Session s;

    static PlayerDomain P(int i) { return s.Players[i - 1]; }

    static void Print()
    {
        for (int i = 1; i <= s.Players.Count; i++)
        {
            string c = P(i).Changes();
            if (c != "") Console.WriteLine("P" + i + " | " + c);
        }
    }

    static void WaitFor(string what, Func<bool> condition, float dt = 0.1f)
    {
        if (!s.Until(condition, dt, 5000)) throw new Exception("never happened: " + what);
    }

    static string State(int i) { return P(i).State(); }

    static void Tap(int i, KeyCode key) { s.Tap(P(i), key); }

    static void Stroke(int[] who, Func<PlayerDomain, string> canvas, float u0, float v0, float u1, float v1)
    {
        s.Stroke(who.Select(P), canvas, u0, v0, u1, v1);
    }

    public static void Main(string[] args)
    {
        string mode = args.Length > 0 ? args[0] : "painter";
        int n = args.Length > 1 ? int.Parse(args[1]) : mode == "local" ? 1 : 4;
        string dataDir = Path.Combine(Directory.GetCurrentDirectory(), "players");
        using (s = new Session(mode, n, dataDir))
        {
            s.Framed += Print;
            Console.WriteLine("Data server on 127.0.0.1:" + s.Data.DataPort + ", chat on " + s.Data.ChatPort + "; " + n + " players, " + mode + " mode; their files under " + dataDir);
            s.Run(0.5f);
            if (mode == "local") Local();
            else
            {
                Join(n);
                if (mode == "croc") Croc(n);
                else Painter(n);
            }
            s.Run(0.5f);
            for (int i = 1; i <= n; i++) Console.WriteLine("P" + i + " script errors: " + P(i).Run(() => Engine.Errors.Count));
        }
    }

    // The first half log in through the menu, the others stay guests; then each presses Play and lands in level 1.
    static void Join(int n)
    {
        for (int i = 1; i <= n / 2; i++)
        {
            P(i).Type("loginName", "painter" + i);
            P(i).Type("loginPassword", "secret" + i);
            P(i).Click("Login");
            WaitFor("login", () => P(i).Run(() => GameManager.singleton.logined));
        }
        for (int i = 1; i <= n; i++)
        {
            P(i).Click("Play");
            WaitFor("level 1", () => P(i).Run(() => Application.loadedLevel == 1));
            s.Run(0.5f);
        }
    }

    static string MyCanvas(PlayerDomain p) { return "Plane" + p.Run(() => (int)PhotonNetwork.player.CustomProperties["spawn"]); }

    static void Painter(int n)
    {
        int[] all = Enumerable.Range(1, n).ToArray();
        WaitFor("the fight", () => all.All(i => State(i) == "FIGHT"), 0.5f);
        // Each takes a tool with its hotkey: pen, line, box, circle.
        KeyCode[] tools = { KeyCode.Alpha2, KeyCode.Alpha8, KeyCode.Alpha6, KeyCode.Alpha7 };
        foreach (int i in all) Tap(i, tools[(i - 1) % 4]);
        Stroke(all, MyCanvas, 0.2f, 0.2f, 0.8f, 0.7f);
        Tap(1, KeyCode.Alpha2);
        Stroke(new[] { 1 }, MyCanvas, 0.2f, 0.8f, 0.8f, 0.8f);
        Tap(1, KeyCode.Z);
        Tap(1, KeyCode.X);
        Tap(n, KeyCode.Alpha5);
        s.ClickAt(P(n), MyCanvas(P(n)));
        WaitFor("the vote", () => all.All(i => State(i) == "VOITING"), 1);
        s.Run(0.5f);
        // In each set of up to four pictures, everyone votes for the first player's picture, the first player for the first other one;
        // the sets go on until one picture wins.
        int first = P(1).Run(() => PhotonNetwork.player.ID);
        Func<bool> finished = () => all.All(i => State(i) == "FINISHED");
        while (!finished())
        {
            foreach (int i in all)
                s.ClickAt(P(i), P(i).Run(id => "LobbyPlane" + Array.FindIndex(LevelManager.instance.LobbyPlanes, p => p.activeSelf && p.GetComponent<VoitPlane>().id != PhotonNetwork.player.ID && (p.GetComponent<VoitPlane>().id == id || id == PhotonNetwork.player.ID)), first));
            WaitFor("the end of the set", () => finished() || P(2).Run(() => LevelManager.instance.LobbyPlanes.All(p => !p.activeSelf)), 0.5f);
            WaitFor("the next set", () => finished() || P(2).Run(() => LevelManager.instance.LobbyPlanes.Any(p => p.activeSelf)), 0.5f);
        }
        s.Run(1);
        for (int i = 1; i <= n; i++) Console.WriteLine("P" + i + " picture: " + Pictures(i));
        WaitFor("the next round", () => all.All(i => State(i) != "FINISHED"), 0.5f);
    }

    // Where the player's pictures went: the data server's count for a logged-in player, else the PNG files it wrote.
    static string Pictures(int i)
    {
        if (P(i).Run(() => !GameManager.singleton.logined))
            return string.Join(", ", Directory.GetFiles(P(i).Run(() => Application.persistentDataPath), "scr-*.png"));
        dataSender ask = new dataSender("127.0.0.1", s.Data.DataPort);
        string reply = null;
        ask.getUserIdByName(P(i).Run(() => PhotonNetwork.player.NickName), id => ask.getPicsCount(id, count => reply = count + " uploaded to the data server for user " + id));
        WaitFor("the data server", () =>
        {
            GameManager.Deliver(ask);
            return reply != null;
        });
        return reply;
    }

    // The three words on the master's buttons.
    static void Offered(int i)
    {
        Console.WriteLine("P" + i + " is offered: " + P(i).Run(() => string.Join(", ", GameManager.singleton.BtSelect1.text, GameManager.singleton.BtSelect2.text, GameManager.singleton.BtSelect3.text)));
    }

    static void Croc(int n)
    {
        int[] all = Enumerable.Range(1, n).ToArray();
        WaitFor("the master's words", () => P(1).Run(() => GameManager.singleton.PanelSelectThm.activeSelf));
        Offered(1);
        P(1).Click("Word2");
        WaitFor("the round", () => all.All(i => State(i) == "ROUND"), 0.5f);
        Stroke(new[] { 1 }, p => "CrocPlane", 0.3f, 0.3f, 0.7f, 0.7f);
        s.Run(1);
        // A wrong guess, then the right one, each typed into the chat line opened with Enter.
        string word = P(1).Run(() => GameManager.singleton.Theme.text);
        Tap(2, KeyCode.Return);
        P(2).Type("KeyBoardChat", "banana");
        s.Run(0.5f);
        Tap(3, KeyCode.Return);
        P(3).Type("KeyBoardChat", word);
        WaitFor("the guess", () => all.All(i => State(i) == "FINISHED"));
        s.Run(0.5f);
        // Likes from the guessers: E likes, Q dislikes.
        Tap(2, KeyCode.E);
        Tap(3, KeyCode.E);
        Tap(4 <= n ? 4 : 2, KeyCode.Q);
        WaitFor("the next round", () => all.All(i => State(i) == "START"), 0.5f);
        s.Run(3);
        int master = all.First(i => P(i).Run(() => PhotonNetwork.isMasterClient));
        Console.WriteLine("P" + master + " is the master now and picks a word");
        WaitFor("the new master's words", () => P(master).Run(() => GameManager.singleton.PanelSelectThm.activeSelf));
        Offered(master);
        P(master).Click("Word1");
        s.Run(1);
    }

    // Offline drawing: a pen stroke, a box, undo and redo; the picture is written as a PNG.
    static void Local()
    {
        P(1).Click("DrawOffline");
        s.Run(0.5f);
        Stroke(new[] { 1 }, p => "Canvas", 0.1f, 0.5f, 0.9f, 0.5f);
        P(1).Run(() => { DrawLocal d = GameObject.Find("DrawLocal").GetComponent<DrawLocal>(); d.Type = BrushType.Box; d.SetTool((int)BrushType.Box + 1); return 0; });
        Stroke(new[] { 1 }, p => "Canvas", 0.3f, 0.2f, 0.7f, 0.8f);
        Func<string> history = () => "history " + GameObject.Find("DrawLocal").GetComponent<DrawLocal>().savedTextures.Count;
        Console.WriteLine("P1 | after a stroke and a box: " + P(1).Run(history));
        P(1).Run(() => { GameObject.Find("DrawLocal").GetComponent<DrawLocal>().Undo(); return 0; });
        P(1).Run(() => { GameObject.Find("DrawLocal").GetComponent<DrawLocal>().Redo(); return 0; });
        string file = P(1).Run(() =>
        {
            string path = Path.Combine(Application.persistentDataPath, "offline.png");
            File.WriteAllBytes(path, GameObject.Find("DrawLocal").GetComponent<DrawLocal>().textureNew.EncodeToPNG());
            return path;
        });
        Console.WriteLine("P1 | after undo and redo, the picture: " + file);
    }
}
