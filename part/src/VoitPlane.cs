/*
 * Casts a vote for its id through the level manager when Vote is called.
 */
using UnityEngine;

public class VoitPlane : MonoBehaviour
{
    public int id;
    public Player p;

    public void Vote()
    {
        LevelManager.instance.AddVote(id);
    }
}
