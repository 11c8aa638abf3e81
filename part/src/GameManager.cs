/*
 * Controls the persistent menus and game UI and links them to the data server, the chat server and
 * the level in play. Requests go out through dataSender, and their replies come back as callbacks
 * that Update runs each frame through Deliver, so every handler runs on the main thread. Login
 * comes first: it sets userId, opens the chat client and lets the score, picture and friend calls
 * through.
 */
using dataCenter;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    public static GameManager singleton;

    public GameObject MenuPanel, GamePanel, OptionsPanel, conStatus, BTS, ServerBTChangeTHM, roomInfo, Timer, IventPanel, ThmPanel,
        PanelSelectThm, CrocChat, painterChat, PanelNobody, PanelWinner, PanelLeave, MinPlayerInfoPanel, ClearPanel, ColorPanel,
        EscButton, EscWindowPanel, FriendList, RIList, DiamondFinalPanel, ScoreFinalPanel, LikeButtons;
    public GameObject[] helpIvent;
    public Text MSG, TimerText, roomName, roomPlayersHeader, Theme, diamondFinal, scoreFinal, scoreText, DiamondsText, DiamondsTextM,
        BtSelect1, BtSelect2, BtSelect3, selectTheTHM, NobodyText, WinnerName, Leaver, FriendListText, RIListText;
    public Toggle gVisible, cVisible;
    public Image PingView;
    public Sprite[] pingState;
    public InputField KeyBoardChat, loginName, loginPassword;
    public NetworkManager network;

    public MenuMeshPlayer mPlayerMenu;
    public int capIndex, hairIndex, glassesIndex, skinIndex;

    public bool isConnecting;
    public bool logined;
    public int myLikes;
    public string srN;

    // The game's data and chat servers.
    public string serverHost = "127.0.0.1";
    public int dataPort = 7001, chatPort = 7002;
    dataSender sender;
    chatClient chat;
    string userId = "0";

    void Awake()
    {
        singleton = this;
        DontDestroyOnLoad(gameObject);
        sender = new dataSender(serverHost, dataPort);
    }

    void Update()
    {
        Deliver(sender);
    }

    // Hands each finished request to the handler of its state, on the main thread. A success is handed on once its
    // reply is in, since the polling thread sets the state first.
    public static void Deliver(dataSender requests)
    {
        // ToList copies the matches first, so a handler may add requests without breaking the
        // loop.
        foreach (dataSender.pendingRequest entry in requests.pendingRequests.Where(x => x.state == (int)dataSender.requestState.failure || x.state == (int)dataSender.requestState.success && x.result != "").ToList())
        {
            // The handler is the one registered for the entry's state, e.g. a failed request gets
            // its failure handler.
            entry.handlers.First(h => h.Key == entry.state).Value(entry.result);
        }
    }

    public void ChangeTo(GameObject panel)
    {
        // Exactly one of the three panels stays active, and any other panel passed turns all three
        // off.
        MenuPanel.SetActive(panel == MenuPanel);
        GamePanel.SetActive(panel == GamePanel);
        OptionsPanel.SetActive(panel == OptionsPanel);
    }

    // Play: automatic start with four players in the room, or the master starts it.
    public void Play(bool autoStart)
    {
        isConnecting = autoStart;
        if (!logined)
        {
            // Random.Range with ints excludes the top value, so guests get 1000 to 9999, e.g.
            // "Guest4821".
            PhotonNetwork.player.NickName = "Guest" + Random.Range(1000, 10000);
        }
        conStatus.SetActive(true);
        // SendMessage calls a method named Connect on the components of the network object.
        network.SendMessage("Connect");
    }

    public void Login()
    {
        // userId is still "0" on a first login, and a failure only shows the localized error.
        sender.login(userId, loginName.text, loginPassword.text, Application.version, OnLogin, error => MSG.text = Language.Get("LOGINFAIL"));
    }

    void OnLogin(string result)
    {
        // The reply is split on ';'. Field 0 is the user ID used by later calls, field 1 the
        // nickname, and field 2 goes to the chat client.
        string[] user = result.Split(';');
        userId = user[0];
        logined = true;
        MSG.text = string.Empty;
        PhotonNetwork.player.NickName = user[1];
        sender.getUserData(userId, data =>
        {
            string[] fields = data.Split(';');
            // Fields 3 and 4 of the user data fill both diamond texts and the like count.
            DiamondsText.text = DiamondsTextM.text = fields[3];
            myLikes = int.Parse(fields[4]);
        });
        chat = new chatClient(serverHost, chatPort, userId, user[2]);
    }

    public void SavePics(string img64, string theme, string date, int likes)
    {
        if (logined)
        {
            sender.uploadPic(img64, theme, srN, date, likes);
        }
    }

    public void SaveMyScore(int diamonds, int likes)
    {
        if (logined)
        {
            // The reply holds the totals after the change, e.g. "120;8" shows 120 diamonds and
            // sets myLikes to 8.
            sender.setUserData(diamonds, likes, totals =>
            {
                string[] t = totals.Split(';');
                DiamondsText.text = DiamondsTextM.text = t[0];
                myLikes = int.Parse(t[1]);
            });
        }
    }

    public void UpdateFriendList(bool overwrite)
    {
        if (logined)
        {
            // Each entry is "id,name" and only the names are kept, e.g. "5,Red;9,Blue" shows Red
            // and Blue on two lines. The second handler empties the list.
            sender.getFriends(userId, list => FriendListText.text = string.Join("\n", list.Split(';').Select(f => f.Split(',')[1]).ToArray()),
                none => FriendListText.text = string.Empty, overwrite);
        }
    }

    public void sendMyStatus(string status)
    {
        if (chat != null)
        {
            chat.sendServerText(userId, serverMessages.changeStatus, status);
        }
    }

    public Player LocalPlayer()
    {
        // The level manager wins when it exists, and otherwise the croc manager's player is used.
        return LevelManager.instance != null ? LevelManager.instance.localPlayer : CrocManager.singleton.localPlayer;
    }

    // Tool objects: 0 is the empty hand, then one for each brush from the pen on.
    void SetBrush(BrushType type)
    {
        LocalPlayer().draw.Type = type;
        // Both the brush type and the tool object change, with the object index shifted by one
        // past the empty hand.
        LocalPlayer().draw.SetTool((int)type + 1);
    }

    public void Ipen() { SetBrush(BrushType.Pen); }
    public void Ieraser() { SetBrush(BrushType.Eraser); }
    public void Ispray() { SetBrush(BrushType.Spray); }
    public void Ifill() { SetBrush(BrushType.Fill); }
    public void Ibox() { SetBrush(BrushType.Box); }
    public void Icircle() { SetBrush(BrushType.Circle); }
    public void Iline() { SetBrush(BrushType.Line); }
    public void Icolor() { ColorPanel.SetActive(true); }
    public void CloseColorPanel() { ColorPanel.SetActive(false); }
    public void Ibomb() { ClearPanel.SetActive(true); }

    /// <summary>
    /// Sizes stay within 1 to 10, e.g. 10 plus one stays 10 and 1 minus one stays 1.
    /// </summary>
    public void wheelUp() { LocalPlayer().draw.SetToolSize(Mathf.Clamp(LocalPlayer().draw.Tool_Size + 1, 1, 10)); }
    public void wheelDown() { LocalPlayer().draw.SetToolSize(Mathf.Clamp(LocalPlayer().draw.Tool_Size - 1, 1, 10)); }

    // The master's start button.
    public void BTStart()
    {
        if (LevelManager.instance != null)
        {
            // The start goes to the level manager when it is loaded, and otherwise to the croc
            // manager.
            LevelManager.instance.HSTRT();
        }
        else
        {
            CrocManager.singleton.HSTRT();
        }
    }

    public void BTOpenR()
    {
        RIListText.text = string.Join("\n", PhotonNetwork.playerList.Select(p => p.NickName + " " + p.CustomProperties["score"]).ToArray());
        RIList.SetActive(true);
    }

    public void BTCloseR() { RIList.SetActive(false); }
    public void BTOpenFriendList() { FriendList.SetActive(true); }
    public void BTCloseFriendList() { FriendList.SetActive(false); }

    public void BTCROCSelect1() { SelectWord(0, BtSelect1); }
    public void BTCROCSelect2() { SelectWord(1, BtSelect2); }
    public void BTCROCSelect3() { SelectWord(2, BtSelect3); }

    // The croc master's word: one of the three offered from RandomWords on.
    void SelectWord(int offset, Text button)
    {
        // The three buttons map to RandomWords plus 0, 1 or 2, e.g. with RandomWords 40 the third
        // button syncs word 42.
        CrocManager.singleton.syncWord(CrocManager.singleton.RandomWords + offset);
        Theme.text = button.text;
        PanelSelectThm.SetActive(false);
        ThmPanel.SetActive(true);
        // Once the word is chosen, the cursor is locked and hidden, which hands the mouse to the
        // player's view.
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }
}
