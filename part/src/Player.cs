using ExitGames.Client.Photon;
using System;
using System.Linq;
using UnityEngine;

public class Player : Photon.MonoBehaviour, IComparable<Player>
{
    public Draw draw;
    public int typeGame;
    public bool canControll = true;
    public int savePoints;
    public int Points;
    public int currentPosition;
    public float sensitivity = 2;

    void Start()
    {
        if (photonView.isMine)
        {
            // Takes the lowest place of the twelve that no other player of the room holds.
            int spawn = 0;
            while (PhotonNetwork.otherPlayers.Any(o => o.CustomProperties["spawn"] is int s && s == spawn))
            {
                spawn++;
            }
            photonView.owner.SetCustomProperties(new Hashtable { { "spawn", spawn } });
        }
    }

    // The mouse turns the body about the vertical and the head (child 0, with the camera) up and down.
    void Update()
    {
        if (photonView.isMine && canControll)
        {
            transform.Rotate(0, Input.GetAxis("Mouse X") * sensitivity, 0);
            transform.GetChild(0).Rotate(-Input.GetAxis("Mouse Y") * sensitivity, 0, 0);
        }
    }

    // Highest Points first.
    public int CompareTo(Player other)
    {
        return other.Points.CompareTo(Points);
    }
}
