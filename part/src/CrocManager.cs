/*
 * Runs one player's side of a networked draw-and-guess room built on Photon. It spawns the local
 * player, drives a four-state cycle (START, COUNTDOWN, ROUND, FINISHED) from Update, and shows the
 * matching GameManager panels. State changes and phase end times travel through buffered SetState
 * RPCs, mostly sent by the master client, and every client compares PhotonNetwork.time with the
 * shared startTimeRound to run its timer. The master client picks the word and draws it, then
 * hands the master role to another player when the round ends, so the drawer rotates. Flags such
 * as Selected, makingMast and Finish make each state's setup run once per cycle, and Wins or a
 * master switch resets them.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using ExitGames.Client.Photon;
using System;
using UnityEngine;
using UnityEngine.UI;


public class CrocManager : Photon.MonoBehaviour {

    /// <summary>
    /// Set by the first instance in Start; any later instance destroys its own GameObject.
    /// </summary>
    public static CrocManager singleton;
    public Color[] skyColors;
    public Texture2D croc;
    public Transform[] spawnPos;
    public Player localPlayer;
    public GameObject Plane,LIKEPANEL;
    public Text PlaneName;
    public bool PCChat;
    //TIMER
    private bool wantJoinStatus=true;
    private Text gTimer;
    /// <summary>
    /// Round length in seconds (300 = 5:00), added to PhotonNetwork.time when the master moves the
    /// room into ROUND.
    /// </summary>
    private float TimeRound=300;
    /// <summary>
    /// Network time at which the current COUNTDOWN, ROUND or FINISHED phase ends; written by
    /// SetState and compared with PhotonNetwork.time every frame.
    /// </summary>
    private double startTimeRound;
    public AudioClip EndSeconds, EndRing, fxWinner, fxEnd;
    //game
    public CState state;
    /// <summary>
    /// Next displayed second that triggers an end-of-time sound in FormatTime; it counts 9 down to
    /// 0, then -1, and Wins sets it to -2 to keep the FINISHED timer silent.
    /// </summary>
    private int DiapEnd=9;
    /// <summary>
    /// While true, the START setup block in Update is skipped; it is true for the first 2.5 s after
    /// Start and after that block runs, and Wins or a master switch clears it.
    /// </summary>
    private bool Selected;
    /// <summary>
    /// Set 5 s after the master picks the words (wellStart); only then may an auto-started room
    /// move to COUNTDOWN.
    /// </summary>
    private bool wantStart;
    /// <summary>
    /// Countdown length in seconds used when a round starts automatically; cast to int where it is
    /// used.
    /// </summary>
    private ObscuredInt starterT1 = 15;
    public int RandomWords;
    /// <summary>
    /// Guards the one-time ROUND setup, as Finish does for FINISHED.
    /// </summary>
    private bool makingMast;
    private bool Finish;
    private string rPrivate;
    /// <summary>
    /// When true, the master's start button and visibility toggle are left out, and rounds start
    /// once enough players are present.
    /// </summary>
    private bool autoStart;
    /// <summary>
    /// Set by Wins and cleared by the next START setup; while it is true, OnMasterClientSwitched
    /// ignores master changes, such as the handoff made at round end.
    /// </summary>
    private bool wins;
    public bool showScore;
    private bool adsShow;


    /// <summary>
    /// Only the first manager is kept. It hides every round panel, starts the ping display every 3
    /// s and spawns the player. Selected stays true for 2.5 s until onSets clears it, so Update
    /// holds back the START setup until then.
    /// </summary>
    void Start ()
    {
        if (singleton == null)
        {
            singleton = this;
            GameManager.singleton.UpdateFriendList(true);
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
            // autoStart starts as GameManager's isConnecting value; when false, the master starts
            // the first round by hand.
            autoStart = GameManager.singleton.isConnecting;
            //UI set
            GameManager.singleton.ChangeTo(GameManager.singleton.GamePanel);
            GameManager.singleton.conStatus.SetActive(false);
            GameManager.singleton.roomPlayersHeader.text = Language.Get("TPL") + " " + PhotonNetwork.playerList.Length.ToString() + "/12";
            GameManager.singleton.MinPlayerInfoPanel.gameObject.SetActive(false);
            GameManager.singleton.ThmPanel.SetActive(false);
            GameManager.singleton.gVisible.gameObject.SetActive(false);
            GameManager.singleton.PanelNobody.SetActive(false);
            GameManager.singleton.PanelWinner.SetActive(false);
            LIKEPANEL.SetActive(false);
            GameManager.singleton.IventPanel.gameObject.SetActive(false);
            GameManager.singleton.Timer.SetActive(false);
            GameManager.singleton.CrocChat.SetActive(false);
            GameManager.singleton.roomInfo.gameObject.SetActive(true);
            GameManager.singleton.PanelSelectThm.SetActive(false);
            gTimer = GameManager.singleton.TimerText;
            // Shows the room name with its public or private label and fills rPrivate, which the
            // player join and leave handlers reuse.
            PUB();
            //pingping
            InvokeRepeating("Ping", 1, 3);
            Plane.GetComponent<MeshRenderer>().material.mainTexture = croc;
            Selected = true;
            Invoke("onSets", 2.5f);
            Spawner();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void OnDisable()
    {CancelInvoke();}

    /// <summary>
    /// Picks a random spawn point (the int Random.Range excludes its upper bound, so any index from
    /// 0 to Length-1) and creates the networked player. It keeps the Player component, because the
    /// rest of the manager works through localPlayer.draw.
    /// </summary>
    protected void Spawner()
    {
        Transform t = spawnPos[UnityEngine.Random.Range(0, spawnPos.Length)];
        GameObject playerObj = PhotonNetwork.Instantiate("Player1", t.position, t.rotation, 0);
        localPlayer = playerObj.GetComponent<Player>();
        localPlayer.typeGame = 1;
        AudioManager.instance.playerT = localPlayer.transform.GetChild(0).transform;
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        localPlayer.draw.moneta.gameObject.SetActive(false);
    }

    private void ColorSky()
    {localPlayer.GetComponentInChildren<Camera>().backgroundColor = skyColors[UnityEngine.Random.Range(0, skyColors.Length)];}

    private void onSets()
    {Selected = false;}

    /// <summary>
    /// Fills the three choice buttons with consecutive word keys. If Random.Range returns 10 (range
    /// 1 to 536, upper bound excluded), the buttons show CR10, CR11 and CR12. It then opens the
    /// choice panel and frees the cursor so the master can click.
    /// </summary>
    private void TakeRandomWords()
    {
        RandomWords = UnityEngine.Random.Range(1, 537);
        int s1 = RandomWords + 1;
        int s2 = RandomWords + 2;
        GameManager.singleton.BtSelect1.text = Language.Get("CR" + RandomWords.ToString(), "CRC");
        GameManager.singleton.BtSelect2.text = Language.Get("CR" + s1.ToString(), "CRC");
        GameManager.singleton.BtSelect3.text = Language.Get("CR" + s2.ToString(), "CRC");
        GameManager.singleton.selectTheTHM.text = Language.Get("CROCTHM");
        GameManager.singleton.PanelSelectThm.SetActive(true);
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }
    
    void Update ()
    {
        switch (state)
        {
            case CState.START:
                // Sends the room's cloud region and name as "region&name" once per START; FINISHED
                // sets the flag again.
                if (wantJoinStatus)
                {
                    int sRegion = (int)PhotonNetwork.networkingPeer.CloudRegion;
                    string sName = PhotonNetwork.room.Name;
                    GameManager.singleton.sendMyStatus(sRegion.ToString() + "&" + sName);
                    wantJoinStatus = false;
                }
                if (!Selected)
                {
                    //score
                    if(showScore)
                    {
                        // Reports this round's guess points. A positive value gets a "+" prefix,
                        // and more than 9 points adds one diamond to the saved count and plays the
                        // winner sound.
                        int s = Chat.SystemChat.localCrocPoints;
                        GameManager.singleton.SaveMyScore(0, s);
                        GameManager.singleton.ScoreFinalPanel.gameObject.SetActive(true);
                        if (s > 0){GameManager.singleton.scoreFinal.text = "+" + s.ToString();}
                        else {GameManager.singleton.scoreFinal.text = s.ToString();}
                        if (s > 9)
                        {
                            int diamonds = ZPlayerPrefs.GetInt("diamond", 0, true);
                            diamonds++;
                            //text
                            GameManager.singleton.DiamondsText.text = diamonds.ToString();
                            GameManager.singleton.DiamondsTextM.text = diamonds.ToString();
                            //save
                            ZPlayerPrefs.SetInt("diamond", diamonds);
                            GameManager.singleton.DiamondFinalPanel.gameObject.SetActive(true);
                            AudioManager.instance.PlaySound2D(fxWinner);
                        }
                        else
                         {AudioManager.instance.PlaySound2D(fxEnd);}                         
                        // The published score is the stored likes plus this round's points. The
                        // round counter is then zeroed so the next round starts from 0.
                        int finalScore = GameManager.singleton.myLikes + s;
                            Hashtable t = new Hashtable
                            {{"score", finalScore}};
                        // Stored as the player's "score" custom property, which Photon shares with
                        // the other clients in the room.
                        PhotonNetwork.player.SetCustomProperties(t);
                        Chat.SystemChat.localCrocPoints = 0;
                        showScore = false;
                    }
                    else{}
                    // Resets the end-of-round state: countdown sounds start again from 9, the
                    // plane gets the default texture back, and all round panels are hidden.
                    wins = false;
                    DiapEnd = 9;
                    Plane.GetComponent<MeshRenderer>().material.mainTexture = croc;
                    LIKEPANEL.SetActive(false);
                    localPlayer.draw.Bomb(false);
                    GameManager.singleton.PanelNobody.SetActive(false);
                    GameManager.singleton.PanelWinner.SetActive(false);
                    GameManager.singleton.ThmPanel.SetActive(false);
                    GameManager.singleton.IventPanel.gameObject.SetActive(false);
                    GameManager.singleton.Timer.SetActive(false);
                    GameManager.singleton.CrocChat.SetActive(false);
                    GameManager.singleton.roomInfo.gameObject.SetActive(true);
                    GameManager.singleton.LikeButtons.SetActive(false);
                    Debug.Log("start");
                    // The master client becomes the drawer. It picks the words and sends its
                    // nickname for the plane to everyone, buffered so later joiners get it too,
                    // and wellStart runs 5 s later. The visibility toggle is offered only while
                    // autoStart is off.
                    if (PhotonNetwork.isMasterClient && photonView.isMine)
                    {
                        TakeRandomWords();
                        Debug.Log("SendName");
                        photonView.RPC("STC", PhotonTargets.AllBuffered, PhotonNetwork.player.NickName);
                        GameManager.singleton.painterChat.SetActive(false);
                        GameManager.singleton.Theme.color = Color.green;
                        if (autoStart){
                            GameManager.singleton.gVisible.gameObject.SetActive(false);
                        }
                        else
                        {GameManager.singleton.gVisible.gameObject.SetActive(true);}
                        Invoke("wellStart",5);
                    }
                    else
                    {
                        // Every other client gets the voting brush with tool 0 instead of drawing.
                        localPlayer.draw.Bomb(false);
                        localPlayer.draw.Type = BrushType.Voiting;
                        localPlayer.draw.SetTool(0);
                        GameManager.singleton.gVisible.gameObject.SetActive(false);
                    }
                    Selected = true;
                }
                // With fewer than 4 players, the minimum-players panel shows, and in manual mode
                // the master's start button (BTS) is hidden.
                if (PhotonNetwork.playerList.Length < 4)
                {
                    GameManager.singleton.MSG.text = string.Empty;
                    GameManager.singleton.MinPlayerInfoPanel.gameObject.SetActive(true);
                    if (!autoStart)
                    {
                        if (PhotonNetwork.isMasterClient)
                        {
                            if (photonView.isMine)
                            {
                                if (GameManager.singleton.BTS.activeSelf)
                                {GameManager.singleton.BTS.SetActive(false);}
                            }
                        }
                    }
                }
                else
                {
                    // With 4 or more players, the manual start button appears for the master, and
                    // other clients see the waiting message.
                    GameManager.singleton.MinPlayerInfoPanel.gameObject.SetActive(false);
                    if (PhotonNetwork.isMasterClient && photonView.isMine)
                    {
                        if(!autoStart && !GameManager.singleton.BTS.activeSelf)
                        {GameManager.singleton.BTS.SetActive(true);}
                    }
                    else { GameManager.singleton.MSG.text = Language.Get("WAITST"); }
                }
                // Auto mode: once wantStart is set and more than 3 players are present, the master
                // broadcasts COUNTDOWN ending starterT1 (15) seconds from now. This is checked
                // every frame while the state is still START.
                if (autoStart)
                {
                    if (PhotonNetwork.isMasterClient)
                    {
                        if (photonView.isMine)
                        {
                            if (wantStart)
                            {
                                if (PhotonNetwork.playerList.Length > 3)
                                {
                                    photonView.RPC("SetState", PhotonTargets.AllBuffered, (int)CState.COUNTDOWN, (float)PhotonNetwork.time + (int)starterT1);
                                }
                            }
                        }
                    }
                }
                break;
            case CState.COUNTDOWN:
                if (GameManager.singleton.MinPlayerInfoPanel.gameObject.activeSelf)
                { GameManager.singleton.MinPlayerInfoPanel.gameObject.SetActive(false); }

                // The shown seconds round the remaining time up: 4.3 s left gives 1 + 4 = 5. At
                // exactly 5 the room is closed and hidden from the lobby. When the end is 2 s or
                // more past, the value drops below 0 and the SYNC text shows instead.
                int seconds = 1+(int)(startTimeRound - PhotonNetwork.time);
                if (seconds < 0)
                    GameManager.singleton.MSG.text = Language.Get("SYNC");
                else if (seconds == 5)
                {
                    GameManager.singleton.MSG.text = Language.Get("NEXTROUND") + " " + seconds;
                    PhotonNetwork.room.IsOpen = false;
                    PhotonNetwork.room.IsVisible = false;
                    GameManager.singleton.gVisible.gameObject.SetActive(false);
                }
                else
                    GameManager.singleton.MSG.text = Language.Get("NEXTROUND") + " " + seconds;

                // Only the master ends the countdown, broadcasting ROUND with an end time
                // TimeRound seconds ahead.
                if(PhotonNetwork.time >= startTimeRound){ if (PhotonNetwork.isMasterClient){if (photonView.isMine)
                            {photonView.RPC("SetState", PhotonTargets.AllBuffered, (int)CState.ROUND, (float)PhotonNetwork.time + TimeRound);}}}
                break;
            case CState.ROUND:

                // Drawing hotkeys are read only on the master client, which is the drawer.
                if (PhotonNetwork.isMasterClient)
                { if (photonView.isMine) { KeysIvent();} }
                // One-time ROUND setup. The master gets the pen (tool 1), the plane switches to
                // the drawing texture and readyWin is set. Every client hides the lobby controls
                // and shows the timer.
                if (!makingMast)
                {
                    GameManager.singleton.sendMyStatus("2");
                    if (PhotonNetwork.isMasterClient)
                    {
                        if (photonView.isMine)
                        {
                            Chat.SystemChat.readyWin = true;
                            GameManager.singleton.IventPanel.gameObject.SetActive(true);
                            localPlayer.draw.Type = BrushType.Pen;
                            localPlayer.draw.SetTool(1);
                            Plane.GetComponent<MeshRenderer>().material.mainTexture = localPlayer.draw.textureNew;
                        }
                    }
                    else
                    {}
                    GameManager.singleton.gVisible.gameObject.SetActive(false);
                    GameManager.singleton.roomInfo.gameObject.SetActive(false);
                    GameManager.singleton.painterChat.SetActive(false);
                    GameManager.singleton.MSG.text = string.Empty;
                    GameManager.singleton.Timer.SetActive(true);
                    makingMast = true;
                }
                // If the word choice panel is still open while the round runs, BTCROCSelect1 is
                // called.
                if (GameManager.singleton.PanelSelectThm.activeSelf)
                { GameManager.singleton.BTCROCSelect1(); }
                // Remaining time is cut to whole seconds before formatting, and FormatTime also
                // plays the last-ten-seconds sounds from it.
                float timeleft = (int)(startTimeRound - PhotonNetwork.time);
                gTimer.text = FormatTime(timeleft);
                // When time runs out, every client shows the nobody panel with the word from
                // WORDCROC. The master hands its role to the first other player, if there is one,
                // so a new drawer leads the next cycle, and then calls SystemInfo. Each client
                // then runs Wins.
                if (PhotonNetwork.time >= startTimeRound)
                {
                    gTimer.text = "00:00";
                    GameManager.singleton.PanelNobody.SetActive(true);
                    GameManager.singleton.NobodyText.text = Language.Get("CINFO") + ": " + Language.Get("CR" + Chat.SystemChat.WORDCROC.ToString(), "CRC");
                    if (PhotonNetwork.isMasterClient)
                    {
                        if (photonView.isMine)
                        {
                            // pass master client
                            if(PhotonNetwork.playerList.Length>1){
                            PhotonNetwork.SetMasterClient(PhotonNetwork.otherPlayers[0]);}
                            Chat.SystemChat.SystemInfo();
                        }
                    }
                    Wins();
                }
                break;
            case CState.FINISHED:
                // One-time FINISHED setup: back to the voting brush with drawing panels hidden,
                // and wantStart cleared so the next auto-start waits for a new wellStart.
                if (!Finish)
                {
                    wantJoinStatus = true;
                    Debug.Log("finished");
                    localPlayer.draw.Type = BrushType.Voiting;
                    localPlayer.draw.SetTool(0);
                    GameManager.singleton.IventPanel.gameObject.SetActive(false);
                    GameManager.singleton.ThmPanel.SetActive(false);
                    wantStart = false;
                    Finish = true;
                }
                // FINISHED has its own timer. After Wins, DiapEnd is -2, so FormatTime plays no
                // sounds here.
                float timeleft2 = (int)(startTimeRound - PhotonNetwork.time);
                gTimer.text = FormatTime(timeleft2);
                if (PhotonNetwork.time >= startTimeRound)
                {
                    gTimer.text = "00:00";
                    // The master reopens the room when it has fewer than 12 players, and lists it
                    // publicly only if the visibility toggle is on.
                    if (PhotonNetwork.isMasterClient)
                    {
                        if (photonView.isMine)
                        {
                            if(PhotonNetwork.playerList.Length < 12)
                            {PhotonNetwork.room.IsOpen = true;
                             if (GameManager.singleton.gVisible.isOn)
                                {PhotonNetwork.room.IsVisible = true;}
                            }
                        }
                    }
                    // Each client returns to START locally rather than through an RPC.
                    state = CState.START;
                }
                break;
        }
        // General keys are read in every state.
        KeysInput();
    }

    /// <summary>
    /// Runs 5 s after the master picks the words and lets the auto-start check in START fire.
    /// </summary>
    private void wellStart()
    {
        wantStart = true;
    }
    /// <summary>
    /// Manual start: closes and hides the room and broadcasts a 7-second COUNTDOWN. It uses
    /// PhotonTargets.All, not AllBuffered, so players who join later don't receive this state
    /// change.
    /// </summary>
    public void HSTRT()
    {
        PhotonNetwork.room.IsOpen = false;
        PhotonNetwork.room.IsVisible = false;
        photonView.RPC("SetState", PhotonTargets.All, (int)CState.COUNTDOWN, (float)PhotonNetwork.time + 7);
    }
    private void TakePlane()
    {localPlayer.draw.EnablePlaneCroc();}

    /// <summary>
    /// Runs every 3 s from Start. A ping under 100 ms shows pingState[0], under 180 ms
    /// pingState[1], and anything else pingState[2]; 150 ms gives pingState[1].
    /// </summary>
    private void Ping()
    {
        int curPing = PhotonNetwork.GetPing();
        // SHOW PING AT BOTTOM
        if (curPing < 100)
        {GameManager.singleton.PingView.sprite = GameManager.singleton.pingState[0];}
        else if (curPing < 180)
        {GameManager.singleton.PingView.sprite = GameManager.singleton.pingState[1];}
        else
        {GameManager.singleton.PingView.sprite = GameManager.singleton.pingState[2];}
    }

    /// <summary>
    /// Formats seconds as mm:ss and also plays the end-of-time sounds. When the display reads 00:09
    /// and DiapEnd is 9, the ending music starts, DiapEnd drops to 8 and EndSeconds plays; the next
    /// match is 00:08, and so on. At 00:00 DiapEnd goes from 0 to -1 and EndRing plays. After that,
    /// "-01" never matches, so nothing more plays until START resets DiapEnd to 9.
    /// </summary>
    public string FormatTime(float time)
    {
        string minutes = Mathf.Floor(time / 60).ToString("00");
        string seconds = Mathf.Floor(time % 60).ToString("00");
        if (minutes == "00" && seconds == DiapEnd.ToString("00"))
        {
            if (DiapEnd == 9)
            { AudioManager.instance.PlayMusic(MusicManager.singleton.menuTheme[1]); }
            DiapEnd--;
            if (DiapEnd >= 0)
            {
                AudioManager.instance.PlaySound2D(EndSeconds);
            }else if (DiapEnd == -1){
                AudioManager.instance.PlaySound2D(EndRing);
            }
        }
        return minutes + ":" + seconds;
    }

    /// <summary>
    /// Broadcasts the chosen word index, buffered so players joining mid-round also get it through
    /// scr.
    /// </summary>
    public void syncWord(int i)
    {
        photonView.RPC("scr",PhotonTargets.AllBuffered,i);
    }

    /// <summary>
    /// Ends the round on this client and broadcasts FINISHED for 10 s. Clearing Selected,
    /// makingMast and Finish lets each state's setup run again in the next cycle. Setting autoStart
    /// lets later rounds start without the manual button, and DiapEnd -2 keeps the FINISHED timer
    /// silent.
    /// </summary>
    public void Wins()
    {
        wins = true;
        autoStart = true;
        Finish = false;
        makingMast = false;
        Selected = false;
        DiapEnd = -2;
        LIKEPANEL.SetActive(true);
        photonView.RPC("SetState", PhotonTargets.AllBuffered, (int)CState.FINISHED, (float)PhotonNetwork.time+10);
    }

    //-------------------------------------------------------------------------------------------//
    #region RPC
    #region TIME
    [PunRPC]
    public void SetTime(double it)
    {
        startTimeRound = it;
    }
    #endregion
    #region STATE
    /// <summary>
    /// Applies a state received by RPC; for every state except START it also stores timeS as the
    /// phase end time. Any other number leaves the state unchanged.
    /// </summary>
    [PunRPC]
    public void SetState(int i, float timeS)
    {
        if (i == (int)CState.START) { state = CState.START; }
        else if (i == (int)CState.COUNTDOWN)
        {
            state = CState.COUNTDOWN;
            startTimeRound = timeS;
        }
        else if (i == (int)CState.ROUND)
        {
            state = CState.ROUND;
            startTimeRound = timeS;
        }
        else if (i == (int)CState.FINISHED)
        {
            state = CState.FINISHED;
            startTimeRound = timeS;
        }
    }
    #endregion
    #region Words
    /// <summary>
    /// Stores the word index in Chat.SystemChat.WORDCROC, which the time-up panel reads to show the
    /// answer.
    /// </summary>
    [PunRPC]
    private void scr(int value)
    { Chat.SystemChat.WORDCROC = value; }
    #endregion
    #region DECLAMASTER
    /// <summary>
    /// Asks every client, including later joiners, to refresh the room label.
    /// </summary>
    public void CPub()
    {
        photonView.RPC("PUB", PhotonTargets.AllBuffered);
    }
    #endregion
    #region DECLA TO ALL
    [PunRPC]
    public void PUB()
    {
        if (PhotonNetwork.room.IsVisible)
        {
            rPrivate = Language.Get("PUBLIC");
            GameManager.singleton.roomName.text = PhotonNetwork.room.Name + " (" + rPrivate + ") " + PhotonNetwork.playerList.Length.ToString() + "/12";
        }
        else
        {
            rPrivate = Language.Get("PRIVATE");
            GameManager.singleton.roomName.text = PhotonNetwork.room.Name + " (" + rPrivate + ") " + PhotonNetwork.playerList.Length.ToString() + "/12";
        }
    }
    /// <summary>
    /// Shows the drawer's nickname on the plane.
    /// </summary>
    [PunRPC]
    public void STC(string masterName)
    {PlaneName.text = masterName;}
    #endregion
    #endregion
    /// <summary>
    /// Drawing hotkeys for the master, ignored while chat typing is on (PCChat). A scroll beyond
    /// ±0.1 calls wheelUp or wheelDown. Keys 1 and C toggle the color and clear panels, and while
    /// either is open, painting is off and the cursor is free. Keys 2 to 8 pick tools, and Z and X
    /// undo and redo.
    /// </summary>
    private void KeysIvent()
    {
        //WHEEL
        if (Input.mouseScrollDelta.y > 0.1)
        {
            GameManager.singleton.wheelUp();
            Debug.Log(Input.mouseScrollDelta.y);
        }
        else
        if (Input.mouseScrollDelta.y < -0.1)
        {
            GameManager.singleton.wheelDown();
            Debug.Log(Input.mouseScrollDelta.y);
        }
        //HOTKEYS
        if (Input.GetKeyDown(KeyCode.Alpha1) && !PCChat)
        {
            if (GameManager.singleton.ColorPanel.gameObject.activeSelf)
            {
                GameManager.singleton.CloseColorPanel();
                localPlayer.draw.canPaint = true;
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
            else
            {
                localPlayer.draw.canPaint = false;
                GameManager.singleton.Icolor();
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }
        }

        if (Input.GetKeyDown(KeyCode.Alpha2) && !PCChat)
        {
            GameManager.singleton.Ipen();
        }
        if (Input.GetKeyDown(KeyCode.Alpha3) && !PCChat)
        {
            GameManager.singleton.Ieraser();
        }
        if (Input.GetKeyDown(KeyCode.Alpha4) && !PCChat)
        {
            GameManager.singleton.Ispray();
        }
        if (Input.GetKeyDown(KeyCode.Alpha5) && !PCChat)
        {
            GameManager.singleton.Ifill();
        }
        if (Input.GetKeyDown(KeyCode.Alpha6) && !PCChat)
        {
            GameManager.singleton.Ibox();
        }
        if (Input.GetKeyDown(KeyCode.Alpha7) && !PCChat)
        {
            GameManager.singleton.Icircle();
        }
        if (Input.GetKeyDown(KeyCode.Alpha8) && !PCChat)
        {
            GameManager.singleton.Iline();
        }

        if (Input.GetKeyDown(KeyCode.C) && !PCChat)
        {
            if (GameManager.singleton.ClearPanel.gameObject.activeSelf)
            {
                GameManager.singleton.ClearPanel.gameObject.SetActive(false);
                localPlayer.draw.canPaint = true;
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
            else
            {
                localPlayer.draw.canPaint = false;
                GameManager.singleton.Ibomb();
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }
        }
        if (Input.GetKeyDown(KeyCode.Z) && !PCChat)
        {
            localPlayer.draw.Undo();
        }
        if (Input.GetKeyDown(KeyCode.X) && !PCChat)
        {
            localPlayer.draw.Redo();
        }
    }
    private void KeysInput()
    {
        //PAUSE
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape first closes an open clear or color panel; only when neither is open does it
            // open the options panel. With options already open, it returns to the game panel.
            if (!GameManager.singleton.OptionsPanel.gameObject.activeSelf)
            {
                if (GameManager.singleton.ClearPanel.gameObject.activeSelf || GameManager.singleton.ColorPanel.gameObject.activeSelf)
                {
                    GameManager.singleton.ClearPanel.gameObject.SetActive(false);
                    GameManager.singleton.ColorPanel.gameObject.SetActive(false);
                    localPlayer.draw.canPaint = true;
                    Cursor.lockState = CursorLockMode.Locked;
                    Cursor.visible = false;
                }
                else
                {
                    GameManager.singleton.ChangeTo(GameManager.singleton.OptionsPanel);
                    GameManager.singleton.EscButton.SetActive(true);
                    localPlayer.draw.canPaint = false;
                    Cursor.lockState = CursorLockMode.None;
                    Cursor.visible = true;
                }
            }
            else
            {
                GameManager.singleton.ChangeTo(GameManager.singleton.GamePanel);
                GameManager.singleton.EscButton.SetActive(false);
                localPlayer.draw.canPaint = true;
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
        }
        //FRIENDS
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            if (!GameManager.singleton.FriendList.gameObject.activeSelf)
            {GameManager.singleton.BTOpenFriendList();
                localPlayer.draw.canPaint = false;
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }
            else
            {GameManager.singleton.BTCloseFriendList();
                localPlayer.draw.canPaint = true;
            }
        }
        //ENTER
        if (Input.GetKeyDown(KeyCode.Return))
        {
            // Enter confirms a pending clear with Bomb(true). With the leave window open, it
            // disconnects and loads the AfterGame scene. Otherwise a non-master client starts
            // typing in chat, which blocks movement and, through PCChat, the other hotkeys.
            if (GameManager.singleton.ClearPanel.gameObject.activeSelf)
            {
                localPlayer.draw.Bomb(true);
                localPlayer.draw.canPaint = true;
                GameManager.singleton.ClearPanel.gameObject.SetActive(false);
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
            else if (GameManager.singleton.EscWindowPanel.gameObject.activeSelf)
            {
                PhotonNetwork.Disconnect();
                if (GameManager.singleton.EscWindowPanel.gameObject.activeSelf)
                    GameManager.singleton.EscWindowPanel.gameObject.SetActive(false);
                GameManager.singleton.ChangeTo(GameManager.singleton.MenuPanel);

                Application.LoadLevel("AfterGame");
            }

            else
            {
                if (!PCChat)
                {
                     if(!PhotonNetwork.isMasterClient)
                    {PCChat = true;
                     GameManager.singleton.KeyBoardChat.ActivateInputField();
                     localPlayer.canControll = false;
                    }
                }
                else{}
            }
        }
        //PLAYERS
        if (Input.GetKeyDown(KeyCode.F) && !PCChat)
        {
            if (!GameManager.singleton.RIList.activeSelf)
            {
                GameManager.singleton.BTOpenR();
                localPlayer.draw.canPaint = false;
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }
            else
            {
                GameManager.singleton.BTCloseR();
                localPlayer.draw.canPaint = true;
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
        }
        //HELP
        if (Input.GetKeyDown(KeyCode.LeftShift) && !PCChat)
        {
            // Shift toggles the help hints, judged by the state of the first entry. Showing skips
            // helpIvent[15] while hiding covers every entry, so the array needs at least 16
            // entries.
            if (!GameManager.singleton.helpIvent[0].activeSelf)
            {
                foreach (GameObject bt in GameManager.singleton.helpIvent)
                {
                    if (bt != GameManager.singleton.helpIvent[15])
                    { bt.SetActive(true); }
                }
            }
            else
            {
                foreach (GameObject bt in GameManager.singleton.helpIvent)
                {
                    bt.SetActive(false);
                }
            }
        }

        //HOTSTART
        if (PhotonNetwork.isMasterClient)
            if (state == CState.START || state == CState.COUNTDOWN)
            {
                // Master shortcuts before a round: F1 presses the start button when it is shown,
                // and V toggles room visibility in manual mode.
                if (GameManager.singleton.BTS.activeSelf && Input.GetKeyDown(KeyCode.F1))
                    GameManager.singleton.BTS.GetComponent<Button>().OnSubmit(null);
                if (Input.GetKeyDown(KeyCode.V) && !autoStart)
                    GameManager.singleton.gVisible.OnSubmit(null);
            }
        // During FINISHED, Q or E sends one dislike or like and then hides the buttons, so each
        // client votes once.
        if(state==CState.FINISHED && GameManager.singleton.LikeButtons.activeSelf)
        {
            if(Input.GetKeyDown(KeyCode.Q))
            {
                Chat.SystemChat.BTDislike();
                GameManager.singleton.LikeButtons.SetActive(false);
            }
            if(Input.GetKeyDown(KeyCode.E))
            {
                Chat.SystemChat.BTLike();
                GameManager.singleton.LikeButtons.SetActive(false);
            }
        }
    }
    
    /// <summary>
    /// A master change outside a normal round end (wins false) is handled as the drawer leaving.
    /// Every round flag is reset, the client jumps straight to FINISHED for 5 s, and the leave
    /// notice shows for 3 s. The jump is made locally, not through an RPC.
    /// </summary>
    public void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {
        if (!wins)
        {
            autoStart = true;
            Finish = false;
            makingMast = false;
            Selected = false;
            state = CState.FINISHED;
            startTimeRound = PhotonNetwork.time + 5;
            GameManager.singleton.PanelLeave.SetActive(true);
            GameManager.singleton.Leaver.text = newMasterClient.NickName + " " +Language.Get("LEAVE");
            Invoke("closeLeaver", 3);
        }
    }
    private void closeLeaver()
    {GameManager.singleton.PanelLeave.SetActive(false);}
    /// <summary>
    /// Refreshes the player counts. A join during START or COUNTDOWN cancels any countdown back to
    /// START, which the master also broadcasts. It closes the room at 12 players; below that it
    /// reopens the room and lists it only if the visibility toggle is on.
    /// </summary>
    public void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        GameManager.singleton.roomName.text = PhotonNetwork.room.Name + " (" + rPrivate + ") " + PhotonNetwork.playerList.Length.ToString() + "/12";
        GameManager.singleton.roomPlayersHeader.text = Language.Get("TPL") + " " + PhotonNetwork.playerList.Length.ToString() + "/12";
        if (state == CState.START || state == CState.COUNTDOWN)
        {
            if (PhotonNetwork.isMasterClient) { photonView.RPC("SetState", PhotonTargets.AllBuffered, (int)CState.START, 0f); }
            state = CState.START;
            if (PhotonNetwork.playerList.Length >= 12)
            {
                PhotonNetwork.room.IsOpen = false;
                PhotonNetwork.room.IsVisible = false;
            }
            else{
                PhotonNetwork.room.IsOpen = true;
                if (GameManager.singleton.gVisible.isOn)
                {PhotonNetwork.room.IsVisible = true;}
            }
        }
    }

    /// <summary>
    /// Does the same refresh on leave. During START or COUNTDOWN, the countdown is cancelled and
    /// the room reopened, and it is listed only if the visibility toggle is on.
    /// </summary>
    public void OnPhotonPlayerDisconnected(PhotonPlayer disconnetedPlayer)
    {
        GameManager.singleton.roomName.text = PhotonNetwork.room.Name + " (" + rPrivate + ") " + PhotonNetwork.playerList.Length.ToString() + "/12";
        GameManager.singleton.roomPlayersHeader.text = Language.Get("TPL") + " " + PhotonNetwork.playerList.Length.ToString() + "/12";
        if (state == CState.START || state == CState.COUNTDOWN)
        {
            if (PhotonNetwork.isMasterClient) { photonView.RPC("SetState", PhotonTargets.AllBuffered, (int)CState.START, 0f); }
            state = CState.START;
            PhotonNetwork.room.IsOpen = true;
            if(GameManager.singleton.gVisible.isOn)
            {PhotonNetwork.room.IsVisible = true;}
        }
    }
}
