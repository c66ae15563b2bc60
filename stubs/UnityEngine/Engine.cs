// Part of the plain Unity stand-in (see Objects.cs): the player loop, scenes, coroutines and the
// main thread's SynchronizationContext, with the host interface that example/ drives.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    /// <summary>
    /// What the Unity player does around the scripts: it registers the scenes by build index, loads
    /// them, and runs the frames: posted work, Start, FixedUpdate at 0.02 s steps, Update, the
    /// coroutines, the end of the frame, then destruction, scene loads and quitting.
    /// </summary>
    public static class Engine
    {
        const float FixedStep = 0.02f;

        static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
        static readonly List<GameObject> sceneRoots = new List<GameObject>();
        static readonly List<GameObject> persistentRoots = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        static MainThreadContext context;
        static Scene activeScene;
        static int pendingScene = -1;
        static bool loading;
        static bool quitting;
        static float fixedTime;
        static int tick;

        public static bool Running { get; private set; }

        /// <summary>Sets the player's folders and makes this thread Unity's main thread.</summary>
        public static void Init(string dataPath, string persistentDataPath)
        {
            Application.dataPath = dataPath;
            Application.persistentDataPath = persistentDataPath;
            context = new MainThreadContext();
            SynchronizationContext.SetSynchronizationContext(context);
        }

        public static void AddScene(string name, Action build) => scenes.Add(new KeyValuePair<string, Action>(name, build));

        public static void Start()
        {
            Running = true;
            LoadScene(0);
        }

        public static void PressKey(KeyCode key) => Input.pressed.Add(key);

        public static void MoveMouse(Vector3 position) => Input.mousePosition = position;

        /// <summary>Keeps a GameObject out of the scene, as a prefab asset that Instantiate copies.</summary>
        public static void MakePrefab(GameObject prefab)
        {
            RemoveRoot(prefab);
            prefab.prefab = true;
        }

        /// <summary>Every object of the scene, then the persistent ones, depth first, inactive ones too.</summary>
        public static IEnumerable<GameObject> SceneObjects(bool withPersistent = true)
        {
            foreach (GameObject root in sceneRoots.Concat(withPersistent ? persistentRoots : new List<GameObject>()).ToList())
            {
                foreach (GameObject g in Tree(root))
                    yield return g;
            }
        }

        static IEnumerable<GameObject> Tree(GameObject g)
        {
            yield return g;
            foreach (Transform child in g.transform.children.ToList())
            {
                foreach (GameObject c in Tree(child.gameObject))
                    yield return c;
            }
        }

        /// <summary>Runs one frame of dt seconds; false once the application has quit.</summary>
        public static bool Frame(float dt)
        {
            Time.deltaTime = dt;
            Time.time += dt;
            Time.frameCount++;
            Input.down = new HashSet<KeyCode>(Input.pressed);
            Input.pressed.Clear();

            context.RunPending();
            foreach (MonoBehaviour b in Live().Where(b => !b.started).ToList())
            {
                if (b.destroyed || !b.awoken || !b.isActiveAndEnabled)
                    continue;
                b.started = true;
                if (Call(b, "Start") is IEnumerator routine)
                    StartCoroutine(b, routine);
            }
            for (fixedTime += dt; fixedTime >= FixedStep; fixedTime -= FixedStep)
            {
                Time.deltaTime = FixedStep;
                CallAll("FixedUpdate");
            }
            Time.deltaTime = dt;
            CallAll("Update");
            Resume(false);
            Resume(true);
            DestroyQueued();
            if (pendingScene >= 0)
            {
                LoadScene(pendingScene);
                DestroyQueued();
            }
            if (quitting)
                Quit();
            return Running;
        }

        internal static void RequestQuit() => quitting = true;

        internal static void RequestScene(int buildIndex) => pendingScene = buildIndex;

        internal static Scene ActiveScene => activeScene;

        static void Quit()
        {
            // The scene's objects hear of the quit before the persistent ones.
            foreach (MonoBehaviour b in Live().Where(b => !IsPersistent(b.gameObject)).Concat(Live().Where(b => IsPersistent(b.gameObject))).ToList())
                Call(b, "OnApplicationQuit");
            Running = false;
        }

        static void LoadScene(int buildIndex)
        {
            pendingScene = -1;
            foreach (GameObject root in sceneRoots.ToList())
                DestroyNow(root);
            sceneRoots.Clear();
            Scene previous = activeScene;
            activeScene = new Scene(scenes[buildIndex].Key, buildIndex);
            loading = true;
            try
            {
                scenes[buildIndex].Value();
            }
            finally
            {
                loading = false;
            }
            foreach (MonoBehaviour b in Live().Where(b => !b.awoken && b.gameObject.activeInHierarchy).ToList())
                Awake(b);
            SceneManager.RaiseActiveSceneChanged(previous, activeScene);
        }

        static bool IsPersistent(GameObject g) => persistentRoots.Contains(Root(g));

        static GameObject Root(GameObject g) => g.transform.parent == null ? g : Root(g.transform.parent.gameObject);

        static bool InWorld(GameObject g)
        {
            GameObject root = Root(g);
            return !root.prefab && !root.destroyed;
        }

        static IEnumerable<MonoBehaviour> Live() => behaviours.Where(b => !b.destroyed && InWorld(b.gameObject));

        internal static void AddRoot(GameObject g)
        {
            if (!sceneRoots.Contains(g) && !persistentRoots.Contains(g))
                sceneRoots.Add(g);
        }

        internal static void RemoveRoot(GameObject g)
        {
            sceneRoots.Remove(g);
            persistentRoots.Remove(g);
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject root = Root(target is Component c ? c.gameObject : (GameObject)target);
            if (sceneRoots.Remove(root))
                persistentRoots.Add(root);
        }

        internal static void Added(Component c)
        {
            if (c is MonoBehaviour b)
            {
                behaviours.Add(b);
                if (!loading && InWorld(b.gameObject) && b.gameObject.activeInHierarchy)
                    Awake(b);
            }
        }

        internal static void Activated(GameObject g)
        {
            if (loading || !InWorld(g))
                return;
            foreach (MonoBehaviour b in g.GetComponentsInChildren<MonoBehaviour>().Where(b => !b.awoken))
                Awake(b);
        }

        static void Awake(MonoBehaviour b)
        {
            b.awoken = true;
            Call(b, "Awake");
        }

        static void CallAll(string method)
        {
            foreach (MonoBehaviour b in Live().Where(b => b.started).ToList())
            {
                if (!b.destroyed && b.isActiveAndEnabled)
                    Call(b, method);
            }
        }

        static object Call(MonoBehaviour b, string method)
        {
            string key = b.GetType().FullName + "." + method;
            if (!methods.TryGetValue(key, out MethodInfo m))
            {
                for (Type t = b.GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[key] = m;
            }
            if (m == null)
                return null;
            try
            {
                return m.Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        // Instantiate: a deep copy of the hierarchy whose references into the original point into the copy.
        internal static GameObject Instantiate(GameObject original, out Dictionary<Object, Object> map)
        {
            map = new Dictionary<Object, Object>();
            GameObject copy = Copy(original, map);
            copy.name = original.name + "(Clone)";
            foreach (Component c in map.Values.OfType<Component>())
                Remap(c, map);
            AddRoot(copy);
            if (!loading && copy.activeInHierarchy)
                Activated(copy);
            return copy;
        }

        static GameObject Copy(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name, false) { tag = original.tag };
            copy.SetActive(original.activeSelf);
            map[original] = copy;
            Transform from = original.transform, to = copy.transform;
            to.localPosition = from.localPosition;
            to.localEulerAngles = from.localEulerAngles;
            to.localScale = from.localScale;
            ((RectTransform)to).sizeDelta = ((RectTransform)from).sizeDelta;
            map[from] = to;
            foreach (Component c in original.components.Skip(1).Where(c => !c.destroyed))
            {
                var clone = (Component)c.ShallowCopy();
                if (clone is MonoBehaviour b)
                {
                    b.awoken = false;
                    b.started = false;
                    behaviours.Add(b);
                }
                copy.Attach(clone);
                map[c] = clone;
            }
            foreach (Transform child in from.children)
            {
                Transform childCopy = Copy(child.gameObject, map).transform;
                childCopy.parentTransform = to;
                to.children.Add(childCopy);
            }
            return copy;
        }

        static void Remap(Component c, Dictionary<Object, Object> map)
        {
            for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(c);
                    if (value is Object o && map.TryGetValue(o, out Object mapped))
                        f.SetValue(c, mapped);
                    else if (value is UnityEventBase)
                        f.SetValue(c, Activator.CreateInstance(value.GetType()));
                    else if (value is IList list && !(value is Array) && f.FieldType.IsGenericType)
                        f.SetValue(c, Activator.CreateInstance(value.GetType(), list));
                }
            }
        }

        internal static void Destroy(Object obj)
        {
            if (!ReferenceEquals(obj, null))
                destroyQueue.Add(obj);
        }

        static void DestroyQueued()
        {
            foreach (Object obj in destroyQueue.ToList())
                DestroyNow(obj);
            destroyQueue.Clear();
        }

        /// <summary>
        /// Destroying only marks the objects and their components as destroyed, and drops their
        /// behaviours and coroutines. No OnDisable or OnDestroy is called here, whereas Unity calls
        /// OnDestroy on each destroyed behaviour.
        /// </summary>
        static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
                return;
            if (obj is GameObject g)
            {
                if (g.transform.parent != null)
                    g.transform.parent.children.Remove(g.transform);
                RemoveRoot(g);
                foreach (GameObject part in Tree(g).ToList())
                {
                    part.destroyed = true;
                    foreach (Component c in part.components)
                        c.destroyed = true;
                }
            }
            else
            {
                obj.destroyed = true;
            }
            behaviours.RemoveAll(b => b.destroyed);
            coroutines.RemoveAll(c => c.owner.destroyed);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in coroutines.Where(c => c.owner == owner && c.routine == routine))
                co.done = true;
        }

        // Runs the coroutine up to its next yield and notes what it waits for.
        static void Step(Coroutine co)
        {
            try
            {
                if (!co.routine.MoveNext())
                {
                    co.done = true;
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                co.done = true;
                return;
            }
            object wait = co.routine.Current;
            if (wait is IEnumerator nested)
                wait = StartCoroutine(co.owner, nested);
            if (wait is WaitForSeconds seconds)
                co.resumeTime = Time.time + seconds.seconds;
            co.waitingFor = wait;
            co.waitTick = ++tick;
            co.waitFrame = Time.frameCount;
        }

        static void Resume(bool endOfFrame)
        {
            int phase = ++tick;
            foreach (Coroutine co in coroutines.ToList())
            {
                if (co.done || co.waitTick >= phase || (co.waitingFor is WaitForEndOfFrame) != endOfFrame)
                    continue;
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy)
                    co.done = true;
                else if ((endOfFrame || Time.frameCount > co.waitFrame) && Ready(co))
                    Step(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        static bool Ready(Coroutine co)
        {
            switch (co.waitingFor)
            {
                case WaitForSeconds _: return Time.time >= co.resumeTime;
                case Coroutine nested: return nested.done;
                case WWW www: return www.isDone;
                case AsyncOperation op: return op.isDone;
                // Any other yielded value resumes like yield null, after the next frame's Update.
                // Unity, by contrast, resumes a WaitForFixedUpdate after the fixed step.
                default: return true;
            }
        }

        /// <summary>Unity's main-thread context: work posted from any thread runs on the next frame.</summary>
        sealed class MainThreadContext : SynchronizationContext
        {
            readonly ConcurrentQueue<KeyValuePair<SendOrPostCallback, object>> posted = new ConcurrentQueue<KeyValuePair<SendOrPostCallback, object>>();

            public override void Post(SendOrPostCallback d, object state) => posted.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state));

            /// <summary>
            /// Send always queues the work for the next frame and blocks until it has run, even
            /// when called on the main thread. There, Unity's context runs the work at once.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state)
            {
                using (var done = new ManualResetEventSlim())
                {
                    Post(s => { try { d(s); } finally { done.Set(); } }, state);
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;

            internal void RunPending()
            {
                for (int n = posted.Count; n > 0 && posted.TryDequeue(out var work); n--)
                {
                    try
                    {
                        work.Key(work.Value);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }
}
