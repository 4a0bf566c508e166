/*
 * Stand-in for the Unity engine, its UI, EventSystems and TextMeshPro: a plain engine that keeps a
 * scene and runs frames, not a renderer. Only the members that the plugin, the example host and the
 * tests call are here. GameObjects keep a name, layer, hierarchy, active state and components;
 * Engine.RunFrame advances Time.unscaledTime and calls Update on every live, enabled and active
 * MonoBehaviour. Destroy takes an object out of the scene at once, and a destroyed object compares
 * equal to null, as in the engine. Camera.Render draws nothing, so a captured texture stays blank.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        private string objectName;
        internal bool destroyed;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = ReferenceEquals(x, null) || x.destroyed;
            bool yNull = ReferenceEquals(y, null) || y.destroyed;
            return xNull || yNull ? xNull && yNull : ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }
        /// <summary>
        /// Plain reference equality, so a destroyed object does not equal null here; Unity's Equals
        /// uses the same null check as ==, so there it does.
        /// </summary>
        public override bool Equals(object other) { return ReferenceEquals(this, other); }
        public override int GetHashCode() { return base.GetHashCode(); }

        public static void Destroy(Object obj)
        {
            // Takes the object out at once, so it is already gone on the next line; Unity defers
            // the destruction to the end of the current frame.
            if (obj != null) obj.DestroyNow();
        }

        internal virtual void DestroyNow() { destroyed = true; }

        /// <summary>The stand-in loads no scenes, so every object already survives.</summary>
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>Copies the hierarchy and its components; references inside the copy point at the copy.</summary>
        public static GameObject Instantiate(GameObject original)
        {
            Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
            GameObject copy = GameObject.Copy(original, null, copies);
            foreach (Object made in copies.Values)
            {
                for (Type type = made.GetType(); made is Component && type != typeof(Object); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        Object value = field.GetValue(made) as Object;
                        if (!ReferenceEquals(value, null) && copies.TryGetValue(value, out Object replacement))
                            field.SetValue(made, replacement);
                    }
                }
            }
            copy.name = original.name + "(Clone)";
            copy.Wake();
            return copy;
        }

        public static GameObject Instantiate(GameObject original, Transform parent, bool instantiateInWorldSpace)
        {
            // The copy's Awake runs inside Instantiate before the parent is set, even when that
            // parent is inactive; Unity sets the parent first and runs Awake only if the copy ends
            // up active in the hierarchy.
            GameObject copy = Instantiate(original);
            copy.transform.SetParent(parent, instantiateInWorldSpace);
            return copy;
        }

        internal Object ShallowCopy() { return (Object)MemberwiseClone(); }
    }

    /// <summary>The stand-in's own calls that play the engine's main loop.</summary>
    public static class Engine
    {
        /// <summary>Runs one frame: time moves on by <paramref name="seconds"/>, then every live MonoBehaviour updates.</summary>
        public static void RunFrame(float seconds)
        {
            Time.unscaledTime += seconds;
            foreach (GameObject go in GameObject.live.ToArray())
            {
                foreach (Component component in go.components.ToArray())
                {
                    MonoBehaviour behaviour = component as MonoBehaviour;
                    // Only Update is called; Unity also calls Start once before a behaviour's
                    // first Update, and LateUpdate after all Updates, and neither runs here.
                    if (behaviour != null && behaviour.isActiveAndEnabled) Call(behaviour, "Update");
                }
            }
        }

        /// <summary>Destroys every live object, as when the game quits; time goes on.</summary>
        public static void Reset()
        {
            foreach (GameObject go in GameObject.live.ToArray()) Object.Destroy(go);
        }

        internal static void Call(object target, string method)
        {
            MethodInfo info = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (info != null) info.Invoke(target, null);
        }
    }

    public static class Time
    {
        /// <summary>
        /// Moves only when Engine.RunFrame adds to it; Unity's advances with real time from frame
        /// to frame.
        /// </summary>
        public static float unscaledTime { get; internal set; }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public int layer { get; set; }
        public bool activeSelf { get; private set; }

        private GameObject(string name, bool active)
        {
            this.name = name;
            activeSelf = active;
            live.Add(this);
        }

        /// <summary>A new root object; typeof(RectTransform) among the components makes its transform a RectTransform.</summary>
        public GameObject(string name, params Type[] components) : this(name, true)
        {
            Type transformType = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? typeof(RectTransform) : typeof(Transform);
            AddComponent(transformType);
            foreach (Type type in components)
                if (type != transformType) AddComponent(type);
        }

        public Transform transform { get { return (Transform)components[0]; } }

        public bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            // Only sets the flag and runs any Awake still pending; Unity also calls OnEnable or
            // OnDisable on the behaviours whose active state changes.
            activeSelf = value;
            Wake();
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            Wake();
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
                if (component is T match) return match;
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component component in components)
                if (component is T match) found.Add(match);
            return found.ToArray();
        }

        /// <summary>Components of this object and its descendants, depth first.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default(T);
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            found.AddRange(GetComponents<T>());
            foreach (Transform child in transform.children) child.gameObject.Collect(found, includeInactive);
        }

        /// <summary>The first live object with that name that is active in the hierarchy.</summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject go in live)
                if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        internal static T FindActive<T>() where T : Behaviour
        {
            foreach (GameObject go in live)
                foreach (Component component in go.components)
                    if (component is T match && match.isActiveAndEnabled) return match;
            return null;
        }

        /// <summary>Runs Awake once on each component that has not had it, while the object is active.</summary>
        internal void Wake()
        {
            if (!activeInHierarchy) return;
            foreach (Component component in components.ToArray())
            {
                MonoBehaviour behaviour = component as MonoBehaviour;
                if (behaviour == null || behaviour.awoken) continue;
                behaviour.awoken = true;
                Engine.Call(behaviour, "Awake");
            }
            foreach (Transform child in transform.children.ToArray()) child.gameObject.Wake();
        }

        internal static GameObject Copy(GameObject source, Transform parent, Dictionary<Object, Object> copies)
        {
            GameObject copy = new GameObject(source.name, source.activeSelf) { layer = source.layer };
            copies[source] = copy;
            foreach (Component component in source.components)
            {
                // The copy is memberwise, so lists and arrays held in fields stay shared with the
                // source, and Instantiate's remap does not look inside them; Unity gives the clone
                // its own copies of serialized fields, with references inside them remapped too.
                Component made = (Component)component.ShallowCopy();
                made.gameObject = copy;
                if (made is MonoBehaviour behaviour) behaviour.awoken = false;
                copy.components.Add(made);
                copies[component] = made;
            }
            copy.transform.children = new List<Transform>();
            copy.transform.parentTransform = null;
            copy.transform.SetParent(parent, false);
            foreach (Transform child in source.transform.children) Copy(child.gameObject, copy.transform, copies);
            return copy;
        }

        internal override void DestroyNow()
        {
            foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyNow();
            transform.SetParent(null, false);
            foreach (Component component in components) component.destroyed = true;
            destroyed = true;
            live.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }

        internal override void DestroyNow()
        {
            // Any component is removed, components[0] included, after which transform returns
            // whatever component comes next; Unity refuses to destroy a Transform and logs an
            // error.
            gameObject.components.Remove(this);
            destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
        public bool isActiveAndEnabled { get { return this != null && enabled && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
    }

    public class Transform : Component
    {
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();

        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get { return parentTransform; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (newParent != null) newParent.children.Add(this);
            // Keeps world position and rotation only; Unity with worldPositionStays also changes
            // localScale to keep the world scale.
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
            }
            gameObject.Wake();
        }

        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.TransformPoint(localPosition); }
            set { localPosition = parent == null ? value : parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parent == null ? localRotation : parent.rotation * localRotation; }
            set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 inParent = localPosition + localRotation * Vector3.Scale(localScale, point);
            return parent == null ? inParent : parent.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 inParent = parent == null ? point : parent.InverseTransformPoint(point);
            Vector3 scaled = Quaternion.Inverse(localRotation) * (inParent - localPosition);
            return new Vector3(scaled.x / localScale.x, scaled.y / localScale.y, scaled.z / localScale.z);
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// Stored apart from localPosition, which this stub never derives from it, so it does not
        /// move the rect in GetWorldCorners; in Unity setting it moves localPosition relative to
        /// the anchors.
        /// </summary>
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set
            {
                Vector2 change = value - offsetMin;
                sizeDelta = sizeDelta - change;
                anchoredPosition = anchoredPosition + Vector2.Scale(change, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set
            {
                Vector2 change = value - offsetMax;
                sizeDelta = sizeDelta + change;
                anchoredPosition = anchoredPosition + Vector2.Scale(change, pivot);
            }
        }

        /// <summary>The rect's size: its sizeDelta plus the part of the parent's rect between its anchors.</summary>
        private Vector2 Size()
        {
            RectTransform parentRect = parent as RectTransform;
            return parentRect == null ? sizeDelta : sizeDelta + Vector2.Scale(anchorMax - anchorMin, parentRect.Size());
        }

        /// <summary>Bottom-left, top-left, top-right and bottom-right corners in world space.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Vector2 size = Size();
            Vector2 min = Vector2.zero - Vector2.Scale(pivot, size);
            fourCornersArray[0] = TransformPoint(new Vector3(min.x, min.y, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(min.x, min.y + size.y, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(min.x + size.x, min.y + size.y, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(min.x + size.x, min.y, 0f));
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 zero { get { return new Vector2(0f, 0f); } }
        public static Vector2 one { get { return new Vector2(1f, 1f); } }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
        public static Vector2 Scale(Vector2 a, Vector2 b) { return new Vector2(a.x * b.x, a.y * b.y); }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0f); }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
        public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
        public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }

        private static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }

        internal static Vector3 Rotate(float x, float y, float z, float w, Vector3 v)
        {
            Vector3 u = new Vector3(x, y, z);
            Vector3 t = Cross(u, v) * 2f;
            return v + t * w + Cross(u, t);
        }
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

        /// <summary>Degrees about z, then x, then y, as the engine applies them.</summary>
        public static Quaternion Euler(float x, float y, float z)
        {
            float toHalfRadians = (float)Math.PI / 360f;
            Quaternion qx = new Quaternion((float)Math.Sin(x * toHalfRadians), 0f, 0f, (float)Math.Cos(x * toHalfRadians));
            Quaternion qy = new Quaternion(0f, (float)Math.Sin(y * toHalfRadians), 0f, (float)Math.Cos(y * toHalfRadians));
            Quaternion qz = new Quaternion(0f, 0f, (float)Math.Sin(z * toHalfRadians), (float)Math.Cos(z * toHalfRadians));
            return qy * qx * qz;
        }

        public static Quaternion Inverse(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
                a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v) { return Vector3.Rotate(q.x, q.y, q.z, q.w, v); }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
        public static Color black { get { return new Color(0f, 0f, 0f, 1f); } }
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static implicit operator Color32(Color c)
        {
            return new Color32((byte)Math.Round(Mathf.Clamp01(c.r) * 255f), (byte)Math.Round(Mathf.Clamp01(c.g) * 255f),
                (byte)Math.Round(Mathf.Clamp01(c.b) * 255f), (byte)Math.Round(Mathf.Clamp01(c.a) * 255f));
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public class RectOffset
    {
        public int left, right, top, bottom;

        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public static class Mathf
    {
        public static float Min(float a, float b) { return Math.Min(a, b); }
        public static float Max(float a, float b) { return Math.Max(a, b); }
        public static int Clamp(int value, int min, int max) { return Math.Max(min, Math.Min(max, value)); }
        public static float Clamp01(float value) { return Math.Max(0f, Math.Min(1f, value)); }
        public static int RoundToInt(float f) { return (int)Math.Round(f); }
    }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }
    public enum RenderTextureFormat { ARGB32 }
    public enum TextureFormat { ARGB32 = 5 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum TextAnchor { UpperLeft, UpperCenter }

    /// <summary>A camera that renders nothing: Render only clears its target to the background colour.</summary>
    public sealed class Camera : Behaviour
    {
        public bool orthographic, allowHDR, allowMSAA, useOcclusionCulling;
        public float nearClipPlane, farClipPlane, depth, aspect, orthographicSize;
        public int cullingMask = -1;
        public RenderTexture targetTexture;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor;

        /// <summary>The first enabled camera that is active in the scene.</summary>
        public static Camera main { get { return GameObject.FindActive<Camera>(); } }

        public void Render()
        {
            // With any clear flags but SolidColor the target is left as it was; Unity would clear
            // to the skybox and draw the scene in either case.
            if (targetTexture != null && clearFlags == CameraClearFlags.SolidColor)
                for (int i = 0; i < targetTexture.pixels.Length; i++) targetTexture.pixels[i] = backgroundColor;
        }
    }

    public sealed class RenderTexture : Object
    {
        internal readonly int width, height;
        internal readonly Color32[] pixels;

        public static RenderTexture active;

        private RenderTexture(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }

        /// <summary>
        /// Always allocates a new texture of zeroed pixels; Unity may hand back a pooled texture
        /// whose contents are undefined.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) { return new RenderTexture(width, height); }
        /// <summary>
        /// Destroys the texture; Unity returns it to the pool for a later GetTemporary.
        /// </summary>
        public static void ReleaseTemporary(RenderTexture temp) { Destroy(temp); }
    }

    public sealed class Texture2D : Object
    {
        private readonly int width;
        private readonly Color32[] pixels;
        public TextureWrapMode wrapMode;
        public FilterMode filterMode;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            pixels = new Color32[width * height];
        }

        /// <summary>Copies the rect from the active render texture into this texture at the given place.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            // With no active render texture, from is null and the read throws; Unity reads from
            // the screen in that case.
            RenderTexture from = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    pixels[(destY + y) * width + destX + x] = from.pixels[((int)source.y + y) * from.width + (int)source.x + x];
        }

        /// <summary>Uploads to the graphics card in the engine; there is none here.</summary>
        public void Apply() { }

        public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            // Pivot and pixelsPerUnit are dropped; Unity's sprite keeps them and exposes them as
            // its pivot and pixelsPerUnit.
            return new Sprite { texture = texture, rect = rect };
        }
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
        public Camera worldCamera;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { listeners.Add(call); }

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray()) call();
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public bool preserveAspect;
    }

    public struct Navigation
    {
        public enum Mode { None, Automatic = 3 }
        public Mode mode;
    }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, disabledColor;
        public float colorMultiplier, fadeDuration;
    }

    /// <summary>A click is onClick.Invoke(): the stand-in has no pointer input.</summary>
    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent { }

        public Graphic targetGraphic;
        public Navigation navigation = new Navigation { mode = Navigation.Mode.Automatic };
        public ColorBlock colors;
        public ButtonClickedEvent onClick { get; private set; } = new ButtonClickedEvent();
    }

    public class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }
        public enum ScreenMatchMode { MatchWidthOrHeight }

        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution;
        public ScreenMatchMode screenMatchMode;
        public float matchWidthOrHeight;
    }

    public class GraphicRaycaster : MonoBehaviour { }

    public class RectMask2D : MonoBehaviour { }

    public class ScrollRect : MonoBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }

        public bool horizontal = true, vertical = true, inertia = true;
        public MovementType movementType = MovementType.Elastic;
        /// <summary>
        /// Plain fields here; in Unity verticalNormalizedPosition scrolls the content when set and
        /// follows it when read.
        /// </summary>
        public float scrollSensitivity = 1f, decelerationRate = 0.135f, verticalNormalizedPosition;
        public RectTransform viewport, content;
    }

    public class GridLayoutGroup : MonoBehaviour
    {
        public enum Constraint { Flexible, FixedColumnCount }

        public RectOffset padding = new RectOffset(0, 0, 0, 0);
        public Vector2 spacing, cellSize = new Vector2(100f, 100f);
        public Constraint constraint;
        public int constraintCount = 2;
        public TextAnchor childAlignment;
    }

    public class ContentSizeFitter : MonoBehaviour
    {
        public enum FitMode { Unconstrained, PreferredSize }

        public FitMode horizontalFit, verticalFit;
    }

    public static class LayoutRebuilder
    {
        /// <summary>Layout only places what the renderer draws, and the stand-in draws nothing.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        /// <summary>The live EventSystem, if one is active and enabled.</summary>
        public static EventSystem current { get { return GameObject.FindActive<EventSystem>(); } }

        public GameObject currentSelectedGameObject { get; private set; }

        /// <summary>
        /// Only stores the object; Unity also sends deselect and select events to the old and new
        /// selection.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
    }

    public class StandaloneInputModule : MonoBehaviour { }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    public enum TextAlignmentOptions { Left = 257, Center = 514 }
    public enum TextOverflowModes { Overflow, Ellipsis }

    public class TMP_FontAsset : Object { }

    public static class TMP_Settings
    {
        /// <summary>TextMeshPro reads it from its settings asset; the stand-in ships no fonts.</summary>
        public static TMP_FontAsset defaultFontAsset { get { return null; } }
    }

    public class TMP_Text : Graphic
    {
        public string text;
        public float fontSize = 36f;
        public TextAlignmentOptions alignment = TextAlignmentOptions.Left;
        public bool enableWordWrapping = true;
        public TextOverflowModes overflowMode;
        public TMP_FontAsset font;
    }

    public class TextMeshProUGUI : TMP_Text { }
}
