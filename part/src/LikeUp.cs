/*
 * Attaches itself under the LIKEPANEL object when started, and destroys itself once disabled.
 */
using UnityEngine;

public class LikeUp : MonoBehaviour {

	// Use this for initialization
	void Start () {
		this.gameObject.GetComponent < Transform > ().SetParent (GameObject.Find ("LIKEPANEL").GetComponent < Transform > (), false);
	}
	void OnDisable () {
		Destroy (this.gameObject);
	}
}
