// A stand-in for what the Unity engine does around the game's scripts: cloning (Instantiate), the
// lifecycle (Awake, Start, FixedUpdate, Update, coroutines), Time and scene loading. Engine is the
// host's side, which the example calls to start the game and to run frames.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        public static float deltaTime = 0.02f;
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
    }

    public static class Engine
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static int cloning;

        /// <summary>Unity's rule for a serialized field: public, or marked [SerializeField].</summary>
        internal static bool IsSerialized(FieldInfo field) => field.IsPublic || field.IsDefined(typeof(SerializeField));

        /// <summary>Calls the [RuntimeInitializeOnLoadMethod] statics of the game's scripts, then loads scene 0.</summary>
        public static void StartGame(Assembly scripts)
        {
            foreach (Type type in scripts.GetTypes())
            foreach (MethodInfo m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                if (m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute))) m.Invoke(null, null);
            SceneManager.LoadScene(0);
        }

        /// <summary>Each frame: Start where it has not run, then FixedUpdate, Update and one step of each coroutine.</summary>
        public static void RunFrames(int count)
        {
            for (int frame = 0; frame < count; frame++)
            {
                foreach (MonoBehaviour b in Running())
                    if (!b.started && b != null && b.gameObject.activeInHierarchy)
                    {
                        b.started = true;
                        Call(b, "Start");
                    }
                foreach (MonoBehaviour b in Running()) Call(b, "FixedUpdate");
                foreach (MonoBehaviour b in Running()) Call(b, "Update");
                foreach (MonoBehaviour b in Running())
                    b.coroutines.RemoveAll(routine => !routine.MoveNext());
            }
        }

        static List<MonoBehaviour> Running() => GameObject.all.Where(g => g.activeInHierarchy)
            .SelectMany(g => g.components).OfType<MonoBehaviour>().Where(b => b.awoken && b != null).ToList();

        static void Call(MonoBehaviour b, string method)
        {
            if (b == null) return;
            for (Type t = b.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(method, Members | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (m == null) continue;
                Invoke(m, b, null);
                return;
            }
        }

        /// <summary>Calls the method; what it throws comes out as itself.</summary>
        internal static void Invoke(MethodInfo method, object target, object[] args)
        {
            try
            {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(e.InnerException);
            }
        }

        /// <summary>Awake on every component below the object that is active and has not woken yet.</summary>
        internal static void Wake(GameObject go)
        {
            if (cloning > 0 || go.destroyed || !go.activeInHierarchy) return;
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToArray())
                if (!b.awoken)
                {
                    b.awoken = true;
                    Call(b, "Awake");
                }
            foreach (Transform child in go.transform) Wake(child.gameObject);
        }

        /// <summary>
        /// Copies the whole hierarchy with its serialized fields (public or [SerializeField], of value,
        /// string or engine-object types); references into the copied hierarchy point at the copy.
        /// Awake runs once the whole copy stands where it belongs.
        /// </summary>
        internal static T Clone<T>(T original, Transform parent, (Vector3 position, Quaternion rotation)? pose) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<Object, Object>();
            cloning++;
            try
            {
                GameObject copy = CopyTree(source, map);
                copy.name = source.name + "(Clone)";
                foreach (var (from, to) in map.Where(p => p.Key is Component && p.Key is not Transform).ToArray())
                    for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
                        foreach (FieldInfo f in t.GetFields(Members | BindingFlags.DeclaredOnly))
                            if (IsSerialized(f) && !f.IsInitOnly)
                            {
                                object value = f.GetValue(from);
                                if (value is Object o && map.TryGetValue(o, out Object mapped)) f.SetValue(to, mapped);
                                else if (f.FieldType.IsValueType || value is string || value is Object) f.SetValue(to, value);
                            }
                copy.transform.SetParent(parent, false);
                if (pose != null)
                {
                    copy.transform.position = pose.Value.position;
                    copy.transform.rotation = pose.Value.rotation;
                }
            }
            finally
            {
                cloning--;
            }
            Wake(((GameObject)map[source]));
            return (T)map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { tag = source.tag };
            copy.SetActive(source.activeSelf);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            foreach (Component c in source.components.Where(c => c is not Transform)) map[c] = copy.Attach(c.GetType());
            foreach (Transform child in source.transform) CopyTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();

        /// <summary>The host's part: what builds the scene of that build index.</summary>
        public static void RegisterScene(int sceneBuildIndex, Action build) => scenes[sceneBuildIndex] = build;

        /// <summary>Clears the scene and builds the registered one in its place.</summary>
        public static void LoadScene(int sceneBuildIndex)
        {
            foreach (GameObject go in GameObject.all.Where(g => g.transform.parent is null).ToArray()) Object.Destroy(go);
            scenes[sceneBuildIndex]();
        }
    }
}
