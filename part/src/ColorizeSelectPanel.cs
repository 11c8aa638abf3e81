/*
 * Switches between two tabs: set1 or set2 shows one panel, hides the other, and colors its button
 * with selected1 and the other button with unselecte2.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorizeSelectPanel : MonoBehaviour
{
    public GameObject panel1,panel2;
    public Image bt1, bt2;
    public Color selected1, unselecte2;

    public void set1()
    {
        bt1.color = selected1;
        bt2.color = unselecte2;
        panel1.SetActive(true);
        panel2.SetActive(false);
    }

     public void set2()
    {
        bt1.color = unselecte2;
        bt2.color = selected1;
        panel2.SetActive(true);
        panel1.SetActive(false);
    }
}
