/*
 * Runs full multi-player sessions against the host's Photon rooms, data server and chat server.
 * Join, Login, Vote and Ask are the shared steps, and s.Until polls a condition while the session
 * advances. Text reads any GameManager UI text by field name through reflection, States reads each
 * player's round state, and Sheet reads a language file. The painter and croc tests follow a round
 * from joining to the next round and check the scores by tracing the votes and guesses. The login
 * and chat tests cross-check the client against requests sent straight to the servers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using dataCenter;
using UnityEngine;
using Xunit;

public class RoundTests
{
    /// <summary>
    /// Holds a texture reference between two separate p2.Run calls so the later call can compare
    /// identity.
    /// </summary>
    static Texture shown;

    /// <summary>
    /// Waits until the player is in level 1 with a room, then gives the room callbacks half a
    /// second to settle.
    /// </summary>
    static void Join(Session s, PlayerDomain p)
    {
        p.Click("Play");
        Assert.True(s.Until(() => p.Run(() => Application.loadedLevel == 1 && PhotonNetwork.room != null)));
        s.Run(0.5f);
    }

    /// <summary>
    /// Does not wait for an answer, so callers poll either logined or the MSG text.
    /// </summary>
    static void Login(Session s, PlayerDomain p, string name, string password)
    {
        p.Type("loginName", name);
        p.Type("loginPassword", password);
        p.Click("Login");
    }

    // Asks the data server through a dataSender of its own and waits for the reply.
    static string Ask(Session s, Action<dataSender, Action<string>> send, dataSender ds = null)
    {
        // A login test passes the same sender for every request so that later calls go out under
        // the account it logged in with. Other tests get a fresh one per call.
        ds = ds ?? new dataSender("127.0.0.1", s.Data.DataPort);
        string reply = null;
        send(ds, r => reply = r);
        // The reply is set only by the callback, and the callback fires only when
        // GameManager.Deliver processes the sender's data, so it is called on every poll. If no
        // reply arrives, Until returns false and the assert fails.
        Assert.True(s.Until(() => { GameManager.Deliver(ds); return reply != null; }));
        return reply;
    }

    static int Id(PlayerDomain p) { return p.Run(() => PhotonNetwork.player.ID); }

    /// <summary>
    /// The field name is passed in as the lambda's argument, so the reflection runs in the player's
    /// domain against its own GameManager.singleton.
    /// </summary>
    static string Text(PlayerDomain p, string field) { return p.Run(f => ((UnityEngine.UI.Text)typeof(GameManager).GetField(f).GetValue(GameManager.singleton)).text, field); }

    /// <summary>
    /// Read from the test's output folder, with one "KEY=word" entry per line, as the THM and CRC
    /// checks compare.
    /// </summary>
    static string[] Sheet(string name) { return File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages", name + ".txt")); }

    static string[] States(Session s) { return s.Players.Select(p => p.State()).ToArray(); }

    static bool All(Session s, string state) { return States(s).All(x => x == state); }

    static void Vote(Session s, PlayerDomain voter, PlayerDomain painter)
    {
        // Passes the painter's Photon ID into the voter's domain and finds the index of the active
        // lobby plane whose VoitPlane carries that ID. The click then goes to "LobbyPlane" plus
        // that index.
        s.ClickAt(voter, voter.Run(id => "LobbyPlane" + Array.FindIndex(LevelManager.instance.LobbyPlanes, o => o.activeSelf && o.GetComponent<VoitPlane>().id == id), Id(painter)));
    }

    [Fact]
    public void PlayJoinsOrCreatesTheRoomAndTheRoomTextsFollowJoinersAndTheLeavingMaster()
    {
        using (Session s = Game.Start("painter", 3))
        {
            PlayerDomain p1 = s.Players[0], p2 = s.Players[1], p3 = s.Players[2];
            Join(s, p1);
            // The first joiner creates Room1, and the text shows it alone in the room.
            Assert.Equal("Room1 (public) 1/12", Text(p1, "roomName"));
            Join(s, p2);
            Join(s, p3);
            Assert.All(s.Players, p => Assert.Equal("Room1 (public) 3/12", Text(p, "roomName")));
            // The theme was sent buffered, so the late joiners have it too; each player took its own place.
            Assert.All(s.Players, p => Assert.Equal(Text(p1, "Theme"), Text(p, "Theme")));
            // The sorted spawn values must be exactly 0, 1 and 2, so no two players share a place.
            Assert.Equal(new[] { 0, 1, 2 }, s.Players.Select(p => p.Run(() => (int)PhotonNetwork.player.CustomProperties["spawn"])).OrderBy(x => x));
            // The master leaves through the options' exit: the lowest ID left takes over.
            s.Tap(p1, KeyCode.Escape);
            p1.Click("EscButton");
            s.Tap(p1, KeyCode.Return);
            Assert.True(s.Until(() => Text(p2, "roomName") == "Room1 (public) 2/12" && Text(p3, "roomName") == "Room1 (public) 2/12"));
            // The leaver is back in level 3 with the menu panel showing and no room.
            Assert.True(p1.Run(() => Application.loadedLevel == 3 && GameManager.singleton.MenuPanel.activeSelf && PhotonNetwork.room == null));
            Assert.True(p2.Run(() => PhotonNetwork.isMasterClient && GameManager.singleton.Theme.color == Color.green));
            // p3 now sees only its own Player object and p2's.
            Assert.Equal(2, p3.Run(() => GameObject.FindGameObjectsWithTag("Player").Length));
        }
    }

    [Fact]
    public void PainterRoundRunsFromStartToFinishedWithATieVotedAgainAndEachSetsVotesCountedOnce()
    {
        using (Session s = Game.Start("painter", 5))
        {
            PlayerDomain p1 = s.Players[0], p2 = s.Players[1], p3 = s.Players[2], p4 = s.Players[3], p5 = s.Players[4];
            // Logs in first, so that the winner's data can be checked on the data server later.
            Login(s, p1, "ann", "pw");
            Assert.True(s.Until(() => p1.Run(() => GameManager.singleton.logined)));
            foreach (PlayerDomain p in s.Players) Join(s, p);
            Assert.True(s.Until(() => All(s, "COUNTDOWN")));
            Assert.True(s.Until(() => All(s, "FIGHT"), 0.5f));
            int key = p1.Run(() => LevelManager.instance.RandomValue);
            // The theme shown must be the THM sheet's word for the master's drawn key.
            Assert.Contains("WORD" + key + "=" + Text(p1, "Theme"), Sheet("THM"));
            s.Stroke(new[] { p1 }, Game.MyPlane, 0.2f, 0.5f, 0.8f, 0.5f);
            // Within 4 to 12 seconds the picture reaches the others, on the painter's plane.
            Assert.True(s.Until(() => p2.Run(spawn => Game.Inked(Game.Art((Texture2D)LevelManager.instance.PlanesTexture[spawn].material.mainTexture)) > 70,
                p1.Run(() => (int)PhotonNetwork.player.CustomProperties["spawn"])), 0.5f));
            Assert.True(s.Until(() => All(s, "VOITING"), 1));
            s.Run(0.5f);
            // Four pictures a set: P5's waits for the next.
            Vote(s, p1, p2);
            Vote(s, p2, p1);
            Vote(s, p3, p1);
            Vote(s, p4, p2);
            Vote(s, p5, p3);
            // Two each: the two pictures are voted on again, with P5's.
            Assert.True(s.Until(() => p3.Run(() => LevelManager.instance.LobbyPlanes.Count(o => o.activeSelf)) == 0, 0.5f));
            Assert.True(s.Until(() => p3.Run(() => LevelManager.instance.LobbyPlanes.Count(o => o.activeSelf)) == 3));
            // Second set: p1 gets votes from p2, p3 and p5, p2 from p1, and p5 from p4. Totals are
            // p1 2+3=5, p2 2+1=3, p3 1, p4 0 and p5 1.
            Vote(s, p1, p2);
            Vote(s, p2, p1);
            Vote(s, p3, p1);
            Vote(s, p4, p5);
            Vote(s, p5, p1);
            Assert.True(s.Until(() => All(s, "FINISHED"), 0.5f));
            string ann = p1.Run(() => PhotonNetwork.player.NickName);
            Assert.All(s.Players, p => Assert.Equal(ann, p.Run(() => LevelManager.instance.WinnerText.text)));
            // Each player's score is the votes its picture got in the sets it was shown in.
            Assert.Equal("+5 + 5", Text(p1, "scoreFinal") + " " + Text(p1, "diamondFinal"));
            Assert.Equal("+3 +1 +0 +1", string.Join(" ", new[] { p2, p3, p4, p5 }.Select(p => Text(p, "scoreFinal"))));
            // The logged-in winner's score and picture reach the data server; a guest's picture is written as a PNG.
            s.Run(1);
            // Queries for user "1": one picture stored, fields 3 and 4 of the user data both 5,
            // and field 5 of the picture 5.
            Assert.Equal("1", Ask(s, (ds, done) => ds.getPicsCount("1", done)));
            Assert.Equal("5;5", string.Join(";", Ask(s, (ds, done) => ds.getUserData("1", done)).Split(';').Skip(3).Take(2)));
            Assert.Equal("5", Ask(s, (ds, done) => ds.getPic("1", 0, false, "", done)).Split(';')[5]);
            // p3 is a guest, so its picture is looked for as one PNG in its own
            // persistentDataPath, named after the theme key.
            Assert.Single(Directory.GetFiles(p3.Run(() => Application.persistentDataPath), "scr-" + key + "-1-*.png"));
            // Each player goes on to the next round five seconds after its own end of the round.
            Assert.True(s.Until(() => !States(s).Contains("FINISHED"), 0.5f));
            Assert.All(s.Players, p => Assert.Equal(0, Game.Errors(p)));
        }
    }

    /// <summary>
    /// Every player joins, and the croc round starts once the master is shown the word choice.
    /// </summary>
    static void Croc(Session s)
    {
        foreach (PlayerDomain p in s.Players) Join(s, p);
        Assert.True(s.Until(() => s.Players[0].Run(() => GameManager.singleton.PanelSelectThm.activeSelf)));
    }

    [Fact]
    public void CrocRoundGuessedInTheChatGivesPointsLikesDiamondsAndTheNextPainter()
    {
        using (Session s = Game.Start("croc", 4))
        {
            PlayerDomain p1 = s.Players[0], p2 = s.Players[1], p3 = s.Players[2], p4 = s.Players[3];
            Croc(s);
            // The master is offered the sheet's words for the drawn key and the two after it.
            int key = p1.Run(() => CrocManager.singleton.RandomWords);
            // Each button word is paired with key, key+1 and key+2 in turn, and every "CRn=word"
            // built that way must be a line of the CRC sheet.
            Assert.Subset(new HashSet<string>(Sheet("CRC")), new HashSet<string>(p1.Run(() => new[] { GameManager.singleton.BtSelect1.text, GameManager.singleton.BtSelect2.text, GameManager.singleton.BtSelect3.text }).Select((w, i) => "CR" + (key + i) + "=" + w)));
            p1.Click("Word3");
            Assert.True(s.Until(() => All(s, "ROUND"), 0.5f));
            // Word3 picks the third offer, so every player records key + 2.
            Assert.All(s.Players, p => Assert.Equal(key + 2, p.Run(() => Chat.SystemChat.WORDCROC)));
            s.Stroke(new[] { p1 }, p => "CrocPlane", 0.3f, 0.5f, 0.7f, 0.5f);
            // More than 30 inked pixels on p2's croc plane means the stroke has been synced.
            Assert.True(s.Until(() => p2.Run(() => Game.Inked(Game.Art((Texture2D)CrocManager.singleton.Plane.GetComponent<MeshRenderer>().material.mainTexture))) > 30));
            // Each sync loads into the one texture the plane shows.
            p2.Run(() => { shown = CrocManager.singleton.Plane.GetComponent<MeshRenderer>().material.mainTexture; return 0; });
            s.Run(1.2f);
            // After more syncs the plane must still show the same texture object.
            Assert.True(p2.Run(() => ReferenceEquals(shown, CrocManager.singleton.Plane.GetComponent<MeshRenderer>().material.mainTexture)));
            s.Tap(p2, KeyCode.Return);
            // A wrong guess sent through the chat leaves every player in ROUND.
            p2.Type("KeyBoardChat", "wrong");
            s.Run(0.5f);
            Assert.True(All(s, "ROUND"));
            s.Tap(p3, KeyCode.Return);
            // The theme text upper-cased is accepted as the right guess.
            p3.Type("KeyBoardChat", Text(p1, "Theme").ToUpper());
            Assert.True(s.Until(() => All(s, "FINISHED")));
            s.Run(0.3f);
            string guesser = p3.Run(() => PhotonNetwork.player.NickName);
            Assert.All(s.Players, p => Assert.Equal(guesser, Text(p, "WinnerName")));
            // The guesser becomes master and holds 10 croc points.
            Assert.True(p3.Run(() => PhotonNetwork.isMasterClient && Chat.SystemChat.localCrocPoints == 10));
            // The like buttons stay hidden only for p1, the painter.
            Assert.Equal("False True True True", string.Join(" ", s.Players.Select(p => p.Run(() => GameManager.singleton.LikeButtons.activeSelf))));
            s.Tap(p2, KeyCode.E);
            s.Tap(p4, KeyCode.E);
            s.Tap(p3, KeyCode.Q);
            s.Run(0.2f);
            // After the two E taps and the one Q tap, the painter has 1 croc point, and p2's
            // LIKEPANEL holds one child per tap.
            Assert.Equal(1, p1.Run(() => Chat.SystemChat.localCrocPoints));
            Assert.Equal(3, p2.Run(() => GameObject.Find("LIKEPANEL").transform.childCount));
            Assert.True(s.Until(() => All(s, "START"), 0.5f));
            s.Run(0.3f);
            // Final scores: painter +1, guesser +10, and p2, who guessed wrong, 0.
            Assert.Equal("+1 +10 0", Text(p1, "scoreFinal") + " " + Text(p3, "scoreFinal") + " " + Text(p2, "scoreFinal"));
            Assert.Equal("1", Text(p3, "DiamondsText"));
            // No LikeUp objects remain on p2 once the next round starts.
            Assert.Equal(0, p2.Run(() => Engine.Objects.Count(o => o.name == "LikeUp")));
            // The guesser draws next.
            Assert.True(s.Until(() => p3.Run(() => GameManager.singleton.PanelSelectThm.activeSelf)));
            Assert.All(s.Players, p => Assert.Equal(0, Game.Errors(p)));
        }
    }

    [Fact]
    public void CrocRoundTimedOutShowsTheWordAndPassesTheMasterWithoutALeave()
    {
        using (Session s = Game.Start("croc", 4))
        {
            Croc(s);
            // Nobody picks: the round takes the first word.
            Assert.True(s.Until(() => All(s, "ROUND"), 0.5f));
            // With no guess the round must run out by itself, so this wait is longer than the
            // others.
            Assert.True(s.Until(() => All(s, "FINISHED"), 1, 400));
            s.Run(0.3f);
            // Gets the CRC word for the master's key, which is the first word offered.
            string word = s.Players[0].Run(() => Language.Get("CR" + CrocManager.singleton.RandomWords, "CRC"));
            Assert.All(s.Players, p => Assert.Equal("The word was: " + word, Text(p, "NobodyText")));
            Assert.All(s.Players, p => Assert.EndsWith("The word was: " + word + "\n", p.Run(() => Chat.SystemChat.Messages.text)));
            // Mastership passes to the second player although nobody left, and no player sees the
            // leave panel.
            Assert.True(s.Players[1].Run(() => PhotonNetwork.isMasterClient));
            Assert.All(s.Players, p => Assert.False(p.Run(() => GameManager.singleton.PanelLeave.activeSelf)));
        }
    }

    [Fact]
    public void LoginShowsTheAccountAndSendsTheStatusAndTheFriendList()
    {
        using (Session s = Game.Start("painter", 1))
        {
            PlayerDomain p = s.Players[0];
            dataSender bob = new dataSender("127.0.0.1", s.Data.DataPort), ann = new dataSender("127.0.0.1", s.Data.DataPort);
            // The login reply starts with the account ID, which the friend requests below use.
            string bobId = Ask(s, (ds, done) => ds.login("0", "bob", "pw", "1", done), bob).Split(';')[0];
            string annId = Ask(s, (ds, done) => ds.login("0", "ann", "pw", "1", done), ann).Split(';')[0];
            // Ann's data is set to 2 and 7, which the client later shows as 2 diamonds and 7
            // likes.
            Ask(s, (ds, done) => ds.setUserData(2, 7, done), ann);
            Ask(s, (ds, done) => ds.friendRequest(annId, done), bob);
            Ask(s, (ds, done) => ds.friendRequestAccept(bobId, done), ann);
            // Listens on the chat server as bob, so it can receive ann's status.
            chatClient listener = new chatClient("127.0.0.1", s.Data.ChatPort, bobId, "");
            Login(s, p, "ann", "nope");
            // A wrong password must first show the failure text.
            Assert.True(s.Until(() => Text(p, "MSG") == "Login failed"));
            Login(s, p, "ann", "pw");
            Assert.True(s.Until(() => Text(p, "DiamondsText") == "2"));
            // The successful login clears the failure text.
            Assert.Empty(Text(p, "MSG"));
            Assert.Equal(7, p.Run(() => GameManager.singleton.myLikes));
            // chatClient drops what is sent before it is connected.
            System.Threading.Thread.Sleep(1000);
            Join(s, p);
            Assert.True(s.Until(() => Text(p, "FriendListText") == "bob"));
            // Bob's listener must receive ann's status message naming Room1, sent once she is in
            // the room.
            Assert.True(s.Until(() => listener.getMessages().Contains(annId + ":^7^,0&Room1")));
            listener.close();
        }
    }

    [Fact]
    public void ChatLineReachesEveryPlayerAndGivesTheControlsBack()
    {
        using (Session s = Game.Start("painter", 2))
        {
            PlayerDomain p1 = s.Players[0], p2 = s.Players[1];
            Join(s, p1);
            Join(s, p2);
            // Reports whether the chat input is open and whether the local player can move.
            Func<string> control = () => LevelManager.instance.PCChat + " " + LevelManager.instance.localPlayer.canControll;
            s.Tap(p2, KeyCode.Return);
            // Return opens the chat and takes the controls away.
            Assert.Equal("True False", p2.Run(control));
            p2.Type("KeyBoardChat", "hello");
            string line = p2.Run(() => PhotonNetwork.player.NickName) + ": hello\n";
            // Sending the line closes the chat and gives the controls back at once.
            Assert.Equal("False True", p2.Run(control));
            s.Frame();
            // One frame later every player's chat shows the line with the sender's nickname.
            Assert.All(s.Players, p => Assert.Equal(line, p.Run(() => Chat.SystemChat.Messages.text)));
            s.Tap(p2, KeyCode.Return);
            // A message of only a space is not sent, and the controls still come back.
            p2.Type("KeyBoardChat", " ");
            s.Run(0.3f);
            Assert.Equal("False True", p2.Run(control));
            Assert.All(s.Players, p => Assert.Equal(line, p.Run(() => Chat.SystemChat.Messages.text)));
        }
    }
}
