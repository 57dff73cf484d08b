/*
 * Stand-in for the Unity engine's player loop (UnityEngine is not available here), and the hooks
 * that the host side (the example and the tests) uses: run a frame, clear the scene for a new
 * level, take an object out of the scene as a prefab, feed the mouse and keys, and read what the
 * page (ExternalCall), the screen (GUI labels), the level loader and the log got.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(float due, MonoBehaviour behaviour, string method)> invokes =
            new List<(float due, MonoBehaviour behaviour, string method)>();
        internal static readonly HashSet<int> mouseButtons = new HashSet<int>();
        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();

        /// <summary>The page's address, that WWW reads relative URLs against as the web player does.</summary>
        public static Uri PageUrl = new Uri(Environment.CurrentDirectory + "/");
        /// <summary>Each Application.ExternalCall as the page got it, e.g. norlelioItemMoved(7, 1.5, 0, 2, 90).</summary>
        public static readonly List<string> PageCalls = new List<string>();
        /// <summary>The text of every GUI label drawn in the last frame.</summary>
        public static readonly List<string> Labels = new List<string>();
        /// <summary>Every level Application.LoadLevel was asked for.</summary>
        public static readonly List<string> LevelRequests = new List<string>();
        /// <summary>Every Debug line, as printed.</summary>
        public static readonly List<string> Log = new List<string>();

        public static void SetMouseButton(int button, bool down)
        {
            if (down) mouseButtons.Add(button); else mouseButtons.Remove(button);
        }

        public static void SetKey(KeyCode key, bool down)
        {
            if (down) keys.Add(key); else keys.Remove(key);
        }

        /// <summary>Takes the object and its children out of the scene, as an asset that Instantiate copies.</summary>
        public static GameObject Prefab(GameObject go)
        {
            foreach (Transform t in go.transform.GetComponentsInTree())
            {
                scene.Remove(t.gameObject);
            }
            return go;
        }

        /// <summary>Empties the scene for a new level, with what was recorded; time and PlayerPrefs stay.</summary>
        public static void Clear()
        {
            foreach (GameObject go in scene.ToArray())
            {
                MarkDestroyed(go);
            }
            destroyQueue.Clear();
            coroutines.Clear();
            invokes.Clear();
            mouseButtons.Clear();
            keys.Clear();
            PageCalls.Clear();
            Labels.Clear();
            LevelRequests.Clear();
            Log.Clear();
            Fabric.EventManager.Instance.posted.Clear();
            Time.timeScale = 1f;
        }

        /// <summary>
        /// One frame of the given length: Start, FixedUpdate, Update, due coroutines and Invoke calls,
        /// end-of-frame destroys, then OnGUI.
        /// </summary>
        public static void Frame(float seconds)
        {
            Time.deltaTime = seconds * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.frameCount++;

            foreach (MonoBehaviour b in Running())
            {
                if (!b.started && Live(b))
                {
                    b.started = true;
                    if (Call(b, "Start") is IEnumerator routine)
                    {
                        b.StartCoroutine(routine);
                    }
                }
            }
            foreach (string message in new[] { "FixedUpdate", "Update" })
            {
                foreach (MonoBehaviour b in Running())
                {
                    if (b.started && Live(b)) Call(b, message);
                }
            }
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.owner == null)
                {
                    coroutines.Remove(c);
                }
                else if (c.owner.gameObject.activeInHierarchy && Due(c) && !Step(c))
                {
                    coroutines.Remove(c);
                }
            }
            foreach (var invoke in invokes.ToArray())
            {
                if (invoke.due <= Time.time)
                {
                    invokes.Remove(invoke);
                    if (invoke.behaviour != null) Call(invoke.behaviour, invoke.method);
                }
            }
            DestroyQueued();
            Labels.Clear();
            foreach (MonoBehaviour b in Running())
            {
                if (b.started && Live(b)) Call(b, "OnGUI");
            }
        }

        private static List<MonoBehaviour> Running()
        {
            List<MonoBehaviour> found = new List<MonoBehaviour>();
            foreach (GameObject go in scene)
            {
                foreach (Component c in go.components)
                {
                    if (c is MonoBehaviour b) found.Add(b);
                }
            }
            return found;
        }

        private static bool Live(MonoBehaviour b) { return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy; }

        private static bool Due(Coroutine c)
        {
            object wait = c.routine.Current;
            if (wait is WaitForSeconds) return Time.time >= c.resumeAt;
            if (wait is WWW www) return www.isDone;
            return Time.frameCount > c.frame;
        }

        /// <summary>Runs the coroutine to its next yield; false once it has ended.</summary>
        internal static bool Step(Coroutine c)
        {
            bool more;
            try
            {
                more = c.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
                return false;
            }
            c.frame = Time.frameCount;
            if (more && c.routine.Current is WaitForSeconds w)
            {
                c.resumeAt = Time.time + w.seconds;
            }
            return more;
        }

        private static void DestroyQueued()
        {
            Object[] queued = destroyQueue.ToArray();
            destroyQueue.Clear();
            foreach (Object o in queued)
            {
                if (o is GameObject go)
                {
                    go.transform.SetParent(null, false);
                    foreach (Transform t in go.transform.GetComponentsInTree())
                    {
                        MarkDestroyed(t.gameObject);
                    }
                }
                else if (o is Component c)
                {
                    c.gameObject.components.Remove(c);
                    c.destroyed = true;
                }
                else
                {
                    o.destroyed = true;
                }
            }
        }

        private static void MarkDestroyed(GameObject go)
        {
            scene.Remove(go);
            go.destroyed = true;
            foreach (Component c in go.components) c.destroyed = true;
        }

        private static IEnumerable<Transform> GetComponentsInTree(this Transform t)
        {
            yield return t;
            foreach (Transform child in t.children.ToArray())
            {
                foreach (Transform d in child.GetComponentsInTree()) yield return d;
            }
        }

        private static object Call(MonoBehaviour b, string method)
        {
            MethodInfo m = FindMethod(b.GetType(), method, null);
            if (m == null || m.GetParameters().Length != 0)
            {
                return null;
            }
            try
            {
                return m.Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException.ToString());
                return null;
            }
        }

        /// <summary>
        /// The method of that name, public or private, declared on the type or a base, that takes the
        /// value as its one parameter, or else takes none.
        /// </summary>
        internal static MethodInfo FindMethod(Type type, string name, object value)
        {
            MethodInfo none = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name) continue;
                    ParameterInfo[] p = m.GetParameters();
                    if (p.Length == 1 && (value == null ? !p[0].ParameterType.IsValueType : p[0].ParameterType.IsInstanceOfType(value)))
                    {
                        return m;
                    }
                    if (p.Length == 0 && none == null)
                    {
                        none = m;
                    }
                }
            }
            return none;
        }
    }
}
