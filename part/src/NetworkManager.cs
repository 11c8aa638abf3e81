/*
 * Persists across scene loads; after Connect, joins a random Photon room from the lobby, then
 * loads scene 1.
 */
using UnityEngine;

public class NetworkManager : MonoBehaviour {

	// Use this for initialization
	void Awake () {
		DontDestroyOnLoad (this.transform.gameObject);
	}

	void Connect () {
		PhotonNetwork.ConnectUsingSettings("v1.0");
	}

	void OnJoinedLobby () {
		PhotonNetwork.JoinRandomRoom();
	}

	void OnPhotonRandomJoinFailed () {
		// A null name lets Photon pick a unique room name.
		PhotonNetwork.CreateRoom(null);
	}

	void OnJoinedRoom () {
		Application.LoadLevel(1);
	}
}
