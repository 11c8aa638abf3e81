// The host's part: the game's scenes and its "Player1" prefab, built in code as the engine would load them from the project (art is blank, sounds are empty clips).
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// Canvas() puts every canvas on this layer, and both drawers get lmask 1 &lt;&lt; 8 = 256
    /// built from it, so their mask and the canvases stay in step when the value changes.
    /// </summary>
    public const int CanvasLayer = 8;
    public const int CanvasSize = 128;

    /// <summary>
    /// The parent is set with worldPositionStays false, so the new object keeps its local position
    /// at the parent's origin. The active flag is applied last, so callers can make hidden objects
    /// that already sit in the hierarchy.
    /// </summary>
    static GameObject Obj(string name, Transform parent = null, bool active = true)
    {
        GameObject go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// Adds one component of type T to a fresh object and returns the component; callers reach the
    /// object through its gameObject or transform.
    /// </summary>
    static T Comp<T>(string name, Transform parent = null, bool active = true) where T : Component, new()
    {
        return Obj(name, parent, active).AddComponent<T>();
    }

    /// <summary>
    /// Gives an unparented marker at a world position, turned about Y by yaw degrees; for example,
    /// Place("Spawn2", (6,0,0)) marks a spot with no rotation.
    /// </summary>
    static Transform Place(string name, Vector3 position, float yaw = 0)
    {
        Transform t = Obj(name).transform;
        t.position = position;
        t.rotation = Quaternion.Euler(0, yaw, 0);
        return t;
    }

    // A canvas the players paint on or vote at: a quad facing -Z, tagged "Plane" on the canvas layer.
    static GameObject Canvas(string name, Vector3 position, float width, float height, bool active = true)
    {
        GameObject go = Obj(name, null, active);
        go.transform.position = position;
        go.transform.localScale = new Vector3(width, height, 1);
        go.tag = "Plane";
        go.layer = CanvasLayer;
        go.AddComponent<MeshCollider>();
        go.AddComponent<MeshRenderer>();
        return go;
    }

    /// <summary>
    /// The child's name is what PlayerDomain.Click and Program look up (for example "Play",
    /// "Login", "Word2"), so renaming a button breaks those lookups.
    /// </summary>
    static void Button(string name, Transform parent, UnityEngine.Events.UnityAction onClick)
    {
        Comp<Button>(name, parent).onClick.AddListener(onClick);
    }

    /// <summary>
    /// Each slot gets its own empty clip, so no two sound fields share one object.
    /// </summary>
    static AudioClip[] Clips(int n) { return Enumerable.Range(0, n).Select(i => new AudioClip()).ToArray(); }

    public static void Register(string mode, int dataPort, int chatPort)
    {
        // Scene 1 is CrocLevel only for "croc"; every other mode gets PainterLevel. The cast is
        // needed because two method groups in a conditional have no common type on their own.
        Engine.AddScene(0, "Menu", () => { Managers(dataPort, chatPort); MenuWidgets(); });
        Engine.AddScene(1, "Level", mode == "croc" ? (System.Action)CrocLevel : PainterLevel);
        Engine.AddScene(2, "Local", LocalScene);
        // The managers of the menu are kept across scene loads, so the menu comes back with its widgets only.
        Engine.AddScene(3, "AfterGame", MenuWidgets);
        // The builder method is stored here rather than a built object.
        PhotonNetwork.prefabs["Player1"] = PlayerPrefab;
    }

    // GameManager with its UI (one object for each of its UI fields, named as the field), and the other kept managers.
    static void Managers(int dataPort, int chatPort)
    {
        GameObject root = Obj("GameManager");
        Transform ui = root.transform;
        GameManager gm = root.AddComponent<GameManager>();
        gm.dataPort = dataPort;
        gm.chatPort = chatPort;
        // Walks GameManager's public fields. Each GameObject field gets a child named after the
        // field, and only MenuPanel starts active. Each Text, Toggle and InputField field gets a
        // child holding that component; fields of other types are set below. PlayerDomain.Changes
        // reads Text fields such as "MSG" and "Theme" by these names, and Type finds "loginName"
        // the same way.
        foreach (FieldInfo f in typeof(GameManager).GetFields())
        {
            if (f.FieldType == typeof(GameObject)) f.SetValue(gm, Obj(f.Name, ui, f.Name == "MenuPanel"));
            else if (f.FieldType == typeof(Text)) f.SetValue(gm, Comp<Text>(f.Name, ui));
            else if (f.FieldType == typeof(Toggle)) f.SetValue(gm, Comp<Toggle>(f.Name, ui));
            else if (f.FieldType == typeof(InputField)) f.SetValue(gm, Comp<InputField>(f.Name, ui));
        }
        // Sixteen help objects, all created hidden.
        gm.helpIvent = Enumerable.Range(0, 16).Select(i => Obj("Help" + i, ui, false)).ToArray();
        gm.PingView = Comp<Image>("PingView", ui);
        gm.pingState = new[] { new Sprite { name = "good" }, new Sprite { name = "fair" }, new Sprite { name = "poor" } };
        // BTS and EscButton are GameObject fields created by the loop above, so these lines must
        // come after it or they would hit null fields.
        gm.BTS.AddComponent<Button>().onClick.AddListener(gm.BTStart);
        gm.EscButton.AddComponent<Button>().onClick.AddListener(() => gm.EscWindowPanel.SetActive(true));
        Transform menu = gm.MenuPanel.transform;
        Button("Play", menu, () => gm.Play(true));
        Button("PlayPrivate", menu, () => gm.Play(false));
        Button("Login", menu, gm.Login);
        // The name "Local" matches the scene registered at index 2.
        Button("DrawOffline", menu, () => Application.LoadLevel("Local"));
        // PanelSelectThm starts inactive from the loop; Program waits for it to become active
        // before clicking a word.
        Transform words = gm.PanelSelectThm.transform;
        Button("Word1", words, gm.BTCROCSelect1);
        Button("Word2", words, gm.BTCROCSelect2);
        Button("Word3", words, gm.BTCROCSelect3);
        gm.network = Comp<NetworkManager>("NetworkManager");
        Comp<AudioManager>("AudioManager");
        MusicManager music = Comp<MusicManager>("MusicManager");
        // The menu theme gets two clips and the main theme three.
        music.menuTheme = Clips(2);
        music.mainTheme = Clips(3);
        music.endRoundTheme = new AudioClip();
    }

    static void MenuWidgets()
    {
        // This runs for both scene 0 and scene 3, so these widgets are rebuilt each time the menu
        // loads.
        Comp<FPS>("FPS");
        MenuMeshPlayer look = Comp<MenuMeshPlayer>("MenuPlayer");
        look.capList = Enumerable.Range(0, 3).Select(i => Obj("Cap" + i, look.transform, false)).ToArray();
        look.hairList = Enumerable.Range(0, 3).Select(i => Obj("Hair" + i, look.transform, false)).ToArray();
        look.glassesList = Enumerable.Range(0, 3).Select(i => Obj("Glasses" + i, look.transform, false)).ToArray();
        look.skinList = new[] { new Texture2D(4, 4) { name = "skin0" }, new Texture2D(4, 4) { name = "skin1" } };
        look.skin = Comp<SkinnedMeshRenderer>("Skin", look.transform);
        ColorizeSelectPanel tabs = Comp<ColorizeSelectPanel>("ColorizeSelectPanel");
        tabs.panel1 = Obj("Panel1", tabs.transform);
        // Only panel1 starts visible; the two tab images get buttons wired to set1 and set2.
        tabs.panel2 = Obj("Panel2", tabs.transform, false);
        tabs.bt1 = Comp<Image>("Tab1", tabs.transform);
        tabs.bt2 = Comp<Image>("Tab2", tabs.transform);
        tabs.bt1.gameObject.AddComponent<Button>().onClick.AddListener(tabs.set1);
        tabs.bt2.gameObject.AddComponent<Button>().onClick.AddListener(tabs.set2);
        tabs.selected1 = Color.green;
        tabs.unselecte2 = Color.white;
        Comp<Text>("Title").gameObject.AddComponent<UGUILocalizeM2H>().key = "MENU";
    }

    /// <summary>
    /// Fixed view IDs are used: 1 for the level's manager and 2 for the chat. Every player's domain
    /// builds the same IDs for the same scene objects.
    /// </summary>
    static void SceneView(GameObject go, int viewID)
    {
        go.AddComponent<PhotonView>().viewID = viewID;
    }

    static void AddChat()
    {
        Chat chat = Comp<Chat>("Chat");
        SceneView(chat.gameObject, 2);
        // PlayerDomain.Changes reports the last line of this text as the chat.
        chat.Messages = Comp<Text>("Messages", chat.transform);
    }

    // Twelve places in the lobby and twelve canvases, each with its place 2 units in front of it.
    static void PainterLevel()
    {
        LevelManager lm = Comp<LevelManager>("LevelManager");
        SceneView(lm.gameObject, 1);
        AddChat();
        lm.skyColors = new[] { Color.blue, Color.white };
        // The lobby places run from x = -5.5 (i = 0) to 5.5 (i = 11) at z = 20. The spawns are at
        // x = 0, 3, … 33, and each canvas shares its spawn's x at z = 2.
        lm.spawnToLobby = Enumerable.Range(0, 12).Select(i => Place("Lobby" + i, new Vector3(i - 5.5f, 0, 20))).ToArray();
        lm.spawnToGame = Enumerable.Range(0, 12).Select(i => Place("Spawn" + i, new Vector3(i * 3, 0, 0))).ToArray();
        // The canvases are indexed like the spawns; Program's MyCanvas names "Plane" plus the
        // player's spawn property, so that spawn picks the canvas.
        lm.Planes = Enumerable.Range(0, 12).Select(i => Canvas("Plane" + i, new Vector3(i * 3, 0, 2), 2, 2, false)).ToArray();
        lm.PlanesTexture = lm.Planes.Select(p => p.GetComponent<MeshRenderer>()).ToArray();
        lm.TextPlanes = Enumerable.Range(0, 12).Select(i => Comp<Text>("PlaneName" + i)).ToArray();
        // The four voting canvases sit at x = -3.75, -1.25, 1.25 and 3.75 at z = 24, all hidden.
        // Program clicks them as "LobbyPlane" plus an index and compares each one's VoitPlane id
        // with player IDs.
        lm.LobbyPlanes = Enumerable.Range(0, 4).Select(i => Canvas("LobbyPlane" + i, new Vector3((i - 1.5f) * 2.5f, 0, 24), 2, 2, false)).ToArray();
        foreach (GameObject p in lm.LobbyPlanes) p.AddComponent<VoitPlane>();
        lm.LobbyPlanesText = Enumerable.Range(0, 4).Select(i => Comp<Text>("LobbyPlaneName" + i)).ToArray();
        lm.Lobby4Planes = Obj("Lobby4Planes");
        lm.WinnerPanel = Obj("WinnerPanel", null, false);
        lm.WinnerPlane = Obj("WinnerPlane", lm.WinnerPanel.transform);
        lm.WinnerPlane.AddComponent<MeshRenderer>();
        lm.WinnerPlane.AddComponent<VoitPlane>();
        lm.WinnerText = Comp<Text>("WinnerText", lm.WinnerPanel.transform);
        lm.WinnerLOGO = Comp<Text>("WinnerLOGO", lm.WinnerPanel.transform);
        lm.Disconnected = new Texture2D(1, 1);
        AudioClip[] fx = Clips(7);
        lm.fxStart = fx[0]; lm.fxEnd = fx[1]; lm.EndSeconds = fx[2]; lm.EndRing = fx[3]; lm.fxWinner = fx[4]; lm.fxCoin = fx[5]; lm.fxDoor = fx[6];
    }

    // One canvas for the master, seen from twelve places.
    static void CrocLevel()
    {
        CrocManager cm = Comp<CrocManager>("CrocManager");
        SceneView(cm.gameObject, 1);
        AddChat();
        cm.skyColors = new[] { Color.blue, Color.white };
        cm.croc = new Texture2D(8, 8) { name = "croc" };
        // The croc spawns run from x = -5.5 to 5.5 at z = 0, facing the single 6×6 canvas at z =
        // 6, which starts active.
        cm.spawnPos = Enumerable.Range(0, 12).Select(i => Place("Spawn" + i, new Vector3(i - 5.5f, 0, 0))).ToArray();
        cm.Plane = Canvas("CrocPlane", new Vector3(0, 0, 6), 6, 6);
        cm.LIKEPANEL = Obj("LIKEPANEL");
        cm.PlaneName = Comp<Text>("PlaneName");
        AudioClip[] fx = Clips(4);
        cm.EndSeconds = fx[0]; cm.EndRing = fx[1]; cm.fxWinner = fx[2]; cm.fxEnd = fx[3];
    }

    // The hand, its eight tool objects (0 the empty hand, then one a brush) and the two animators.
    static void Tools(Transform head, Transform body, out GameObject hand, out Animator handAnim, out GameObject[] tools, out Animator bodyAnim)
    {
        hand = Obj("Hand", head);
        handAnim = hand.AddComponent<Animator>();
        Transform h = hand.transform;
        // Only Tool0, the empty hand, starts active.
        tools = Enumerable.Range(0, 8).Select(i => Obj("Tool" + i, h, i == 0)).ToArray();
        bodyAnim = Comp<Animator>("Body", body);
    }

    /// <summary>
    /// Each call builds a fresh player. Head is the first child created, ahead of Body and Coin,
    /// and PlayerDomain.AimAt takes GetChild(0) as the head, so this creation order matters.
    /// </summary>
    static GameObject PlayerPrefab()
    {
        GameObject root = Obj("Player1");
        root.tag = "Player";
        Player player = root.AddComponent<Player>();
        Draw draw = root.AddComponent<Draw>();
        draw.pview = root.AddComponent<PhotonView>();
        Transform head = Obj("Head", root.transform).transform;
        draw.DrawCam = head.gameObject.AddComponent<Camera>();
        Tools(head, root.transform, out draw.Hand, out draw.anim_hand, out draw.Tool_Objects, out draw.animBody);
        draw.moneta = Obj("Coin", root.transform, false);
        draw.p = player;
        draw.lmask = 1 << CanvasLayer;
        draw.sizeX = draw.sizeY = CanvasSize;
        draw.canPaint = true;
        draw.Tool_Size = 2;
        draw.color = Color.black;
        // Both lists start empty; for DrawLocal, Program prints savedTextures.Count as the undo
        // history.
        draw.Points = new List<Draw.PointClass>();
        draw.savedTextures = new List<Texture2D>();
        AudioClip[] fx = Clips(3);
        draw.fxFill = fx[0]; draw.fxBomb = fx[1]; draw.fxUndoRedo = fx[2];
        player.draw = draw;
        return root;
    }

    // Offline drawing: the player's body and head turn with the mouse, DrawLocal paints on its own canvas.
    static void LocalScene()
    {
        GameObject body = Obj("Player");
        body.tag = "Player";
        Player player = body.AddComponent<Player>();
        // The view gets the local player's ID as owner; AimAt looks for the Player-tagged view
        // that isMine, and Head again comes first as child 0.
        body.AddComponent<PhotonView>().ownerId = PhotonNetwork.player.ID;
        Transform head = Obj("Head", body.transform).transform;
        DrawLocal d = Comp<DrawLocal>("DrawLocal");
        d.p = player;
        d.DrawCam = head.gameObject.AddComponent<Camera>();
        // Program's Local strokes target this canvas by the name "Canvas".
        d.Plane = Canvas("Canvas", new Vector3(0, 0, 2), 2, 2);
        Tools(head, body.transform, out d.Hand, out d.anim_hand, out d.Tool_Objects, out d.animBody);
        d.moneta = Obj("Coin", body.transform, false);
        d.lmask = 1 << CanvasLayer;
        d.sizeX = d.sizeY = CanvasSize;
        d.canPaint = true;
        d.Tool_Size = 2;
        d.color = Color.black;
        d.Points = new List<DrawLocal.PointClass>();
        d.savedTextures = new List<Texture2D>();
        AudioClip[] fx = Clips(3);
        d.fxFill = fx[0]; d.fxBomb = fx[1]; d.fxUndoRedo = fx[2];
    }
}
