/*
 * Shows the menu character wearing the cap, hair, glasses and skin texture whose indices
 * GameManager's singleton stores, and registers itself there.
 */
using UnityEngine;

public class MenuMeshPlayer : MonoBehaviour {

    public GameObject[] capList;
    public GameObject[] hairList;
    public GameObject[] glassesList;
    public Texture2D[] skinList;
    public SkinnedMeshRenderer skin;

	void Start () {

		GameManager.singleton.mPlayerMenu = this;
		// Each stored index must fall within its array, or an exception ends Start early.
		capList [GameManager.singleton.capIndex].SetActive (true);
		hairList [GameManager.singleton.hairIndex].SetActive (true);
		glassesList [GameManager.singleton.glassesIndex].SetActive (true);
		skin.material.mainTexture = skinList [GameManager.singleton.skinIndex];
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
