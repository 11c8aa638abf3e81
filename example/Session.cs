// The host's part: each player in its own AppDomain (its own statics, as on its own machine), the room server and the data/chat server in the host's, all on one clock.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataServerStub;
using UnityEngine;

// Lives in a player's AppDomain: starts the engine there, runs its frames and is the player's hands.
public class PlayerDomain : MarshalByRefObject
{
    public override object InitializeLifetimeService() { return null; }

    public void Start(RoomServer server, string name, string mode, string dataDir, int dataPort, int chatPort, int seed)
    {
        Debug.Prefix = "[" + name + "] ";
        Directory.CreateDirectory(dataDir);
        Application.persistentDataPath = dataDir;
        UnityEngine.Random.InitState(seed);
        PhotonNetwork.roomServer = server;
        Scenes.Register(mode, dataPort, chatPort);
        Engine.LoadLevel(0);
    }

    public void Frame(float dt) { Engine.Frame(dt); }
    // The round's state in the level that is loaded.
    public string State() { return LevelManager.instance != null ? LevelManager.instance.state.ToString() : CrocManager.singleton.state.ToString(); }
    public T Run<T>(Func<T> f) { return f(); }
    public T Run<A, T>(Func<A, T> f, A arg) { return f(arg); }
    public void Key(KeyCode key, bool down) { Input.SetKey(key, down); }
    public void Mouse(int button, bool down) { Input.SetMouseButton(button, down); }
    public void Click(string button) { GameObject.Find(button).GetComponent<UnityEngine.UI.Button>().OnSubmit(null); }

    // The player types a line into an input field and ends the edit with Enter.
    public void Type(string field, string text)
    {
        UnityEngine.UI.InputField input = GameObject.Find(field).GetComponent<UnityEngine.UI.InputField>();
        input.text = text;
        input.DeactivateInputField();
    }

    readonly Dictionary<string, string> shown = new Dictionary<string, string>();

    // What changed on the player's screen since the last call: the round's state, the UI texts, the last chat line.
    public string Changes()
    {
        Dictionary<string, string> now = new Dictionary<string, string>();
        foreach (string n in new[] { "roomName", "MSG", "Theme", "WinnerName", "NobodyText", "Leaver", "scoreFinal", "diamondFinal", "scoreText", "DiamondsText" })
            now[n] = ((UnityEngine.UI.Text)typeof(GameManager).GetField(n).GetValue(GameManager.singleton)).text;
        if (LevelManager.instance != null)
        {
            now["state"] = LevelManager.instance.state.ToString();
            now["winner"] = LevelManager.instance.WinnerText.text;
        }
        if (CrocManager.singleton != null) now["state"] = CrocManager.singleton.state.ToString();
        if (Chat.SystemChat != null) now["chat"] = Chat.SystemChat.Messages.text.TrimEnd('\n').Split('\n').Last();
        string changes = string.Join("; ", now.Where(c => c.Value != "" && (!shown.ContainsKey(c.Key) || shown[c.Key] != c.Value)).Select(c => c.Key + ": " + c.Value).ToArray());
        foreach (var c in now) shown[c.Key] = c.Value;
        return changes;
    }

    // Sets this frame's mouse movement so that the local player's head looks at the point (u, v) of the named canvas (0..1 across it).
    public void AimAt(string canvas, float u, float v)
    {
        Transform head = GameObject.FindGameObjectsWithTag("Player").Select(p => p.GetComponent<PhotonView>()).First(p => p.isMine).transform.GetChild(0);
        Player player = head.parent.GetComponent<Player>();
        Vector3 target = GameObject.Find(canvas).transform.TransformPoint(new Vector3(u - 0.5f, v - 0.5f, 0));
        Vector3 f = head.forward, g = (target - head.position).normalized;
        double yaw = Math.Atan2(g.x, g.z) - Math.Atan2(f.x, f.z), pitch = Math.Asin(-g.y) - Math.Asin(-f.y);
        Input.SetAxis("Mouse X", (float)(yaw * 180 / Math.PI) / player.sensitivity);
        Input.SetAxis("Mouse Y", -(float)(pitch * 180 / Math.PI) / player.sensitivity);
    }
}

public class Session : IDisposable
{
    public readonly RoomServer Room = new RoomServer();
    public readonly DataServer Data = new DataServer(0, 0, "admin");
    public readonly List<PlayerDomain> Players = new List<PlayerDomain>();
    readonly List<AppDomain> domains = new List<AppDomain>();

    public Session(string mode, int players, string dataDir)
    {
        Data.Start();
        for (int i = 1; i <= players; i++) Add(mode, dataDir, i);
    }

    void Add(string mode, string dataDir, int i)
    {
        AppDomain domain = AppDomain.CreateDomain("P" + i, null, AppDomain.CurrentDomain.SetupInformation);
        PlayerDomain p = (PlayerDomain)domain.CreateInstanceAndUnwrap(typeof(PlayerDomain).Assembly.FullName, typeof(PlayerDomain).FullName);
        p.Start(Room, "P" + i, mode, Path.Combine(dataDir, "P" + i), Data.DataPort, Data.ChatPort, i);
        domains.Add(domain);
        Players.Add(p);
    }

    // After each frame (the example prints what changed).
    public event Action Framed;

    // One frame: the room clock advances, then every player runs its frame.
    public void Frame(float dt = 0.1f)
    {
        Room.Advance(dt);
        foreach (PlayerDomain p in Players) p.Frame(dt);
        Framed?.Invoke();
    }

    public void Tap(PlayerDomain p, KeyCode key)
    {
        p.Key(key, true);
        Frame();
        p.Key(key, false);
        Frame();
    }

    // Each of the players drags from (u0, v0) to (u1, v1) on its canvas with a mouse button.
    public void Stroke(IEnumerable<PlayerDomain> who, Func<PlayerDomain, string> canvas, float u0, float v0, float u1, float v1, int steps = 10, int button = 0)
    {
        foreach (PlayerDomain p in who)
        {
            p.AimAt(canvas(p), u0, v0);
            p.Mouse(button, true);
        }
        Frame();
        for (int k = 0; k <= steps; k++)
        {
            foreach (PlayerDomain p in who) p.AimAt(canvas(p), u0 + (u1 - u0) * k / steps, v0 + (v1 - v0) * k / steps);
            Frame();
        }
        foreach (PlayerDomain p in who) p.Mouse(button, false);
        Frame();
    }

    public void ClickAt(PlayerDomain p, string canvas, float u = 0.5f, float v = 0.5f)
    {
        Stroke(new[] { p }, c => canvas, u, v, u, v, 1);
    }

    public void Run(float seconds, float dt = 0.1f)
    {
        for (int i = (int)Math.Round(seconds / dt); i > 0; i--) Frame(dt);
    }

    // Runs frames until the condition holds (the data server answers on other threads, so this waits in real time too).
    public bool Until(Func<bool> condition, float dt = 0.1f, int maxFrames = 600)
    {
        for (int i = 0; i < maxFrames; i++)
        {
            if (condition()) return true;
            Frame(dt);
            System.Threading.Thread.Sleep(5);
        }
        return condition();
    }

    public void Dispose()
    {
        foreach (AppDomain d in domains) AppDomain.Unload(d);
        Data.Stop();
    }
}
