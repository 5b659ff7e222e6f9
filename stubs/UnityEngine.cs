// Stand-in for the Unity engine, not Unity: a plain scene of GameObjects and components, asset bundles
// read from a JSON placeholder, box colliders for rays, and an AudioSource that says what it plays.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        public virtual string name { get; set; }

        /// <summary>
        /// Inactive objects are found here too; Unity's FindObjectOfType skips them unless asked to
        /// include inactive ones.
        /// </summary>
        public static T FindObjectOfType<T>() where T : Object =>
            scene.SelectMany(sceneObject => sceneObject.components).OfType<T>().FirstOrDefault();

        /// <summary>
        /// Only public fields of value, string, array or Object types are copied, and neither
        /// children nor private serialized fields are; Unity copies all serialized state with the
        /// child hierarchy and adds a (Clone) suffix to the name, which this stub leaves off.
        /// </summary>
        public static GameObject Instantiate(GameObject original)
        {
            var copy = new GameObject(original.name) { tag = original.tag, layer = original.layer };
            copy.transform.position = original.transform.position;
            foreach (var component in original.components)
            {
                var clone = copy.Attach(component.GetType());
                foreach (var field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    var type = field.FieldType;
                    if (type.IsValueType || type == typeof(string) || type.IsArray || typeof(Object).IsAssignableFrom(type))
                    {
                        field.SetValue(clone, field.GetValue(component));
                    }
                }
            }
            copy.components.ForEach(Awake);
            return copy;
        }

        internal static void Awake(Component component) =>
            component.GetType().GetMethod("Awake", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)?.Invoke(component, null);
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private readonly bool asset;
        public string tag = "Untagged";
        public int layer;
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }

        public GameObject(string name) : this(name, false) { }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            this.asset = asset;
            transform = new Transform { gameObject = this };
            if (!asset)
            {
                scene.Add(this);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            var component = Attach(typeof(T));
            if (!asset)
            {
                Awake(component);
            }
            return (T)component;
        }

        internal Component Attach(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Inactive children are searched too; Unity's GetComponentInChildren without
        /// includeInactive skips inactive objects.
        /// </summary>
        public T GetComponentInChildren<T>() where T : Component =>
            components.OfType<T>().Concat(transform.children.Select(child => child.gameObject.GetComponentInChildren<T>())).FirstOrDefault(found => found != null);

        /// <summary>
        /// Only the flag changes; Unity also calls OnEnable or OnDisable on the object's scripts.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component { }
    public class MonoBehaviour : Behaviour { }
    public class ScriptableObject : Object { }
    public class AudioClip : Object
    {
        public float length;
    }
    public class MeshRenderer : Component { }
    public class Camera : Behaviour { }

    public class Collider : Component
    {
        public Vector3 size = new Vector3(1, 1, 1);
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 position;
        public Vector3 forward = new Vector3(0, 0, 1);
        public Transform parent { get; private set; }

        // Positions here are world positions, so they always stay.
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
        }
    }

    // The speaker: it says what it plays and when it stops.
    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip) => Debug.Log(name + " plays " + clip.name);
        public void Stop() => Debug.Log(name + " stops");
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        internal float this[int axis] => axis == 0 ? x : axis == 1 ? y : z;
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Transform transform => collider.transform;
    }

    public static class Physics
    {
        // The nearest active box collider on the mask's layers that the ray meets within maxDistance.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            float nearest = maxDistance;
            var colliders = Object.scene.Where(sceneObject => sceneObject.activeSelf && (layerMask & 1 << sceneObject.layer) != 0)
                .SelectMany(sceneObject => sceneObject.components.OfType<Collider>());
            foreach (var collider in colliders)
            {
                float enter = 0, exit = float.PositiveInfinity;
                for (int axis = 0; axis < 3; axis++)
                {
                    float low = collider.transform.position[axis] - collider.size[axis] / 2 - ray.origin[axis];
                    float high = low + collider.size[axis];
                    float step = ray.direction[axis];
                    if (step == 0)
                    {
                        exit = low > 0 || high < 0 ? -1 : exit;
                        continue;
                    }
                    enter = Math.Max(enter, Math.Min(low / step, high / step));
                    exit = Math.Min(exit, Math.Max(low / step, high / step));
                }
                if (enter <= exit && enter <= nearest)
                {
                    nearest = enter;
                    hitInfo.collider = collider;
                }
            }
            return hitInfo.collider != null;
        }
    }

    public static class Time
    {
        // Set by the host for each frame it runs.
        public static float deltaTime;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public class RuntimeInitializeOnLoadMethodAttribute : Attribute { }

    // Reads the placeholder as JSON: one property per asset; a GameObject's own properties are its fields,
    // the others are components by type name with their fields.
    public class AssetBundle : Object
    {
        private JsonElement assets;

        public static AssetBundle LoadFromFile(string path) =>
            new AssetBundle { assets = JsonDocument.Parse(File.ReadAllText(path)).RootElement };

        public string[] GetAllAssetNames() => assets.EnumerateObject().Select(asset => asset.Name).ToArray();

        public T LoadAsset<T>(string name) where T : Object, new() =>
            assets.TryGetProperty(name, out var asset) ? Fill(new T { name = name }, asset) : null;

        private static T Fill<T>(T target, JsonElement properties) where T : Object
        {
            foreach (var property in properties.EnumerateObject())
            {
                var field = target.GetType().GetField(property.Name);
                if (field == null)
                {
                    var type = typeof(Object).Assembly.GetTypes().Single(component => component.Name == property.Name);
                    Fill((target as GameObject).Attach(type), property.Value);
                }
                else if (field.FieldType == typeof(GameObject))
                {
                    field.SetValue(target, Fill(new GameObject(target.name, true), property.Value));
                }
                else
                {
                    field.SetValue(target, property.Value.Deserialize(field.FieldType));
                }
            }
            return target;
        }
    }
}
