/*
 * Shows a frame-rate figure on screen: a coroutine updates the label from a single frame's
 * deltaTime, or sets it to Pause when timeScale isn't 1, and OnGUI draws it.
 */
using System.Collections;
using UnityEngine;

public class FPS : MonoBehaviour
{
    IEnumerator Start()
    {
        GUI.depth = 2;
        while (true)
        {
            if (Time.timeScale == 1)
            {
                yield return new WaitForSeconds(.05f);
                // A one-frame reading taken after the 0.05 s wait, not an average.
                count = 1 / Time.deltaTime;
                label = "FPS :" + Mathf.Round(count);
            }
            else
            {
                label = "Pause";
            }
            yield return new WaitForSeconds(.5f);
        }
    }

    float count;

    void OnGUI()
    {
        GUI.Label(new Rect(5, 75, 100, 25), label);
    }
    string label = string.Empty;
}
