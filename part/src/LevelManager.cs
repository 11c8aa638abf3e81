/*
 * Runs one room of a multiplayer drawing round over Photon: players wait in a lobby, the master
 * client starts a countdown, everyone draws on their own plane until a shared deadline, then the
 * drawings are voted on in batches of up to four until one winner remains, after which the round
 * resets. Update drives a state machine (START, COUNTDOWN, FIGHT, VOITING, FINISHED) once per
 * frame and then reads keyboard input. The master client makes the decisions and broadcasts them
 * through RPCs that set the state, the deadlines, the theme number and the pictures on show; every
 * client stores those values and reacts locally. Deadlines are absolute PhotonNetwork.time values,
 * so all clients count down against the same clock. Players are looked up by Photon player ID
 * through the static AllPlayer map, which StartFight fills.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using ExitGames.Client.Photon;


/// <summary>
/// PUN finds the [PunRPC] methods and the OnPhoton... callbacks below by name on this
/// Photon.MonoBehaviour, so renaming them stops their delivery.
/// </summary>
public class LevelManager : Photon.MonoBehaviour
{

	/// <summary>
	/// Set by the first instance's Start; any later instance destroys its own GameObject instead.
	/// </summary>
	public static LevelManager instance;
	/// <summary>
	/// The avatar this client instantiated in Spawner; input handling, teleports and painting flags
	/// all act on it.
	/// </summary>
	public Player localPlayer;
    public Color[] skyColors;
	private Text messagesGUI;
    public GameObject Lobby4Planes;
    public GameObject WinnerPanel;
    public GameObject WinnerPlane;
    public Text WinnerText;
    public Text WinnerLOGO;
    public Transform[] spawnToLobby;
    public Transform[] spawnToGame;
    public GameObject[] Planes;
    public MeshRenderer[] PlanesTexture;
    public Text[] TextPlanes;
    public GameObject[] LobbyPlanes;
    public Text[] LobbyPlanesText;
    int VotedPlayer;

    List<Player> playerControllers = new List<Player>();
    /// <summary>
    /// Keyed by Photon player ID and kept sorted by it, so GetAllPlayers returns players in
    /// ascending ID order. It is static and shared by every instance; StartFight clears and refills
    /// it, disconnects remove entries and FINISHED clears it.
    /// </summary>
    static SortedDictionary<int, Player> AllPlayer = new SortedDictionary<int, Player>();
    /// <summary>
    /// Master-only queue of players whose drawings have not yet been shown for voting;
    /// CallForVoiting takes players from its front.
    /// </summary>
    List<Player> AllVPlayers = new List<Player>();
    /// <summary>
    /// The batch currently on the voting planes, at most four; AddWinnerFromSet reads it and then
    /// empties it.
    /// </summary>
    List<Player> listInSet = new List<Player>();
    /// <summary>
    /// Players that topped a batch, ties included; when more than one remain it becomes the next
    /// voting queue.
    /// </summary>
    List<Player> WinnerList = new List<Player>();
	/// <summary>
	/// SetState maps the numbers 1 to 5 onto these values in declaration order.
	/// </summary>
	public enum LState {START, COUNTDOWN, FIGHT, VOITING, FINISHED}
	public LState state = LState.START;

    /// <summary>
    /// Seconds since the scene started or since StartFight or StopFight last zeroed it; it drives
    /// the GO! message and the theme reroll window.
    /// </summary>
    ObscuredFloat gameTime = 0;

    /// <summary>
    /// Absolute PhotonNetwork.time at which the countdown ends, set by StartCountdown.
    /// </summary>
    ObscuredDouble startTimestamp = 0;
    /// <summary>
    /// Round length in seconds; the master adds it to the current time before sending SetTR.
    /// </summary>
    ObscuredFloat TimeRound = 275;
    ObscuredDouble startTimeRound = 0;
    ObscuredFloat TimeForVoiting = 15;
    ObscuredDouble startTimeVoiting = 0;
    /// <summary>
    /// The gameTime after which TakeRandomValue draws a fresh random theme instead of stepping to
    /// the next one.
    /// </summary>
    ObscuredFloat randSTime = 0;
    /// <summary>
    /// Auto-start countdown lengths in seconds: the first for 4 to 6 players, the second for more.
    /// </summary>
    ObscuredInt starterT1 = 20;
    ObscuredInt starterT2 = 15;
    private Text Timer;
    bool Finished;
    bool startVoitServer;
    bool HaveTheWinner;
    /// <summary>
    /// The next remaining second, counting down from 9, at which FormatTime plays a warning sound;
    /// FINISHED resets it to 9.
    /// </summary>
    int DiapEnd = 9;
	int list;
	int corent;
	public Texture2D Disconnected;

	public bool PCChat;
	/// <summary>
	/// When set, the master sends a new theme number on its next START or COUNTDOWN frame; the T
	/// key and NextRound set it.
	/// </summary>
	public bool wantSend = true;
	private bool TG = false;
	private bool TL = false;
	/// <summary>
	/// Makes START report this client's region and room once; FINISHED sets it again for the next
	/// round.
	/// </summary>
	bool wantJoinStatus = true;
	bool logined;
	/// <summary>
	/// Copied from GameManager in Start; when true the master starts rounds by itself without the
	/// start button. OnMasterClientSwitched forces it on.
	/// </summary>
	bool autoStart;

	GameObject ui;
	public AudioClip fxStart;
	public AudioClip fxEnd;
	public AudioClip EndSeconds;
	public AudioClip EndRing;
	public AudioClip fxWinner;
	public AudioClip fxCoin;
	public AudioClip fxDoor;

	public bool show;
	private string rPrivate;
	public int RandomValue;
	private float nextUpdt;


	/// <summary>
	/// Only the first instance initialises: it spawns the local player, sets the UI up for a room
	/// in the lobby, shows the room's visibility label and then polls the ping every 3 seconds
	/// after a 1 second delay.
	/// </summary>
	void Start() {
		if (instance == null) {
			instance = this;
			GameManager.singleton.UpdateFriendList( true);
			Cursor.lockState = CursorLockMode.Locked;
			Cursor.visible = false;

            logined = GameManager.singleton.logined;
			messagesGUI = GameManager.singleton.MSG;
            Timer = GameManager.singleton.TimerText;
			autoStart = GameManager.singleton.isConnecting;

			GameManager.singleton.gVisible.gameObject.SetActive(false);
			GameManager.singleton.gVisible.isOn = GameManager.singleton.cVisible.isOn;

			GameManager.singleton.ChangeTo(GameManager.singleton.GamePanel);
			GameManager.singleton.conStatus.SetActive(false);

			// 12 is the displayed room capacity; the same limit closes the room in
			// OnPhotonPlayerConnected and gates reopening in NextRound.
			GameManager.singleton.roomPlayersHeader.text = Language.Get("TPL") + " " + PhotonNetwork.playerList.Length.ToString() + "/12";
			string roomnameIS = PhotonNetwork.room.Name;
			GameManager.singleton.roomName.text = roomnameIS;
			GameManager.singleton.srN = roomnameIS;

			GameManager.singleton.BTS.SetActive(false);
			GameManager.singleton.ServerBTChangeTHM.SetActive(false);

			GameManager.singleton.roomInfo.SetActive(true);
			GameManager.singleton.Timer.gameObject.SetActive(false);
			GameManager.singleton.IventPanel.gameObject.SetActive(false);
			GameManager.singleton.ThmPanel.SetActive(true);
			GameManager.singleton.PanelSelectThm.SetActive(	false);
			GameManager.singleton.CrocChat.SetActive(false);
			GameManager.singleton.PanelNobody.SetActive(false);
			GameManager.singleton.PanelWinner.SetActive(false);
			GameManager.singleton.PanelLeave.SetActive(false);

            // Spawner sets localPlayer, which Update and KeysInput dereference on every frame.
            Spawner ();
			messagesGUI.text = string.Empty;
			WinnerPanel.gameObject.SetActive (false);
			GameManager.singleton.Theme.text = string.Empty;
			// PUB is called directly here, so only this client's label is refreshed; SPub sends it
			// to all clients.
			PUB();
			InvokeRepeating ("Ping", 1, 3);
		} else {
			Destroy(this.gameObject);
		}
	}

	/// <summary>
	/// Cancels the repeating Ping and any pending clearMSG or NextRound invoke.
	/// </summary>
	void OnDisable () {
		CancelInvoke ();
	}

    /// <summary>
    /// Network-instantiates the avatar at a random lobby spawn so other clients receive a copy.
    /// Random.Range with ints excludes its upper bound, so the index stays inside spawnToLobby,
    /// which must not be empty.
    /// </summary>
    protected void Spawner()
    {
        
			Transform spawn = spawnToLobby [Random.Range (0, spawnToLobby.Length)];
			GameObject sp1 = PhotonNetwork.Instantiate ("Player1", spawn.position, spawn.rotation, 0);
			localPlayer = sp1.GetComponent<Player> ();
			// Audio follows the avatar's first child transform.
			AudioManager.instance.playerT = localPlayer.transform.GetChild (0);

    }

    /// <summary>
    /// Picks one of skyColors as the local camera background; skyColors must not be empty.
    /// </summary>
    private void ColorSky()
    {
        localPlayer.GetComponentInChildren<Camera>().backgroundColor = skyColors[Random.Range(0, (skyColors.Length))];
    }

    /// <summary>
    /// Chooses the theme number. Outside a 5 second window it draws 1 to 1401 at random; inside the
    /// window it steps up by one, wrapping from 1402 back to 1. Example: a reroll at gameTime 12
    /// with randSTime 10 gives, say, 300 and sets randSTime to 17; another reroll at 14 gives 301.
    /// </summary>
    private void TakeRandomValue()
	{
			if (gameTime > randSTime) {
				RandomValue = Random.Range (1, 1402);
				randSTime = gameTime + 5;
			} else {
				if (RandomValue < 1402) {
					RandomValue = RandomValue + 1;
				} else {
					RandomValue = 1;
				}
				randSTime = gameTime + 5;
			}
	}

	/// <summary>
	/// Receives the master's theme number and shows the localized word stored under the key WORD
	/// followed by that number.
	/// </summary>
	[PunRPC]
	void sRV(int value){
		RandomValue = value;
		GameManager.singleton.Theme.text = Language.Get ("WORD" + RandomValue.ToString (), "THM");
	}

	/// <summary>
	/// Runs every frame in every state. While painting, the cursor is locked and hidden; opening a
	/// panel sets canPaint to false and frees the cursor, and closing it reverses that.
	/// </summary>
	void KeysInput(){
		if (Input.GetKeyDown (KeyCode.Escape)) {
			if (!GameManager.singleton.OptionsPanel.gameObject.activeSelf) {
				// Escape first closes the clear or color panel if one is open, and only otherwise
				// opens the options panel.
				if (GameManager.singleton.ClearPanel.gameObject.activeSelf || GameManager.singleton.ColorPanel.gameObject.activeSelf) {
					GameManager.singleton.ClearPanel.gameObject.SetActive (false);
					GameManager.singleton.ColorPanel.gameObject.SetActive(false);
					localPlayer.draw.canPaint = true;
					Cursor.lockState = CursorLockMode.Locked;
					Cursor.visible = false;

				} else {
					GameManager.singleton.ChangeTo (GameManager.singleton.OptionsPanel);
					GameManager.singleton.EscButton.SetActive (true);
					localPlayer.draw.canPaint = false;
					Cursor.lockState = CursorLockMode.None;
					Cursor.visible = true;
				}
			} else {
				GameManager.singleton.ChangeTo (GameManager.singleton.GamePanel);
				GameManager.singleton.EscButton.SetActive (false);
				localPlayer.draw.canPaint = true;
				Cursor.lockState = CursorLockMode.Locked;
				Cursor.visible = false;
			}

		} 
        
		if(Input.GetKeyDown (KeyCode.Tab))
		{
			
			if (!GameManager.singleton.FriendList.gameObject.activeSelf) {
				GameManager.singleton.BTOpenFriendList();
				localPlayer.draw.canPaint = false;
				Cursor.lockState = CursorLockMode.None;
				Cursor.visible = true;
			} else {
				GameManager.singleton.BTCloseFriendList();
				localPlayer.draw.canPaint = true;
			}
		}

        // Return is handled by priority: confirm the open clear panel, then leave the room from
        // the exit window, then close the list, and only if none of these is open start typing in
        // chat. Chat mode blocks movement through canControll and the tool hotkeys through PCChat.
        if (Input.GetKeyDown(KeyCode.Return))
        {
            
            if (GameManager.singleton.ClearPanel.gameObject.activeSelf == true)
            {
                // Confirming the clear panel calls Bomb(true) on the local drawing before painting
                // resumes.
                localPlayer.draw.Bomb(true);
                localPlayer.draw.canPaint = true;

                GameManager.singleton.ClearPanel.gameObject.SetActive(false);
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
			else if (GameManager.singleton.EscWindowPanel.gameObject.activeSelf ==true) {
				// Leaving disconnects from Photon before loading the AfterGame scene.
				PhotonNetwork.Disconnect ();
				if (GameManager.singleton.EscWindowPanel.gameObject.activeSelf == true) {
					GameManager.singleton.EscWindowPanel.gameObject.SetActive (false);
				}
				GameManager.singleton.ChangeTo (GameManager.singleton.MenuPanel);
				Application.LoadLevel ("AfterGame");
			}
			else if (GameManager.singleton.RIList.activeSelf == true)
			{
				GameManager.singleton.BTCloseR();
			} else if (PCChat == false)
			{
				PCChat = true;
				GameManager.singleton.KeyBoardChat.ActivateInputField();
				localPlayer.canControll = false;
			}
		}

		if(Input.GetKeyDown (KeyCode.F))
		{
			if (PCChat == false)
			{
				if (GameManager.singleton.RIList.activeSelf == false)
				{
					GameManager.singleton.BTOpenR();
					localPlayer.draw.canPaint = false;
					Cursor.lockState = CursorLockMode.None;
					Cursor.visible = true;
				} else
				{
					GameManager.singleton.BTCloseR();
					localPlayer.draw.canPaint = true;
					Cursor.lockState = CursorLockMode.Locked;
					Cursor.visible = false;
				}
			}
		}    

		if (Input.GetKeyDown (KeyCode.LeftShift)) {

			if (PCChat == false)
			{
				// The state of the first help object decides whether the whole set is shown or
				// hidden, so they all toggle together.
				if (GameManager.singleton.helpIvent[0].activeSelf == false)
				{
					foreach(GameObject go in GameManager.singleton.helpIvent) {
						go.SetActive(true);
					}

				}
				else
				{
					foreach (GameObject go in GameManager.singleton.helpIvent)
					{
						go.SetActive(false);
					}
				}
			}

		}

		// Master-only controls, accepted only before the fight starts.
		if(PhotonNetwork.isMasterClient)
		{
			if(state == LState.START || state == LState.COUNTDOWN)
			{
				if (GameManager.singleton.BTS.activeSelf == true ) {
					if (Input.GetKeyDown (KeyCode.F5)) {
						// F5 submits the start button as if it were clicked; this only happens
						// while the button is shown, which needs 4 or more players and no auto
						// start.
						GameManager.singleton.BTS.GetComponent<Button> ().OnSubmit (null);
					}
				}
				if (Input.GetKeyDown (KeyCode.T))
				{
					if (PCChat == false)
					{
						// Only marks a reroll; Update sends the new theme.
						wantSend = true;
					}
				}

				if (Input.GetKeyDown (KeyCode.V))
				{
					if (autoStart == false)
					{
						GameManager.singleton.gVisible.OnSubmit(null);
					}
				}

			}
		}
	}

	/// <summary>
	/// Tool hotkeys, read only during FIGHT. The scroll wheel must pass 0.1 in either direction to
	/// count; digits 1 to 8 pick tools, C toggles the clear panel, and Z and X undo and redo. All
	/// keys are ignored while typing in chat.
	/// </summary>
	void KeysIvent(){
		if(Input.mouseScrollDelta.y >0.1){
			GameManager.singleton.wheelUp ();
			Debug.Log (Input.mouseScrollDelta.y);
		}else if(Input.mouseScrollDelta.y <-0.1){
			GameManager.singleton.wheelDown ();
			Debug.Log (Input.mouseScrollDelta.y);
		}

		// Key 1 toggles the color panel rather than only selecting it, and locks or frees the
		// cursor to match.
		if (Input.GetKeyDown (KeyCode.Alpha1)) {
			if (PCChat == false)
			{
				if (GameManager.singleton.ColorPanel.gameObject.activeSelf == true)
				{
					GameManager.singleton.CloseColorPanel();
					localPlayer.draw.canPaint = true;
					Cursor.lockState = CursorLockMode.Locked;
					Cursor.visible = false;
				} else
				{      
					localPlayer.draw.canPaint = false;
					GameManager.singleton.Icolor();
					Cursor.lockState = CursorLockMode.None;
					Cursor.visible = true;
				}
			}
		}
		if (Input.GetKeyDown (KeyCode.Alpha2)) {
		if (PCChat == false)
		{
			GameManager.singleton.Ipen();
		}
		}

		if (Input.GetKeyDown (KeyCode.Alpha3)) {
			if (PCChat == false)
			{
				GameManager.singleton.Ieraser();
			}
		}

		if (Input.GetKeyDown (KeyCode.Alpha4)) {
			if (PCChat == false)
			{
				GameManager.singleton.Ispray();
			}
		}

		if (Input.GetKeyDown (KeyCode.Alpha5)) {
			if (PCChat == false)
			{
				GameManager.singleton.Ifill();
			}
		}

		if (Input.GetKeyDown (KeyCode.Alpha6)) {
			if (PCChat == false)
			{
				GameManager.singleton.Ibox();
			}
		}

		if (Input.GetKeyDown (KeyCode.Alpha7)) {
			if (PCChat == false)
			{
				GameManager.singleton.Icircle();
			}
		}
		if (Input.GetKeyDown (KeyCode.Alpha8)) {
			if (PCChat == false)
			{
				GameManager.singleton.Iline();
			}
		}


		if (Input.GetKeyDown (KeyCode.C)) {
			if (PCChat == false)
			{
			if (GameManager.singleton.ClearPanel.gameObject.activeSelf == true)
			{
				GameManager.singleton.ClearPanel.gameObject.SetActive(false);
				localPlayer.draw.canPaint = true;
				Cursor.lockState = CursorLockMode.Locked;
				Cursor.visible = false;
			} else
			{
				localPlayer.draw.canPaint = false;
				GameManager.singleton.Ibomb();
				Cursor.lockState = CursorLockMode.None;
				Cursor.visible = true;
			}
			}
		}

		if (Input.GetKeyDown (KeyCode.Z)) {
			if (PCChat == false)
			{
				localPlayer.draw.Undo ();
			}
		}

		if (Input.GetKeyDown (KeyCode.X)) {
			if (PCChat == false)
			{
				localPlayer.draw.Redo ();
			}
		}
	
	}

    /// <summary>
    /// Advances gameTime, runs the frame for the current state, then reads the general keys. Only
    /// the master client moves the state forward; other clients change state when its SetState RPCs
    /// arrive, and the FIGHT branch also switches locally once its deadline passes.
    /// </summary>
    void Update()
    {
		gameTime += Time.deltaTime;

		switch (state) {
		case LState.START:
			if (wantJoinStatus == true) {
				// Sends the region and room name joined by &, once per round.
				int region = (int)PhotonNetwork.networkingPeer.CloudRegion;
				string roomname = PhotonNetwork.room.Name;
				GameManager.singleton.sendMyStatus (region.ToString () + "&" + roomname);
				wantJoinStatus = false;
			}
			// At least 4 players are needed to start; below that the master loses the start button
			// and everyone sees the minimum-player panel.
			if (PhotonNetwork.playerList.Length < 4) {
				GameManager.singleton.MinPlayerInfoPanel.gameObject.SetActive (true);
				messagesGUI.text = string.Empty;
				if (autoStart == false) {
					if (PhotonNetwork.isMasterClient && photonView.isMine) {
						if (GameManager.singleton.BTS.activeSelf == true) {
							GameManager.singleton.BTS.SetActive (false);
						}
					}
				}
			} else {
				GameManager.singleton.MinPlayerInfoPanel.gameObject.SetActive (false);
				if (PhotonNetwork.isMasterClient && photonView.isMine) {
					if (autoStart == false) {
						if (GameManager.singleton.BTS.activeSelf == false) {
							GameManager.singleton.BTS.SetActive (true);
						}
					}
				} else {
					messagesGUI.text = Language.Get ("WAITST");
				}
			}

			if (PhotonNetwork.isMasterClient && photonView.isMine) {

				if (autoStart == true) {
					GameManager.singleton.gVisible.gameObject.SetActive (false);
				} else {
					GameManager.singleton.gVisible.gameObject.SetActive (true);
				}

				if (GameManager.singleton.ServerBTChangeTHM.activeSelf == false) {
					GameManager.singleton.ServerBTChangeTHM.SetActive (true);
				}

				// Buffered here, so a player who joins later still receives the current theme.
				if (wantSend == true) {
					TakeRandomValue ();
					photonView.RPC ("sRV", PhotonTargets.AllBuffered, RandomValue);
					wantSend = false;
				}

				// Auto start: with 4 to 6 players the countdown lasts starterT1 (20 s), with 7 or
				// more starterT2 (15 s). The deadline is an absolute network time, so every client
				// counts to the same moment.
				if (autoStart == true && PhotonNetwork.playerList.Length > 3) {
					if (PhotonNetwork.playerList.Length <= 6) {
						photonView.RPC ("StartCountdown", PhotonTargets.All, PhotonNetwork.time + starterT1);
					} else {
						photonView.RPC ("StartCountdown", PhotonTargets.All, PhotonNetwork.time + starterT2);
					}
					photonView.RPC ("SetState", PhotonTargets.All, 2);
				}
			}

			break;

		case LState.COUNTDOWN:

			if (GameManager.singleton.MinPlayerInfoPanel.gameObject.activeSelf == true) {
				GameManager.singleton.MinPlayerInfoPanel.gameObject.SetActive (false);
			}
			if (PhotonNetwork.isMasterClient && photonView.isMine) {
				if (GameManager.singleton.ServerBTChangeTHM.activeSelf == false) {
					GameManager.singleton.ServerBTChangeTHM.SetActive (true);
				}
				if (wantSend == true) {
					TakeRandomValue ();
					// Rerolls during the countdown are sent unbuffered.
					photonView.RPC ("sRV", PhotonTargets.All, RandomValue);
					wantSend = false;
				}
			}

			// Whole seconds left, rounded up by the +1. With startTimestamp 100: at time 95.3 it
			// shows 5; at 100.5, (int)(-0.5) is 0, so it shows 1; at 102.5 it is -1 and SYNC is
			// shown instead.
			int countdown = 1 + (int)(startTimestamp - PhotonNetwork.time);
			
			if (countdown < 0) {
				messagesGUI.text = Language.Get ("SYNC");
			} else if (countdown == 5) {
				GameManager.singleton.sendMyStatus ("2");
				messagesGUI.text = Language.Get ("NEXTROUND") + " " + countdown;
				PhotonNetwork.room.IsOpen = false;
				PhotonNetwork.room.IsVisible = false;
				GameManager.singleton.gVisible.gameObject.SetActive (false);
			} else {
				messagesGUI.text = Language.Get ("NEXTROUND") + " " + countdown;
			}

			// Once the countdown has passed, the master sets the round deadline TimeRound seconds
			// (275 by default) ahead and moves everyone to FIGHT.
			if (PhotonNetwork.time >= startTimestamp)
			{
				if(PhotonNetwork.isMasterClient && photonView.isMine) {
					photonView.RPC ("SetTR", PhotonTargets.All, 
						(float)PhotonNetwork.time + (float)TimeRound);
					photonView.RPC ("SetState", PhotonTargets.All, 3);
				}
			}
			
			break;
		
		case LState.FIGHT:
			KeysIvent ();


			// The setup below runs on the first FIGHT frame only; the flag is cleared again in
			// FINISHED.
			if (TG == false) {
				PhotonNetwork.room.IsOpen = false;
				PhotonNetwork.room.IsVisible = false;
				GameManager.singleton.gVisible.gameObject.SetActive (false);
				GameManager.singleton.gVisible.gameObject.SetActive (false);
				GameManager.singleton.MinPlayerInfoPanel.gameObject.SetActive (false);
				StartFight ();
				TG = true;
			}

            		// StartFight zeroed gameTime, so GO! shows for the first 1.3 seconds of the
            		// fight.
            		if (gameTime > 1.3f) {
            			messagesGUI.text = string.Empty;
            		} else {
            			messagesGUI.text = "GO!";
            		}
            
            // Remaining seconds, truncated; FormatTime also plays the final-second sounds.
            float time = (int)(startTimeRound - PhotonNetwork.time);
	            Timer.text = FormatTime(time);
                // Every client switches to VOITING locally as soon as its clock passes the
                // deadline; the master also sets the voting deadline and broadcasts state 4.
                if(PhotonNetwork.time >= startTimeRound)
                {
	            Timer.text = "00:00";
					    if(PhotonNetwork.isMasterClient && photonView.isMine) {
			            	photonView.RPC ("SetTV", PhotonTargets.All, 
			            		(float)PhotonNetwork.time + (float)TimeForVoiting);
			            	photonView.RPC ("SetState", PhotonTargets.All, 4);
	                }                                  
                    state = LState.VOITING;
                }
                break;

        
            case LState.VOITING:

            // First VOITING frame: move the local avatar back to its lobby spawn, with Player
            // disabled while the transform is set, switch the brush to voting, and clear the fight
            // planes.
            if (TL == false)
            {
					int spawn = (int)localPlayer.photonView.owner.CustomProperties["spawn"];
					localPlayer.gameObject.GetComponent<Player>().enabled = false;
					localPlayer.transform.position = spawnToLobby[spawn].transform.position;
					localPlayer.transform.rotation = spawnToLobby[spawn].transform.rotation;
					localPlayer.gameObject.GetComponent<Player>().enabled = true;
					GameManager.singleton.IventPanel.gameObject.SetActive (false);
					localPlayer.draw.SetTool (0);
					localPlayer.draw.Type = BrushType.Voiting;
					GameManager.singleton.CloseColorPanel ();
                messagesGUI.text = Language.Get("STARTVOIT");
                Invoke("clearMSG", 3.5f);
                    StopFight();
                    TL = true;                  
            }                   

            	float time1 = 1 + (int)(startTimeVoiting - PhotonNetwork.time);
            	Timer.text = FormatTime(time1);

                if (PhotonNetwork.isMasterClient && photonView.isMine && startVoitServer == false) {
                	// The master takes all players in ascending ID order as the voting queue and
                	// shows the first batch of up to four.
                	AllVPlayers = GetAllPlayers ();
                	CallForVoiting ();
                	startVoitServer = true;
                } 

		    // Each batch lasts TimeForVoiting seconds. When it ends, every client restarts the
		    // timer locally, adds the votes its own avatar received to savePoints and hides the
		    // planes; the master then decides the next step.
		    if (PhotonNetwork.time >= startTimeVoiting)
            {
            		startTimeVoiting = (float)PhotonNetwork.time + (float)TimeForVoiting;
                    localPlayer.savePoints += localPlayer.Points;

                    LobbyPlanes[0].SetActive(false);
                    LobbyPlanes[1].SetActive(false);
                    LobbyPlanes[2].SetActive(false);
                    LobbyPlanes[3].SetActive(false);

                    if (PhotonNetwork.isMasterClient && photonView.isMine) {
	                // Queue nearly empty: take the batch's leaders, add a single player left
	                // unshown if there is one, then either hold a runoff among the leaders or
	                // announce the only one. Trace with 6 players: batch 1 shows four; at its end
	                // leader A is kept and players 5 and 6 are shown; at that end leader B joins,
	                // so A and B get a runoff.
	                if (AllVPlayers.Count <= 1 && HaveTheWinner == false)
	                {
	                    AddWinnerFromSet();    
	                    if (AllVPlayers.Count == 1)
	                    {
	                        WinnerList.Add(AllVPlayers[0]);
	                        AllVPlayers.RemoveAt(0);
	                        WinnerList.Reverse();
	                    }

	                        if (WinnerList.Count > 1)
	                        {
	                            // AllVPlayers and WinnerList become the same list, so
	                            // CallForVoiting's removals empty WinnerList, and the next
	                            // AddWinnerFromSet refills it with only the runoff's leaders.
	                            AllVPlayers = WinnerList;
	                            CallForVoiting();
	                        }
	                        else
	                        {                    
	                            // ShowWin sets HaveTheWinner on every client and moves the voting
	                            // deadline 5 seconds ahead; at that deadline the master sends
	                            // state 5 through the branch below.
	                            photonView.RPC("ShowWin", PhotonTargets.All, WinnerList[0].photonView.owner.ID);
	                        }
	                }
	                else
	                {
	                    if(HaveTheWinner == false) {
	                    
		                    // Keep this batch's leaders and show the next batch from the queue.
		                    AddWinnerFromSet();  
		                    CallForVoiting();   
	                	} else {    
	                	photonView.RPC ("SetState", PhotonTargets.All, 5);
	                	}

	                }  
	                }
                    // Points restart for the next batch after being added to savePoints above.
                    localPlayer.Points = 0;

            }
            break;

        case LState.FINISHED:

            // Finished makes this reset run once; StartFight clears it for the next round.
            if (Finished == false)
            {
				wantJoinStatus = true;
                localPlayer.draw.moneta.gameObject.SetActive(false);
                // Saves the local drawing with its theme number and accumulated points before the
                // counters below are reset.
                TakeScreen();
                TG = false;
                TL = false;

                LobbyPlanes[0].SetActive(false);
                LobbyPlanes[1].SetActive(false);
                LobbyPlanes[2].SetActive(false);
                LobbyPlanes[3].SetActive(false);
                WinnerPanel.gameObject.SetActive(false);
                startVoitServer = false;
                HaveTheWinner = false;
                localPlayer.savePoints = 0;
                DiapEnd = 9;
                AllPlayer.Clear();
                listInSet.Clear();
                WinnerList.Clear();
                    localPlayer.draw.Bomb(false);

                    GameManager.singleton.roomInfo.SetActive(true);
                    GameManager.singleton.Timer.gameObject.SetActive(false);
                Finished = true;
                // After 5 seconds NextRound returns to START.
                Invoke("NextRound", 5);
            }

            break;
        } 
        KeysInput();
		
    }

	/// <summary>
	/// Encodes the local drawing as PNG and passes it as base64 to SavePics, with the theme number,
	/// a local time stamp and the points. Clients that are not logged in also write the PNG under
	/// persistentDataPath.
	/// </summary>
	public void TakeScreen(){
		Texture2D screenshot = localPlayer.draw.textureNew;
		byte[] screenshotBytes = screenshot.EncodeToPNG();
		string img64 = System.Convert.ToBase64String(screenshotBytes);
		GameManager.singleton.SavePics (img64, RandomValue.ToString(), System.DateTime.Now.ToString ("yyyy-MM-dd_HH-mm-ss"), localPlayer.savePoints);
		if (GameManager.singleton.logined) {
			return;
		} 
			string screenshotName = ScreenShotName (RandomValue, localPlayer.savePoints);
		System.IO.File.WriteAllBytes(screenshotName, screenshotBytes);
	}


	/// <summary>
	/// Builds persistentDataPath/scr-theme-score-time.png; theme 57 and score 12 give scr-57-12-
	/// followed by the local time as yyyy-MM-dd_HH-mm-ss.
	/// </summary>
	public static string ScreenShotName(int randValue, int score)
	{
		return string.Format("{0}/scr-{1}-{2}-{3}.png",
			Application.persistentDataPath,
			randValue,
			score,
			System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
	}



	/// <summary>
	/// Starts a 7 second countdown on every client, and closes and hides the room.
	/// </summary>
	public void HSTRT(){
		photonView.RPC ("StartCountdown", PhotonTargets.All, 
			PhotonNetwork.time + 7);
		PhotonNetwork.room.IsOpen = false;
		PhotonNetwork.room.IsVisible = false;
		photonView.RPC ("SetState", PhotonTargets.All, 2);

    }

    /// <summary>
    /// Called 5 seconds after FINISHED and only acts if the state is still FINISHED. Below 12
    /// players it reopens the room and makes it visible only if the visibility toggle is on.
    /// wantSend is set in every case, so the master sends a new theme.
    /// </summary>
    void NextRound()
    {
		wantSend = true;
        if (state == LState.FINISHED)
        {
            state = LState.START;

            if (PhotonNetwork.playerList.Length <12)
            {
                PhotonNetwork.room.IsOpen = true;
					if (GameManager.singleton.gVisible.isOn == true) {
					PhotonNetwork.room.IsVisible = true;
					}
            }		

        }

    }

    void clearMSG()
    {
        messagesGUI.text = string.Empty;
    }

    /// <summary>
    /// Formats seconds as mm:ss; 275 gives 04:35. It also drives the end sounds: at 00:09 with
    /// DiapEnd at 9 the end-round music starts, each displayed second from 00:09 down to 00:01
    /// plays EndSeconds once as DiapEnd steps down, and at 00:00 DiapEnd becomes -1 and EndRing
    /// plays. Because DiapEnd moves past each matched second, a second shown over many frames
    /// sounds only once.
    /// </summary>
    public string FormatTime(float time)
	{
		string minutes = Mathf.Floor (time / 60).ToString ("00");
		string seconds = Mathf.Floor (time % 60).ToString ("00");
		if (minutes == "00" && seconds == DiapEnd.ToString ("00"))
		{
			if(DiapEnd == 9) {
			AudioManager.instance.PlayMusic (MusicManager.singleton.endRoundTheme);
			}
			DiapEnd = DiapEnd - 1;
			if (DiapEnd >= 0)
			{
				AudioManager.instance.PlaySound2D(EndSeconds);
			}
			else if (DiapEnd == -1)
			{
				AudioManager.instance.PlaySound2D(EndRing);
			}
		}

		return minutes + ":" + seconds;
	}


	/// <summary>
	/// Moves every known player to the lobby spawn stored in its owner's spawn property, with
	/// Player disabled while the transform is set.
	/// </summary>
	void TeleportToLobby()
    {
        List<Player> list = GetAllPlayers();
        foreach (Player phg in list)
        {
	        	int spawn = (int)phg.photonView.owner.CustomProperties["spawn"];
	            phg.gameObject.GetComponent<Player>().enabled = false;
	            phg.transform.position = spawnToLobby[spawn].transform.position;
	            phg.transform.rotation = spawnToLobby[spawn].transform.rotation;
	            phg.gameObject.GetComponent<Player>().enabled = true;
        }

    }

	/// <summary>
	/// Takes up to four players from the front of AllVPlayers, shows them on planes 0 to 3 on every
	/// client and adds them to listInSet, then enables voting everywhere. A player whose owner is
	/// gone is still removed but not shown, so that plane stays hidden.
	/// </summary>
	void CallForVoiting(){
		            int amountPlayers = AllVPlayers.Count;
	                for (int i = 0; i < Mathf.Min(4, amountPlayers); i++)
	                {
	                    if (AllVPlayers[0].photonView.owner != null)
		                {
		                    photonView.RPC("ShowPic", PhotonTargets.All, i, AllVPlayers[0].photonView.owner.ID);
		                    listInSet.Add(AllVPlayers[0]);
		                }
		                AllVPlayers.RemoveAt(0);
	                }
	                photonView.RPC("canVoit", PhotonTargets.All);
	}

	/// <summary>
	/// Switches the local drawing from painting to voting and shows the coin object.
	/// </summary>
	[PunRPC]
	void canVoit(){
	    localPlayer.draw.isDraw = false;
		localPlayer.draw.canVote = true;
		localPlayer.draw.moneta.gameObject.SetActive(true);
	}

	/// <summary>
	/// Shows player p's drawing and nickname on plane i and zeroes that player's Points, so votes
	/// count from the start of this batch. p must be in AllPlayer.
	/// </summary>
	[PunRPC]
	void ShowPic(int i, int p)
	{
            GetPlayer(p).Points = 0;
            LobbyPlanes[i].SetActive(true);
            LobbyPlanes[i].GetComponent<Renderer>().material.mainTexture = GetPlayer(p).draw.textureNew;
            LobbyPlanes[i].GetComponent<VoitPlane>().id = p;
            LobbyPlanes[i].GetComponent<VoitPlane>().p = GetPlayer(p);
            LobbyPlanesText[i].text = GetPlayer(p).photonView.owner.NickName;	
	}
	
	/// <summary>
	/// Shows the winner's drawing, plays the win or end sound and settles the local score: the new
	/// total is GameManager's myLikes plus the points this client gathered during voting, and it is
	/// stored in the player's custom properties, through SaveMyScore and in ZPlayerPrefs. theplus
	/// stays 0 unless this client is the winner.
	/// </summary>
	[PunRPC]
	void ShowWin(int p){
    LobbyPlanes[0].SetActive(false);
    LobbyPlanes[1].SetActive(false);
    LobbyPlanes[2].SetActive(false);
    LobbyPlanes[3].SetActive(false);
    	HaveTheWinner = true;
		localPlayer.draw.canVote = false;
		localPlayer.draw.moneta.gameObject.SetActive(false);
		WinnerPanel.gameObject.SetActive(true);		
		WinnerPlane.GetComponent<Renderer>().material.mainTexture = GetPlayer(p).draw.textureNew;
		WinnerPlane.GetComponent<VoitPlane>().p = GetPlayer(p);
		WinnerText.text = GetPlayer(p).photonView.owner.NickName;
        WinnerLOGO.text = Language.Get("WLOGO");
        HaveTheWinner = true;
        int theplus = 0;
        if (GetPlayer(p).photonView.isMine)
        {
            theplus = theplus + localPlayer.savePoints;
            AudioManager.instance.PlaySound2D(fxWinner);
                GameManager.singleton.diamondFinal.text = "+ " + theplus;
                GameManager.singleton.DiamondFinalPanel.gameObject.SetActive(true);
        }else
        {
            AudioManager.instance.PlaySound2D(fxEnd);
        }

            WinnerPanel.gameObject.SetActive(true);
		WinnerPlane.GetComponent<Renderer>().material.mainTexture = GetPlayer(p).draw.textureNew;
		WinnerPlane.GetComponent<VoitPlane>().p = GetPlayer(p);
		WinnerText.text = GetPlayer(p).photonView.owner.NickName;
        WinnerLOGO.text = Language.Get("WLOGO");    
		GameManager.singleton.ScoreFinalPanel.gameObject.SetActive(true);
        int lastplus = GameManager.singleton.myLikes;
		GameManager.singleton.scoreFinal.text = "+" + localPlayer.savePoints.ToString();
		int addScore = lastplus + localPlayer.savePoints;
		ExitGames.Client.Photon.Hashtable hashtable = new ExitGames.Client.Photon.Hashtable {
			{ "score", addScore }
		};
		PhotonNetwork.player.SetCustomProperties (hashtable, null, false);
		GameManager.singleton.SaveMyScore (theplus, localPlayer.savePoints);
		ZPlayerPrefs.SetInt ("score", addScore);
		ZPlayerPrefs.Save ();
		GameManager.singleton.scoreText.text = addScore.ToString();
		// Gives the winner panel 5 seconds before the master's next voting tick sends FINISHED.
		startTimeVoiting = (float)PhotonNetwork.time + 5;           
	}

    /// <summary>
    /// Sorts the current batch with Player's own comparison, takes listInSet[0] as the leader and
    /// adds each following player whose Points equal the previous player's, up to all four.
    /// Example: with Points 5, 5, 3 after sorting, the first two are added. The batch is then
    /// emptied.
    /// </summary>
    void AddWinnerFromSet()
    {
        listInSet.Sort();  
        if (listInSet.Count > 1)
        {
            WinnerList.Add(listInSet[0]);
            if (listInSet[0].Points == listInSet[1].Points)
            {
                WinnerList.Add(listInSet[1]);

                if (listInSet.Count > 2 && listInSet[1].Points == listInSet[2].Points)
                {
                    WinnerList.Add(listInSet[2]);

                    if (listInSet.Count > 3 && listInSet[2].Points == listInSet[3].Points)
                    {
                        WinnerList.Add(listInSet[3]);
                    }
                }
            }
        }
        else
        {
            WinnerList.Add(listInSet[0]);
        }
        listInSet.Clear();
    }

    /// <summary>
    /// Gives player id one vote on every client through SyncLikes, if that player's owner is still
    /// present.
    /// </summary>
    public void AddVote( int id)
    {
		if (GetPlayer (id).photonView.owner != null) {
		photonView.RPC("SyncLikes", PhotonTargets.All, id);
	}

    }
	
	
    /// <summary>
    /// Shows the ping as one of three sprites: under 100 ms, 100 to 179 ms, and 180 ms or more.
    /// </summary>
    void Ping () {
		
	        // Take the ping of the local Client
				int i_ping = PhotonNetwork.GetPing();
				if (i_ping < 100) {
					GameManager.singleton.PingView.sprite = GameManager.singleton.pingState [0];
				} else if (i_ping < 180) {
					GameManager.singleton.PingView.sprite = GameManager.singleton.pingState [1];
				} else {
					GameManager.singleton.PingView.sprite = GameManager.singleton.pingState [2];
				}
			}

	/// <summary>
	/// Each vote adds one to the target's Points on every client; the owner adds them to savePoints
	/// when the batch ends.
	/// </summary>
	[PunRPC]
	void SyncLikes(int id)
	{
		AudioManager.instance.PlaySound2D (fxCoin);
		GetPlayer (id).Points++;
	}

    /// <summary>
    /// Buffered, so clients that join later also refresh the room label.
    /// </summary>
    public void SPub()
    {
        photonView.RPC("PUB", PhotonTargets.AllBuffered);
    }

    /// <summary>
    /// StartCountdown, SetTR and SetTV only store absolute PhotonNetwork.time deadlines; Update
    /// compares the clock against them each frame. The master casts the last two to float before
    /// sending them.
    /// </summary>
    [PunRPC]
	public void StartCountdown(double startTimestamp)
    {
        this.startTimestamp = startTimestamp;
	}	
	
    [PunRPC]
    public void SetTR(float timeRound)
    {
        startTimeRound = timeRound;
    }

    [PunRPC]
    public void SetTV(float timeVoit)
    {
        startTimeVoiting = timeVoit;
    }

    /// <summary>
    /// Labels the room public or private by its current visibility and shows the player count out
    /// of 12; rPrivate keeps the label for the connect and disconnect handlers.
    /// </summary>
    [PunRPC]
    public void PUB()
    {
        if (PhotonNetwork.room.IsVisible)
        {
            rPrivate = Language.Get("PUBLIC");
            GameManager.singleton.roomName.text = PhotonNetwork.room.Name + " (" + rPrivate + ") " + PhotonNetwork.playerList.Length.ToString() + "/12";
        }else
        {
            rPrivate = Language.Get("PRIVATE");
            GameManager.singleton.roomName.text = PhotonNetwork.room.Name + " (" + rPrivate + ") " + PhotonNetwork.playerList.Length.ToString() + "/12";
        }
    }

	/// <summary>
	/// Maps 1 to 5 onto START, COUNTDOWN, FIGHT, VOITING and FINISHED; any other value leaves the
	/// state unchanged.
	/// </summary>
	[PunRPC]
    public void SetState(int i)
    {
        if (i == 1)
        {
            state = LState.START;
        }
        if (i == 2)
        {
            state = LState.COUNTDOWN;
        }
        if (i == 3)
        {
            state = LState.FIGHT;
        }
        if (i == 4)
        {
            state = LState.VOITING;
        }
        if (i == 5)
        {
            state = LState.FINISHED;
        }
    }

    /// <summary>
    /// Prepares every client for drawing: shows the fight UI, selects the pen and starts a random
    /// main theme. For each Player-tagged object it activates the plane at its spawn index, labels
    /// it, resets its Points and registers it in AllPlayer. The local avatar then moves to its game
    /// spawn.
    /// </summary>
    public void StartFight()
    {
		localPlayer.draw.moneta.gameObject.SetActive (false);
		Finished = false;
		AllPlayer.Clear ();
		GameManager.singleton.roomInfo.SetActive (false);
		GameManager.singleton.Timer.gameObject.SetActive (true);
		GameManager.singleton.IventPanel.gameObject.SetActive (true);
		GameManager.singleton.ServerBTChangeTHM.SetActive (false);
		localPlayer.draw.SetTool (1);
		localPlayer.draw.Type = BrushType.Pen;
		localPlayer.draw.canPaint = true;
		AudioManager.instance.PlayMusic (MusicManager.singleton.mainTheme [Random.Range (0, MusicManager.singleton.mainTheme.Length)]);
        GameObject[] Passengers = GameObject.FindGameObjectsWithTag("Player");
        gameTime = 0;
        int spawn = 0;       
        foreach (GameObject pass in Passengers)
        {
            if (pass != null)
            {
                Player phg = pass.GetComponent<Player>();
				spawn = (int)phg.photonView.owner.CustomProperties["spawn"];
                Planes[spawn].SetActive(true);
				TextPlanes[spawn].text = phg.photonView.owner.NickName;
                phg.currentPosition = spawn;
                phg.Points = 0;

                // AllPlayer was cleared above; Add throws if two objects share an owner ID.
                AllPlayer.Add(phg.photonView.owner.ID, phg);

				phg.draw.EnablePlane (spawn);
            }
        }

		int newSp1 = (int)localPlayer.photonView.owner.CustomProperties["spawn"];
        localPlayer.enabled = false;
		localPlayer.transform.position = spawnToGame[newSp1].transform.position;
		localPlayer.transform.rotation = spawnToGame[newSp1].transform.rotation;
		localPlayer.enabled = true;
        AudioManager.instance.PlaySound2D(fxStart);
    }

    /// <summary>
    /// Hides the drawing planes with their colliders disabled, clears their name labels and
    /// textures, and resets gameTime.
    /// </summary>
    public void StopFight()
    {

        foreach(GameObject go in Planes)
            {
				go.GetComponent<MeshCollider> ().enabled = false;
				go.SetActive (false);
            }

        foreach( Text t in TextPlanes)
        {
            t.text = string.Empty;
        }

        foreach (MeshRenderer rend in PlanesTexture)
        {
            rend.material.mainTexture = null;
        }
        gameTime = 0;

    }


    /// <summary>
    /// Throws KeyNotFoundException for an ID that is not in AllPlayer, such as one that has
    /// disconnected.
    /// </summary>
    public static Player GetPlayer(int _playerID)
    {
        return AllPlayer[_playerID];
    }

    /// <summary>
    /// Returns a new list in ascending ID order, so callers may remove from it without changing
    /// AllPlayer.
    /// </summary>
    public static List<Player> GetAllPlayers()
    {
        return AllPlayer.Values.ToList();
    }

    /// <summary>
    /// Any client that becomes master switches to auto start and hides the visibility toggle; the
    /// master's theme text turns green.
    /// </summary>
    public void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {
		autoStart = true;
		GameManager.singleton.gVisible.gameObject.SetActive (false);
        PUB();
		if (PhotonNetwork.isMasterClient == true) {
			GameManager.singleton.Theme.color = Color.green;
		}
    }

    /// <summary>
    /// Updates the counts and plays the door sound. A join before the fight sends everyone back to
    /// START (buffered by the master), which cancels a running countdown; the room closes at 12
    /// players or reopens below that.
    /// </summary>
    public void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
		GameManager.singleton.roomName.text = PhotonNetwork.room.Name+ " (" + rPrivate + ") " + PhotonNetwork.playerList.Length.ToString() + "/12";
		GameManager.singleton.roomPlayersHeader.text = Language.Get("TPL") + " " + PhotonNetwork.playerList.Length.ToString() + "/12";
		AudioManager.instance.PlaySound2D(fxDoor);
		if (state == LState.START || state == LState.COUNTDOWN){
		if(PhotonNetwork.isMasterClient)
			photonView.RPC ("SetState", PhotonTargets.AllBuffered, 1);

				state = LState.START;

            if (PhotonNetwork.playerList.Length >= 12)
            {
                PhotonNetwork.room.IsOpen = false;
                PhotonNetwork.room.IsVisible = false;
            }
            else
            {
                PhotonNetwork.room.IsOpen = true;
				if (GameManager.singleton.gVisible.isOn == true) {
					PhotonNetwork.room.IsVisible = true;
				}
            }

		}
    }

    /// <summary>
    /// Drops the player from AllPlayer so GetPlayer no longer finds it. Before the fight, a leave
    /// also resets everyone to START and reopens the room.
    /// </summary>
    public void OnPhotonPlayerDisconnected(PhotonPlayer disconnetedPlayer)
    {
        AllPlayer.Remove(disconnetedPlayer.ID);
		GameManager.singleton.roomName.text = PhotonNetwork.room.Name + " (" + rPrivate + ") " + PhotonNetwork.playerList.Length.ToString() + "/12";
		GameManager.singleton.roomPlayersHeader.text = Language.Get("TPL") + " " + PhotonNetwork.playerList.Length.ToString() + "/12";
		if (state == LState.START || state == LState.COUNTDOWN)
		{
			if(PhotonNetwork.isMasterClient)
				photonView.RPC ("SetState", PhotonTargets.AllBuffered, 1);
			
			state = LState.START;
            PhotonNetwork.room.IsOpen = true;
			if (GameManager.singleton.gVisible.isOn == true) {
				PhotonNetwork.room.IsVisible = true;
			}

		}
    }
}
