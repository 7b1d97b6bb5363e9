// Stand-in for the Unity engine API (UnityEngine.UI, UnityEngine.Events and RectOffset), written from the game's
// callers, not from Unity's source. Nothing is drawn; the components only hold their state.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        public int top;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    // Listeners added at run time; Instantiate gives a clone a fresh, empty event.
    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);

        public void Invoke()
        {
            foreach (UnityAction listener in listeners.ToArray()) listener();
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
        public float fillAmount = 1f;
    }

    // A click is onClick.Invoke(); the host checks interactable (and that the button is active) first.
    public class Button : MonoBehaviour
    {
        public bool interactable = true;
        public UnityEvent onClick { get; set; } = new UnityEvent();
    }

    public class VerticalLayoutGroup : MonoBehaviour
    {
        public float spacing;
        public RectOffset padding = new RectOffset();

        public void SetLayoutVertical() { }
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
