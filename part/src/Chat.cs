/*
 * Runs the room chat and the guessing round of croc mode. Every line goes by RPC to all players,
 * and the master client checks each line from others against the current word. A correct guess or
 * the end of time ends the round on every client and opens the score. Players other than the
 * painter then get like buttons, whose votes add points to the painter.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class Chat : Photon.MonoBehaviour
{
    public static Chat SystemChat;
    public Text Messages;
    public int guessPoints = 10;

    // Croc mode: the word being drawn, whether the master takes guesses, and this player's points of the round.
    public int WORDCROC;
    public bool readyWin;
    public int localCrocPoints;
    int painter;

    void Start()
    {
        SystemChat = this;
        GameManager.singleton.KeyBoardChat.onEndEdit.AddListener(Send);
    }

    void OnDestroy()
    {
        GameManager.singleton.KeyBoardChat.onEndEdit.RemoveListener(Send);
    }

    // The chat line is done: a line that is not empty goes to the room, and the controls come back.
    void Send(string text)
    {
        if (text.Trim().Length > 0)
        {
            // The sender's ID travels with the line so the master can tell a guess from its own
            // messages.
            photonView.RPC("ChatLine", PhotonTargets.All, PhotonNetwork.player.ID, PhotonNetwork.player.NickName, text);
        }
        // The field is cleared and the controls restored even when the line was blank, e.g. "   "
        // trims to empty and is not sent.
        GameManager.singleton.KeyBoardChat.text = string.Empty;
        if (LevelManager.instance != null)
        {
            LevelManager.instance.PCChat = false;
        }
        else
        {
            CrocManager.singleton.PCChat = false;
        }
        GameManager.singleton.LocalPlayer().canControll = true;
    }

    string Word()
    {
        // The key is built from the word number, e.g. WORDCROC 12 gives "CR12".
        return Language.Get("CR" + WORDCROC.ToString(), "CRC");
    }

    [PunRPC]
    void ChatLine(int sender, string nick, string text)
    {
        Messages.text += nick + ": " + text + "\n";
        if (readyWin && PhotonNetwork.isMasterClient && sender != PhotonNetwork.player.ID && string.Equals(text.Trim(), Word(), StringComparison.OrdinalIgnoreCase))
        {
            // Cleared before the RPC so a second correct line in the same round does not score
            // again.
            readyWin = false;
            photonView.RPC("Guessed", PhotonTargets.All, PhotonNetwork.player.ID, sender);
            // The guesser becomes the master client, so the guess checks move to that player.
            PhotonNetwork.SetMasterClient(PhotonNetwork.otherPlayers.First(p => p.ID == sender));
        }
    }

    [PunRPC]
    void Guessed(int painterId, int guesser)
    {
        if (guesser == PhotonNetwork.player.ID)
        {
            localCrocPoints += guessPoints;
        }
        GameManager.singleton.WinnerName.text = PhotonNetwork.playerList.First(p => p.ID == guesser).NickName;
        GameManager.singleton.PanelWinner.SetActive(true);
        EndRound(painterId);
        CrocManager.singleton.Wins();
    }

    // Time is up: everyone is told the word.
    public void SystemInfo()
    {
        readyWin = false;
        photonView.RPC("TimeUp", PhotonTargets.All, PhotonNetwork.player.ID);
    }

    [PunRPC]
    void TimeUp(int painterId)
    {
        Messages.text += Language.Get("CINFO") + ": " + Word() + "\n";
        EndRound(painterId);
    }

    // After a round the score is shown, and the players who guessed may like the picture.
    void EndRound(int painterId)
    {
        painter = painterId;
        CrocManager.singleton.showScore = true;
        // The painter's ID is kept for BTLike and BTDislike, and the painter gets no like buttons.
        GameManager.singleton.LikeButtons.SetActive(painterId != PhotonNetwork.player.ID);
    }

    public void BTLike()
    {
        photonView.RPC("Liked", PhotonTargets.All, painter, 1);
    }

    public void BTDislike()
    {
        photonView.RPC("Liked", PhotonTargets.All, painter, -1);
    }

    [PunRPC]
    void Liked(int painterId, int delta)
    {
        if (painterId == PhotonNetwork.player.ID)
        {
            // Only the painter's own client adds the point, while every client shows the popup.
            localCrocPoints += delta;
        }
        GameObject popup = new GameObject("LikeUp");
        popup.AddComponent<Text>().text = delta > 0 ? "+1" : "-1";
        popup.AddComponent<LikeUp>();
    }
}
