// Stand-in for UnityEngine.EventSystems: no input module runs. EventTrigger keeps its entries,
// whose callbacks the host or a test invokes; a GraphicRaycaster (UnityEngine.UI) answers which
// graphics lie under a screen point, and EventSystem asks the raycasters.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get { return FindObjectOfType<EventSystem>(); } }

        /// <summary>True when a raycaster finds a graphic under the touch (or the mouse, for no touch).</summary>
        public bool IsPointerOverGameObject(int pointerId)
        {
            Vector2 at = Input.mousePosition;
            for (int i = 0; i < Input.touchCount; i++) if (Input.GetTouch(i).fingerId == pointerId) at = Input.GetTouch(i).position;
            var data = new PointerEventData(this) { position = at };
            var results = new List<RaycastResult>();
            foreach (GraphicRaycaster raycaster in FindObjectsOfType<GraphicRaycaster>().Where(r => r.enabled)) raycaster.Raycast(data, results);
            return results.Count > 0;
        }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public enum EventTriggerType { PointerExit, PointerDown, PointerUp }

    public class EventTrigger : MonoBehaviour
    {
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerDown;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();
    }
}
