// Stand-in for Unity's UI (not Unity itself): canvas, rect transforms, events, buttons, images,
// TextMeshPro texts and the event system, as data that the scripts set and the host reads.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// For a Screen Space Overlay canvas (cam null) the rect's world position is in pixels, so
        /// the local point is the screen point less that position, over its scale.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            var scale = rect.lossyScale;
            var offset = screenPoint - (Vector2)rect.position;
            localPoint = new Vector2(offset.x / scale.x, offset.y / scale.y);
            return true;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> m_listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => m_listeners.Add(call);
        public void RemoveAllListeners() => m_listeners.Clear();

        public void Invoke()
        {
            foreach (var listener in m_listeners.ToArray())
                listener();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        internal static bool s_pointerOverUI;

        /// <summary>
        /// The first event system in the scene.
        /// </summary>
        public static EventSystem current => FindFirstObjectByType<EventSystem>();

        public bool IsPointerOverGameObject() => s_pointerOverUI;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Image : Graphic
    {
    }


    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : Events.UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text { get; set; } = "";
    }
}

namespace UnityEngine.Scripting
{
    /// <summary>
    /// Only imported by the scripts; here so the namespace exists.
    /// </summary>
    public sealed class PreserveAttribute : Attribute
    {
    }
}

namespace Unity
{
    /// <summary>
    /// Only imported by the scripts; here so the namespace exists.
    /// </summary>
    internal static class Namespace
    {
    }
}

namespace Unity.Behavior
{
    /// <summary>
    /// Only imported by the scripts; here so the namespace exists.
    /// </summary>
    internal static class Namespace
    {
    }
}

namespace Unity.Netcode
{
    /// <summary>
    /// Only imported by the scripts; here so the namespace exists.
    /// </summary>
    internal static class Namespace
    {
    }
}

namespace Unity.Collections
{
    /// <summary>
    /// Only imported by the scripts; here so the namespace exists.
    /// </summary>
    internal static class Namespace
    {
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    /// <summary>
    /// Only imported by the scripts; here so the namespace exists.
    /// </summary>
    internal static class Namespace
    {
    }
}
