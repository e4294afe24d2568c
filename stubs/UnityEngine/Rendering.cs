// Stand-in for Unity's scene components that draw or animate (RectTransform, Canvas, Camera,
// Animator, Animation, ParticleSystem, renderers, Material, Mesh) and for Screen and Input.
// Nothing is drawn: they keep what is set on them and answer plainly. The camera maps world and
// screen points with real arithmetic for a plain perspective or orthographic camera; the screen
// has a fixed size; Input answers what the host has set (SetMouse, PressKey, SetTouches).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        /// <summary>Gives the object a RectTransform in place of its Transform, if it has none.</summary>
        internal static RectTransform Ensure(GameObject go)
        {
            if (go.transform is RectTransform rt) return rt;
            rt = new RectTransform();
            go.transform.ReplaceWith(rt);
            return rt;
        }

        internal void CopyTo(RectTransform other)
        {
            other.anchorMin = anchorMin;
            other.anchorMax = anchorMax;
            other.pivot = pivot;
            other.sizeDelta = sizeDelta;
        }

        private Rect ParentRect { get { return parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f); } }

        /// <summary>The point of the parent's rect that the anchors name, where anchoredPosition starts.</summary>
        private Vector2 AnchorReference
        {
            get
            {
                Rect p = ParentRect;
                return new Vector2(p.x + Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x) * p.width,
                    p.y + Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y) * p.height);
            }
        }

        public Vector2 anchoredPosition
        {
            get { return (Vector2)localPosition - AnchorReference; }
            set
            {
                Vector2 at = AnchorReference + value;
                localPosition = new Vector3(at.x, at.y, localPosition.z);
            }
        }

        public Rect rect
        {
            get
            {
                Rect p = ParentRect;
                float w = (anchorMax.x - anchorMin.x) * p.width + sizeDelta.x;
                float h = (anchorMax.y - anchorMin.y) * p.height + sizeDelta.y;
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);
        }

        /// <summary>The screen point on the rect's plane, in the rect's local space.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 world = screenPoint;
            if (cam != null)
            {
                float depth = (Quaternion.Inverse(cam.transform.rotation) * (rect.position - cam.transform.position)).z;
                world = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, depth));
            }
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }
    }

    public class Canvas : Behaviour, IRectTransformed
    {
        public Camera worldCamera;
    }

    public static class Screen
    {
        public static int width { get { return 1080; } }
        public static int height { get { return 1920; } }
        public static int sleepTimeout { get; set; }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public bool orthographic;
        public float orthographicSize = 5f;

        /// <summary>The first enabled camera on an active object tagged MainCamera.</summary>
        public static Camera main
        {
            get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera")); }
        }

        private float Aspect { get { return (float)Screen.width / Screen.height; } }

        private float HalfHeightAt(float depth)
        {
            return orthographic ? orthographicSize : depth * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
        }

        /// <summary>Pixels from the bottom left; z is the depth in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfH = HalfHeightAt(local.z);
            if (halfH == 0f) return new Vector3(Screen.width / 2f, Screen.height / 2f, local.z);
            float x = local.x / (halfH * Aspect);
            float y = local.y / halfH;
            return new Vector3((x + 1f) / 2f * Screen.width, (y + 1f) / 2f * Screen.height, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float halfH = HalfHeightAt(position.z);
            float x = (position.x / Screen.width * 2f - 1f) * halfH * Aspect;
            float y = (position.y / Screen.height * 2f - 1f) * halfH;
            return transform.position + transform.rotation * new Vector3(x, y, position.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, orthographic ? 0f : 1f));
            Vector3 origin = orthographic ? near : transform.position;
            return new Ray(origin, orthographic ? transform.forward : near - origin);
        }
    }

    public struct AnimatorStateInfo
    {
        private readonly string state;

        internal AnimatorStateInfo(string state) { this.state = state; }

        /// <summary>True for the state last played.</summary>
        public bool IsName(string name) { return state == name; }
    }

    /// <summary>Keeps its parameters; Play records the state. No controller graph runs.</summary>
    public class Animator : Behaviour
    {
        private static readonly Dictionary<int, string> hashes = new Dictionary<int, string>();
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        private string state = string.Empty;

        public static int StringToHash(string name)
        {
            int hash = 0;
            foreach (char ch in name) hash = unchecked(hash * 31 + ch);
            hashes[hash] = name;
            return hash;
        }

        private static string NameOf(int hash) { return hashes.TryGetValue(hash, out string n) ? n : hash.ToString(); }

        private T Get<T>(string name) { return parameters.TryGetValue(name, out object v) && v is T t ? t : default(T); }

        public void SetBool(string name, bool value) { parameters[name] = value; }
        public void SetFloat(string name, float value) { parameters[name] = value; }

        /// <summary>Moves the parameter toward the value by the share deltaTime is of dampTime.</summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime)
        {
            float current = GetFloat(name);
            SetFloat(name, dampTime <= 0f ? value : current + (value - current) * Mathf.Clamp01(deltaTime / dampTime));
        }
        public void SetInteger(string name, int value) { parameters[name] = value; }
        public void SetTrigger(string name) { parameters[name] = true; }
        public bool GetBool(string name) { return Get<bool>(name); }
        public float GetFloat(string name) { return Get<float>(name); }

        public void Play(string stateName) { state = stateName; }
        public void Play(int stateNameHash) { state = NameOf(stateNameHash); }
        public void PlayInFixedTime(string stateName) { state = stateName; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(state); }
    }

    public class Animation : Behaviour
    {
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    public class Material : Object
    {
        public Color color = Color.white;
    }

    public class Mesh : Object
    {
        public Bounds bounds;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh = new Mesh();
        public Mesh mesh { get { return sharedMesh; } }
    }

    public class Renderer : Component
    {
        public Material material = new Material();
        public string sortingLayerName = "Default";
        public int sortingOrder;

        /// <summary>The mesh's bounds (from a MeshFilter or skinned mesh beside it) in world space.</summary>
        public Bounds bounds
        {
            get
            {
                Mesh mesh = this is SkinnedMeshRenderer s ? s.sharedMesh : GetComponent<MeshFilter>()?.sharedMesh;
                Bounds local = mesh == null ? new Bounds(Vector3.zero, Vector3.zero) : mesh.bounds;
                return Bounds.OfBox(transform, local.center, local.size);
            }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public bool flipX;
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh = new Mesh();
    }

    public class TrailRenderer : Renderer { }

    public enum KeyCode { A, D, Escape }

    public enum TouchPhase { Began }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    /// <summary>Answers what the host has set: the pointer, keys pressed this frame, touches.</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        private static Touch[] touches = new Touch[0];

        static Input() { Engine.Resetting += Reset; }

        public static Vector3 mousePosition { get; private set; }
        public static int touchCount { get { return touches.Length; } }

        public static Touch GetTouch(int index) { return touches[index]; }
        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }

        /// <summary>Host: moves the pointer.</summary>
        public static void SetMouse(Vector3 position) { mousePosition = position; }

        /// <summary>Host: presses a key (down for the next frame) or releases it.</summary>
        public static void PressKey(KeyCode key, bool pressed)
        {
            if (!pressed) { held.Remove(key); return; }
            if (held.Add(key)) down.Add(key);
        }

        /// <summary>Host: the touches on the screen, until set again.</summary>
        public static void SetTouches(params Touch[] current) { touches = current; }

        internal static void EndFrame() { down.Clear(); }

        private static void Reset()
        {
            held.Clear();
            down.Clear();
            touches = new Touch[0];
            mousePosition = Vector3.zero;
        }
    }
}
