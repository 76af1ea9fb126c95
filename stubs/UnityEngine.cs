// Stand-in for the Unity engine (UnityEngine), which cannot run here: only the members that the
// project calls, doing what Unity does with them, and Engine, the host's handle on the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    internal bool destroyed;
    string _name;
    public virtual string name { get => _name; set => _name = value; }
    public static implicit operator bool(Object obj) => obj != null && !obj.destroyed;

    // after t seconds of scaled time, at the end of a frame
    public static void Destroy(Object obj, float t = 0) => Engine.destroys.Add((Time.time + t, (GameObject)obj));

    /// <summary>
    /// Only a GameObject original is handled here. Unity also accepts a component and returns the
    /// clone's matching component.
    /// </summary>
    public static T Instantiate<T>(T original, Transform parent = null) where T : Object => (T)(Object)Engine.Clone(original as GameObject, parent);

    internal Object Copy() => (Object)MemberwiseClone();
}

public class GameObject : Object
{
    public readonly Transform transform;
    public string tag = "Untagged";
    internal readonly List<Component> components = new List<Component>();

    public GameObject(string name)
    {
        this.name = name;
        Engine.Objects.Add(this);
        transform = AddComponent<Transform>();
    }

    public bool activeSelf { get; internal set; } = true;
    public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    /// <summary>
    /// Only activation sends messages here: switching an object off sends no OnDisable to its
    /// behaviours or its children's, as Unity does.
    /// </summary>
    public void SetActive(bool value)
    {
        bool was = activeInHierarchy;
        activeSelf = value;
        if (!was && activeInHierarchy)
        {
            Engine.Activate(this);
        }
    }

    public T AddComponent<T>() where T : Component, new()
    {
        T component = new T { gameObject = this };
        components.Add(component);
        if (component is MonoBehaviour behaviour && activeInHierarchy)
        {
            Engine.Wake(behaviour);
        }
        return component;
    }

    public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();

    /// <summary>
    /// Inactive children are searched here as well, whereas Unity's form without an includeInactive
    /// argument returns only components on active objects.
    /// </summary>
    public T GetComponentInChildren<T>() where T : class =>
        GetComponent<T>() ?? transform.children.Select(c => c.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);

    public static GameObject Find(string name) => Engine.Objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public string tag => gameObject.tag;
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
    public T GetComponentInChildren<T>() where T : class => gameObject.GetComponentInChildren<T>();
}

public class Behaviour : Component
{
    /// <summary>
    /// This is a plain field: switching it sends neither OnEnable nor OnDisable, which Unity's
    /// property does.
    /// </summary>
    public bool enabled = true;
}

public class MonoBehaviour : Behaviour
{
    internal bool awoken, started;

    // the method, found by name, after the given seconds of scaled time
    public void Invoke(string methodName, float time) => Engine.invokes.Add((Time.time + time, this, methodName));

    public static void print(object message) => Debug.Log(message);
}

// no rotation or scale in the hierarchy: a child's position is its parent's plus its local one
public class Transform : Component
{
    internal readonly List<Transform> children = new List<Transform>();
    public Vector3 localPosition, eulerAngles;
    public Transform parent { get; private set; }
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];

    public Vector3 position
    {
        get => parent == null ? localPosition : parent.position + localPosition;
        set => localPosition = parent == null ? value : value - parent.position;
    }

    public void SetParent(Transform newParent)
    {
        Vector3 world = position;
        parent?.children.Remove(this);
        parent = newParent;
        newParent?.children.Add(this);
        position = world;
    }
}

public struct Vector2
{
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public static Vector2 zero => default;
    public float magnitude => MathF.Sqrt(x * x + y * y);
    public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
    public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
    public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
}

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public static Vector3 zero => default;
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
}

public struct Quaternion
{
    public static Quaternion identity => default;
}

public struct Color
{
    public float r, g, b, a;
    public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public static Color red => new Color(1, 0, 0, 1);
}

public struct Bounds
{
    public Vector3 size;
}

public static class Mathf
{
    public const float Deg2Rad = MathF.PI / 180, Rad2Deg = 180 / MathF.PI;
    public static float Sin(float f) => MathF.Sin(f);
    public static float Cos(float f) => MathF.Cos(f);
    public static float Atan2(float y, float x) => MathF.Atan2(y, x);
    public static int Max(int a, int b) => Math.Max(a, b);
}

public static class Random
{
    static System.Random generator = new System.Random();
    public static void InitState(int seed) => generator = new System.Random(seed);
    public static int Range(int minInclusive, int maxExclusive) => generator.Next(minInclusive, maxExclusive);
}

public static class Time
{
    /// <summary>
    /// Engine.Frame sets deltaTime to a fixed 0.02 s times timeScale each frame and adds it to
    /// time, while Unity measures each frame's real length.
    /// </summary>
    public static float timeScale = 1, deltaTime, time;
}

public enum KeyCode { Space }

// the host sets the input for one frame
public static class Input
{
    public static Vector3 mousePosition;
    public static bool mouseHeld, mouseUp, spaceDown;
    /// <summary>
    /// The button and key arguments are ignored here. Any button reads the one held or released
    /// flag, and any key reads the space flag, whereas Unity keeps these apart for each button and
    /// key.
    /// </summary>
    public static bool GetMouseButton(int button) => mouseHeld;
    public static bool GetMouseButtonUp(int button) => mouseUp;
    public static bool GetKeyDown(KeyCode key) => spaceDown;
}

public class Camera : Behaviour
{
    /// <summary>
    /// Takes the first active camera with no check of tag or enabled. Unity's main is the first
    /// enabled camera tagged MainCamera.
    /// </summary>
    public static Camera main => Engine.Objects.Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.gameObject.activeInHierarchy);

    // the stand-in screen is measured in world units around the camera
    public Vector3 ScreenToWorldPoint(Vector3 point) => point + transform.position;
}

// kept in PlayerPrefs.txt in the working directory: read at start, written on each set
public static class PlayerPrefs
{
    static readonly Dictionary<string, string> values = File.Exists("PlayerPrefs.txt")
        ? File.ReadAllLines("PlayerPrefs.txt").Select(l => l.Split('\t')).ToDictionary(p => p[0], p => p[1]) : new Dictionary<string, string>();

    public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out string v) ? int.Parse(v) : defaultValue;
    public static string GetString(string key) => values.GetValueOrDefault(key, "");
    public static void SetInt(string key, int value) => SetString(key, value.ToString());
    public static void SetString(string key, string value) { values[key] = value; Save(); }
    public static void DeleteAll() { values.Clear(); Save(); }
    static void Save() => File.WriteAllLines("PlayerPrefs.txt", values.Select(p => p.Key + "\t" + p.Value));
}

public class TextAsset : Object
{
    public string text;
}

public static class Resources
{
    // Resources/<path>.json beside the program
    public static Object Load(string path) => new TextAsset { text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json")) };
}

public static class Application
{
    // at the end of the frame
    public static void LoadLevel(string name) => Engine.sceneToLoad = name;
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
}

// a blank placeholder for the art: a name and a size in world units
public class Sprite : Object
{
    public Vector2 size;
    public Sprite(string name, float width, float height) { this.name = name; size = new Vector2(width, height); }
}

public class Material
{
    public Color color = new Color(1, 1, 1, 1);
}

public class SpriteRenderer : Component
{
    public Sprite sprite;
    public Material material = new Material();
    public Bounds bounds => new Bounds { size = sprite.size };
}

public class Rigidbody2D : Component
{
    public Vector2 velocity;
    public bool isKinematic;
    public float gravityScale = 1;

    // a force over one step of 0.02 s on a body of mass 1
    public void AddForce(Vector2 force) => velocity += force * 0.02f;
}

/// <summary>
/// This stub has no isTrigger, so every collider acts as a trigger: Engine only sends trigger
/// messages and never pushes bodies apart, while Unity resolves contacts between colliders that are
/// not triggers.
/// </summary>
public class Collider2D : Behaviour
{
}

public class CircleCollider2D : Collider2D
{
    public float radius = 0.5f;
}

public class BoxCollider2D : Collider2D
{
    public Vector2 size = new Vector2(1, 1);
}

public class AudioClip : Object
{
    public AudioClip(string name) { this.name = name; }
}

// the sound device's stand-in: it prints what plays
public class AudioSource : Component
{
    public AudioClip clip;
    bool playing;
    public void PlayOneShot(AudioClip oneShot) => Debug.Log("Sound: " + oneShot.name);
    public void Play() { playing = true; Debug.Log("Sound: " + clip.name); }
    public void Pause() { if (playing) Debug.Log("Sound paused: " + clip.name); playing = false; }
}

// The host's handle: the scenes that it can load, the objects that it can draw and the frame loop.
public static class Engine
{
    public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
    public static readonly List<GameObject> Objects = new List<GameObject>();
    internal static readonly List<(float time, MonoBehaviour target, string method)> invokes = new List<(float, MonoBehaviour, string)>();
    internal static readonly List<(float time, GameObject target)> destroys = new List<(float, GameObject)>();
    internal static string sceneToLoad;
    static List<MonoBehaviour> pending;
    static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();
    static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
    const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    // one frame: pending Starts, Updates, physics and its messages, due Invokes and Destroys, a pending scene load
    public static void Frame()
    {
        Time.deltaTime = 0.02f * Time.timeScale;
        Time.time += Time.deltaTime;
        // what a Start makes starts in the same frame
        for (List<MonoBehaviour> fresh; (fresh = Behaviours().FindAll(b => !b.started)).Count > 0;)
        {
            fresh.Where(Live).ToList().ForEach(b => { b.started = true; Send(b, "Start"); });
        }
        // Update runs before physics here, with one physics step per frame. Unity steps physics on
        // its fixed timestep before the frame's Update.
        Behaviours().Where(Live).ToList().ForEach(b => Send(b, "Update"));
        Physics();
        var calls = invokes.FindAll(c => c.time <= Time.time);
        invokes.RemoveAll(calls.Contains);
        calls.Where(c => c.target).ToList().ForEach(c => Send(c.target, c.method));
        var due = destroys.FindAll(d => d.time <= Time.time);
        destroys.RemoveAll(due.Contains);
        due.ForEach(d => { d.target.transform.SetParent(null); Mark(d.target); });
        Objects.RemoveAll(o => o.destroyed);
        if (sceneToLoad != null)
        {
            // every object of the scene goes; the builder sets every field before any Awake runs, as a scene file does
            Objects.ForEach(Mark);
            Objects.Clear();
            invokes.Clear();
            destroys.Clear();
            pending = new List<MonoBehaviour>();
            Scenes[sceneToLoad]();
            sceneToLoad = null;
            List<MonoBehaviour> woken = pending;
            pending = null;
            woken.Where(Live).ToList().ForEach(Wake);
        }
        Input.mouseHeld = Input.mouseUp = Input.spaceDown = false;
    }

    static void Mark(GameObject gameObject)
    {
        gameObject.destroyed = true;
        gameObject.components.ForEach(c => c.destroyed = true);
        gameObject.transform.children.ForEach(c => Mark(c.gameObject));
    }

    static List<MonoBehaviour> Behaviours() => Objects.SelectMany(o => o.components.OfType<MonoBehaviour>()).Where(Live).ToList();

    static bool Live(Behaviour behaviour) => behaviour && behaviour.enabled && behaviour.gameObject.activeInHierarchy;

    // Awake once, then OnEnable
    internal static void Wake(MonoBehaviour behaviour)
    {
        if (pending != null)
        {
            pending.Add(behaviour);
            return;
        }
        if (!behaviour.awoken)
        {
            behaviour.awoken = true;
            Send(behaviour, "Awake");
        }
        Send(behaviour, "OnEnable");
    }

    internal static void Activate(GameObject gameObject)
    {
        gameObject.components.OfType<MonoBehaviour>().ToList().ForEach(Wake);
        gameObject.transform.children.Where(c => c.gameObject.activeSelf).ToList().ForEach(c => Activate(c.gameObject));
    }

    // a message is found by name, public or private, and may be absent
    static void Send(MonoBehaviour behaviour, string message, params object[] args)
    {
        if (!messages.TryGetValue((behaviour.GetType(), message), out MethodInfo method))
        {
            for (Type type = behaviour.GetType(); method == null && type != null; type = type.BaseType)
            {
                method = type.GetMethod(message, Declared);
            }
            messages[(behaviour.GetType(), message)] = method;
        }
        method?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, method.GetParameters().Length == 0 ? null : args, null);
    }

    /// <summary>
    /// Unlike Unity, a pair here sends trigger messages whether or not either side has a
    /// Rigidbody2D, and OnTriggerExit2D is never sent.
    /// </summary>
    static void Physics()
    {
        List<GameObject> live = Objects.Where(o => o.activeInHierarchy).ToList();
        foreach (Rigidbody2D body in live.Select(o => o.GetComponent<Rigidbody2D>()).Where(b => b != null && !b.isKinematic))
        {
            body.velocity += new Vector2(0, -9.81f) * (body.gravityScale * Time.deltaTime);
            body.transform.position += (Vector3)(body.velocity * Time.deltaTime);
        }
        List<Collider2D> colliders = live.SelectMany(o => o.components.OfType<Collider2D>()).Where(c => c.enabled).ToList();
        var now = new HashSet<(Collider2D, Collider2D)>();
        for (int i = 0; i < colliders.Count; i++)
        {
            for (int j = i + 1; j < colliders.Count; j++)
            {
                if (Overlap(colliders[i], colliders[j]))
                {
                    now.Add((colliders[i], colliders[j]));
                }
            }
        }
        // a message of this frame may have put either away before its turn
        foreach ((Collider2D a, Collider2D b) in now.Where(p => Live(p.Item1) && Live(p.Item2)))
        {
            string message = touching.Contains((a, b)) ? "OnTriggerStay2D" : "OnTriggerEnter2D";
            a.gameObject.components.OfType<MonoBehaviour>().ToList().ForEach(m => Send(m, message, b));
            b.gameObject.components.OfType<MonoBehaviour>().ToList().ForEach(m => Send(m, message, a));
        }
        touching = now;
    }

    // a circle with a circle or with a box
    static bool Overlap(Collider2D a, Collider2D b)
    {
        // Two boxes never overlap here, because one side must be a circle, and a box is treated as
        // unrotated. Unity also detects a box with a box.
        if (a is BoxCollider2D)
        {
            (a, b) = (b, a);
        }
        Vector2 d = b.transform.position - a.transform.position;
        Vector2 size = b is BoxCollider2D box ? box.size : Vector2.zero;
        float reach = b is CircleCollider2D other ? other.radius : 0;
        Vector2 outside = new Vector2(Math.Max(Math.Abs(d.x) - size.x / 2, 0), Math.Max(Math.Abs(d.y) - size.y / 2, 0));
        return a is CircleCollider2D circle && outside.magnitude < circle.radius + reach;
    }

    // clones the hierarchy; fields of the clone's components that point into the original point to the clone's counterparts
    internal static GameObject Clone(GameObject original, Transform parent)
    {
        var map = new Dictionary<object, object>();
        GameObject copy = Copy(original, parent, map);
        copy.name += "(Clone)";
        foreach (Component component in map.Values.OfType<Component>())
        {
            for (Type type = component.GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(Declared))
                {
                    object value = field.GetValue(component);
                    if (value is IList list && !(value is Array))
                    {
                        IList copied = (IList)Activator.CreateInstance(value.GetType());
                        foreach (object item in list)
                        {
                            copied.Add(item != null && map.TryGetValue(item, out object mappedItem) ? mappedItem : item);
                        }
                        field.SetValue(component, copied);
                    }
                    else if (value != null && map.TryGetValue(value, out object mapped))
                    {
                        field.SetValue(component, mapped);
                    }
                }
            }
        }
        copy.SetActive(original.activeSelf);
        return copy;
    }

    static GameObject Copy(GameObject original, Transform parent, Dictionary<object, object> map)
    {
        // the root stays inactive until its fields are set (the map is empty for the root)
        var copy = new GameObject(original.name) { tag = original.tag, activeSelf = map.Count > 0 && original.activeSelf };
        map[original] = copy;
        map[original.transform] = copy.transform;
        copy.transform.SetParent(parent);
        copy.transform.localPosition = original.transform.localPosition;
        foreach (Component component in original.components.Where(c => !(c is Transform)))
        {
            Component clone = (Component)component.Copy();
            clone.gameObject = copy;
            if (clone is MonoBehaviour behaviour)
            {
                behaviour.awoken = behaviour.started = false;
            }
            copy.components.Add(clone);
            map[component] = clone;
        }
        original.transform.children.ForEach(c => Copy(c.gameObject, copy.transform, map));
        return copy;
    }
}
