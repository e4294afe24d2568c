// Stand-in for Unity UI (UnityEngine.UI) and UnityEngine.Events: components that keep what is
// set on them; nothing is drawn. A button's onClick runs its listeners when invoked. UI components
// live on a RectTransform; a GraphicRaycaster finds the graphics whose rect holds a screen point.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void RemoveListener(UnityAction call) { listeners.Remove(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke() { foreach (UnityAction a in listeners.ToArray()) a(); }
    }

    public class UnityEvent<T>
    {
        private readonly List<UnityAction<T>> listeners = new List<UnityAction<T>>();
        public void AddListener(UnityAction<T> call) { listeners.Add(call); }
        public void Invoke(T arg) { foreach (UnityAction<T> a in listeners.ToArray()) a(arg); }
    }

    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour, IRectTransformed
    {
        public Color color = Color.white;
        public bool raycastTarget = true;

        public RectTransform rectTransform { get { return (RectTransform)transform; } }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
        public bool fillClockwise = true;

        /// <summary>Sizes the rect to the sprite's pixels.</summary>
        public void SetNativeSize()
        {
            if (sprite != null) rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
        }
    }

    /// <summary>Lines as the text's newlines break it; nothing wraps, as nothing is laid out.</summary>
    public class TextGenerator
    {
        private readonly Text owner;
        internal TextGenerator(Text owner) { this.owner = owner; }
        public int lineCount { get { return string.IsNullOrEmpty(owner.text) ? 0 : owner.text.Split('\n').Length; } }
    }

    public class Text : Graphic
    {
        public string text = string.Empty;

        public TextGenerator cachedTextGenerator { get { return new TextGenerator(this); } }
    }

    public class Selectable : MonoBehaviour, IRectTransformed
    {
        public bool interactable = true;

        public Animator animator { get { return GetComponent<Animator>(); } }
        public Image image { get { return GetComponent<Image>(); } }
    }

    public class ScrollRect : MonoBehaviour, IRectTransformed
    {
    }

    /// <summary>Finds the graphics under a screen point, topmost first, among its object's children.</summary>
    public class GraphicRaycaster : MonoBehaviour
    {
        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Vector3 at = eventData.position;
            foreach (Graphic g in GetComponentsInChildren<Graphic>().Reverse())
            {
                if (!g.enabled || !g.raycastTarget) continue;
                Vector2 local = g.rectTransform.InverseTransformPoint(at);
                Rect r = g.rectTransform.rect;
                if (local.x >= r.x && local.x <= r.x + r.width && local.y >= r.y && local.y <= r.y + r.height)
                    resultAppendList.Add(new RaycastResult { gameObject = g.gameObject });
            }
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        private float current;
        public float minValue = 0f;
        public float maxValue = 1f;
        public SliderEvent onValueChanged = new SliderEvent();

        /// <summary>Clamped to the slider's range, as the real control does.</summary>
        public float value
        {
            get { return current; }
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (v == current) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }
    }
}
