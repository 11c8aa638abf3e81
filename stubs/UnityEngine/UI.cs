// Stand-in for the game engine's UI (Unity's UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems): texts, images, toggles, buttons, input fields and their events.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// Has no RemoveListener or RemoveAllListeners, both of which Unity's UnityEvent has.
    /// </summary>
    public class UnityEvent
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { calls.Add(call); }
        public void Invoke() { foreach (UnityAction c in calls.ToArray()) c(); }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { calls.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { calls.Remove(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> c in calls.ToArray()) c(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour { public Color color = Color.white; }
    public class Text : Graphic { public string text = ""; }
    public class Image : Graphic { public Sprite sprite; }
    public class RawImage : Graphic { }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
        protected bool Usable { get { return isActiveAndEnabled && interactable; } }
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
        public void OnSubmit(BaseEventData eventData) { if (Usable) onClick.Invoke(); }
    }

    public class Toggle : Selectable
    {
        bool on;
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value) return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }
        public void OnSubmit(BaseEventData eventData) { if (Usable) isOn = !isOn; }
    }

    public class InputField : Selectable
    {
        public string text = "";
        public bool isFocused { get; private set; }
        public UnityEvent<string> onEndEdit = new UnityEvent<string>();
        public void ActivateInputField() { isFocused = true; }
        // Ends the edit, as the player's Enter in the field does.
        public void DeactivateInputField()
        {
            isFocused = false;
            onEndEdit.Invoke(text);
        }
    }
}
