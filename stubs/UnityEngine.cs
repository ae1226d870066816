// Stand-in for the Unity engine: only the members that BigEar, its example and its tests call.
// No rendering, physics, sound or navigation mesh: objects stay where the host puts them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            return new T();
        }
    }

    public class GameObject : Object
    {
        private List<Component> components = new List<Component>();
        public Transform transform;
        public int layer;

        public GameObject()
        {
            transform = AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        // As Unity does, the new component's Awake runs at once.
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            // Only Awake is invoked here; Unity also calls Start on an enabled MonoBehaviour
            // before its first frame, which this stub never does, so hosts call Start themselves.
            type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }

        // Itself first, then its children, depth first.
        public T GetComponentInChildren<T>() where T : Component
        {
            return GetComponent<T>() ?? transform.children.Select(child => child.GetComponentInChildren<T>()).FirstOrDefault(found => found != null);
        }
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component
    {
        public Vector3 position;
        internal List<Transform> children = new List<Transform>();

        public Transform GetChild(int index)
        {
            return children[index];
        }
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

        public static float Distance(Vector3 a, Vector3 b)
        {
            return (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
        }
    }

    public class Animator : Component
    {
        private Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public void SetBool(string name, bool value)
        {
            // Any name is stored here; Unity sets only parameters defined in the animator
            // controller and warns about other names, whose GetBool then gives false.
            bools[name] = value;
        }

        public bool GetBool(string name)
        {
            return bools.TryGetValue(name, out var value) && value;
        }
    }

    public class CapsuleCollider : Component
    {
        public bool isTrigger;
    }

    public class AudioClip : Object { }

    public class AudioSource : Component
    {
        // The stand-in engine has no sound.
        public void PlayOneShot(AudioClip clip) { }
    }

    public static class Random
    {
        private static System.Random random = new System.Random();

        public static void InitState(int seed)
        {
            random = new System.Random(seed);
        }

        // max is exclusive, as Unity's int Range.
        public static int Range(int min, int max)
        {
            return random.Next(min, max);
        }
    }

    // Reads the placeholder bundle: a line an asset, "name Type", then the components of its
    // prefab, and after "/" those of the prefab's one child. Lines starting with # are comments.
    public class AssetBundle : Object
    {
        private Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static AssetBundle LoadFromFile(string path)
        {
            var bundle = new AssetBundle();
            // A missing file throws from File.ReadAllLines here, whereas Unity's LoadFromFile
            // returns null.
            foreach (var line in File.ReadAllLines(path).Where(line => line != "" && !line.StartsWith("#")))
            {
                var words = line.Split(' ');
                var asset = (Object)Activator.CreateInstance(Type.GetType(words[1], true));
                var prefab = new GameObject();
                var holder = prefab;
                foreach (var word in words.Skip(2))
                {
                    if (word != "/") holder.AddComponent(Type.GetType(word, true));
                    else prefab.transform.children.Add((holder = new GameObject()).transform);
                }
                asset.GetType().GetFields().FirstOrDefault(field => field.FieldType == typeof(GameObject))?.SetValue(asset, prefab);
                bundle.assets[words[0]] = asset;
            }
            return bundle;
        }

        // null for a name the bundle lacks, as Unity gives.
        public T LoadAsset<T>(string name) where T : Object
        {
            return assets.TryGetValue(name, out var asset) ? asset as T : null;
        }
    }
}

namespace UnityEngine.AI
{
    public class NavMeshAgent : Component
    {
        public bool enabled;
        public float speed;
        public float acceleration;
    }
}
