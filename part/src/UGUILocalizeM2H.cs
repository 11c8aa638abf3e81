/*
 * Sets this object's UI Text to the string that Language returns for key from the Localisation
 * sheet, refreshing on enable, on Start and on ChangedLanguage; without a Text, the RawImage's
 * object is renamed instead.
 */
using UnityEngine;
using UnityEngine.UI;


[AddComponentMenu("UI/LocalizeM2H")]
[RequireComponent(typeof(Text))]
public class UGUILocalizeM2H : MonoBehaviour
{
    public string key;
    private string sheet = "Localisation";

    public UGUILocalizeM2H()
    {
    }

    private void OnEnable()
    {
        Localize();
    }

    private void Start()
    {
        Localize();
    }

    /// <summary>
    /// The code argument is ignored; Localize reads the current language through Language.Get.
    /// </summary>
    public void ChangedLanguage(LanguageCode code)
    {
        Localize();
    }

    public void Localize()
    {
        Text label = base.GetComponent<Text>();
        RawImage label2 = base.GetComponent<RawImage>();
        // An empty key clears the label without a lookup; an empty sheet falls back to the
        // one-argument Language.Get.
        string text = string.IsNullOrEmpty(this.key)? string.Empty : !string.IsNullOrEmpty(this.sheet)?Language.Get(this.key, this.sheet): Language.Get(this.key);
        if (label != null)
        {
            label.text = text;
        }
        else if (label2 != null)
        {
            label2.name = text;
        }
    }
}
