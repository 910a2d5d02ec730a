// Stand-in for the UI parts src/ touches: CanvasGroup, Sprite, UnityEngine.UI (Image, Button), TMPro.TMP_Text and UnityEngine.EventSystems.
using System;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public sealed class Sprite : Object
    {
    }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1f;
    }

    public class Button : MonoBehaviour
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public bool interactable { get; set; } = true;
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.MonoBehaviour
    {
        public string text { get; set; } = "";
        public float alpha { get; set; } = 1f;
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current => FindObjectsByType<EventSystem>(FindObjectsSortMode.None).FirstOrDefault(e => e.enabled);

        public bool IsPointerOverGameObject() => Input.OverUI;

        /// <summary>
        /// Both overloads return the same host-set flag and ignore the pointer id. Unity checks the
        /// given pointer.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId) => Input.OverUI;
    }
}
