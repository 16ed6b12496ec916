// Stand-in for Unity's engine (UnityEngine), not Unity itself: a plain scene of GameObjects run in fixed steps,
// with only the members the mod, the example and the tests call. Nothing is drawn and there is no physics beyond OverlapSphere.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        public static GameObject Instantiate(GameObject original)
        {
            return original.Clone(original.name + "(Clone)", true);
        }

        /// <summary>
        /// This removes the object at once and handles only GameObjects, so passing a component
        /// throws on the cast. Unity defers destruction to the end of the frame and can destroy a
        /// single component.
        /// </summary>
        public static void Destroy(Object obj)
        {
            var gameObject = (GameObject)obj;
            gameObject.inScene = false;
            GameObject.scene.Remove(gameObject);
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        private readonly List<Component> components = new List<Component>();
        internal bool inScene;
        public int layer;

        public GameObject(string name) : this(name, true)
        {
        }

        // A prefab or asset is made outside the scene: its components get no Awake.
        internal GameObject(string name, bool inScene, bool withTransform = true)
        {
            this.name = name;
            this.inScene = inScene;
            if (inScene) scene.Add(this);
            if (withTransform) AddComponent<Transform>();
        }

        public Transform transform => GetComponent<Transform>();

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            if (inScene) Send(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() => GetComponent<T>();//A body is one GameObject here

        internal IEnumerable<T> GetComponents<T>() => components.OfType<T>();

        // Each component copied, references between this object's components pointed at the copies, then Awake when it enters the scene.
        internal GameObject Clone(string cloneName, bool intoScene)
        {
            var copy = new GameObject(cloneName, false, false) { layer = layer };
            var copies = new Dictionary<object, object> { { this, copy } };
            foreach (Component component in components)
            {
                Component componentCopy = component.Copy();
                copies[component] = componentCopy;
                copy.components.Add(componentCopy);
            }
            foreach (Component componentCopy in copy.components)
            {
                for (Type type = componentCopy.GetType(); type != typeof(object); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object value = field.GetValue(componentCopy);
                        if (value != null && copies.TryGetValue(value, out object pointed)) field.SetValue(componentCopy, pointed);
                    }
                }
            }
            if (intoScene)
            {
                copy.inScene = true;
                scene.Add(copy);
                foreach (Component componentCopy in copy.components) Send(componentCopy, "Awake");
            }
            return copy;
        }

        // Unity calls its messages by name, whether public or not.
        internal static void Send(Component component, string message)
        {
            component.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(component, null);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        internal Component Copy() => (Component)MemberwiseClone();
    }

    public class MonoBehaviour : Component
    {
        public void StartCoroutine(IEnumerator routine)
        {
            EngineLoop.Start(this, routine);
        }
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
    }

    public class Collider : Component
    {
        public float radius = 1f;//Stand-in: the size a bullet's line must come within
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class Sprite : Object
    {
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
        public static Color red => new Color(1f, 0f, 0f);
        public static Color green => new Color(0f, 1f, 0f);
        public static Color white => new Color(1f, 1f, 1f);
        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
        /// <summary>
        /// This prints the raw float values, while Unity's Color.ToString formats each channel to
        /// three decimals.
        /// </summary>
        public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
        public static Vector3 forward => new Vector3(0f, 0f, 1f);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        /// <summary>
        /// A zero vector gives NaN components here, whereas Unity's normalized returns Vector3.zero
        /// for very short vectors.
        /// </summary>
        public Vector3 normalized => this * (1f / magnitude);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public static Quaternion identity => new Quaternion { w = 1f };
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public static class Mathf
    {
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Floor(float f) => (float)Math.Floor(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Clamp(float value, float min, float max) => Math.Max(min, Math.Min(max, value));
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Time
    {
        public static float fixedDeltaTime = 0.02f;
        public static float time { get; internal set; }
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => RoR2.GameAssets.Load(path) as T;
    }

    public static class Physics
    {
        /// <summary>
        /// This measures from each object's position and ignores the collider's size and shape,
        /// whereas Unity tests the colliders' volumes against the sphere.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            return GameObject.scene
                .Where(o => (layerMask & (1 << o.layer)) != 0 && Vector3.Distance(o.transform.position, position) <= radius)
                .Select(o => o.GetComponent<Collider>()).Where(c => c != null).ToArray();
        }
    }

    // Stand-in for the engine's own loop, which has no member in Unity: game time advances in fixed steps;
    // each step runs FixedUpdate on every MonoBehaviour in the scene, then resumes the coroutines that are due.
    public static class EngineLoop
    {
        private class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public float resumeAt;
        }

        private static readonly List<Routine> routines = new List<Routine>();

        public static int runningCoroutines => routines.Count;

        internal static void Start(MonoBehaviour owner, IEnumerator body)
        {
            var routine = new Routine { owner = owner, body = body };
            if (Resume(routine)) routines.Add(routine);
        }

        private static bool Resume(Routine routine)
        {
            if (!routine.body.MoveNext()) return false;
            routine.resumeAt = Time.time + ((routine.body.Current as WaitForSeconds)?.seconds ?? 0f);
            return true;
        }

        /// <summary>
        /// Only FixedUpdate is sent. Start, Update and LateUpdate, which Unity also calls on active
        /// behaviours, never run here.
        /// </summary>
        public static void Step()
        {
            Time.time += Time.fixedDeltaTime;
            foreach (GameObject gameObject in GameObject.scene.ToArray())
            {
                foreach (MonoBehaviour behaviour in gameObject.GetComponents<MonoBehaviour>().ToArray())
                {
                    if (gameObject.inScene) GameObject.Send(behaviour, "FixedUpdate");
                }
            }
            foreach (Routine routine in routines.ToArray())
            {
                if (!routine.owner.gameObject.inScene || (Time.time >= routine.resumeAt && !Resume(routine))) routines.Remove(routine);
            }
        }

        public static void Run(float seconds)
        {
            for (int steps = (int)Math.Round(seconds / Time.fixedDeltaTime); steps > 0; steps--) Step();
        }
    }
}
