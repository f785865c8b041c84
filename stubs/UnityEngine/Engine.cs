// Stand-in for the Unity engine (UnityEngine): the player loop that loads a scene, sends the scripts'
// messages, runs coroutines, destroys objects and copies them for Instantiate. The host drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal interface ITick { void Tick(); }

    public static class Engine
    {
        static readonly List<GameObject> scene = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
        static readonly List<Action> later = new List<Action>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        static bool loading, building;
        static Action sceneBuilder;
        static bool reloadRequested;
        internal static int frame;
        internal static bool Quiet { get { return loading || building; } }

        /// <summary>Builds the scene with the host's builder and loads it, as Unity loads scene 0.</summary>
        public static void Load(Action build)
        {
            sceneBuilder = build;
            foreach (GameObject go in scene.ToArray())
                if (go.transform.parent == null && !go.destroyed) DestroyNow(go);
            scene.Clear();
            coroutines.Clear();
            destroys.Clear();
            loading = true;
            List<GameObject> made;
            try
            {
                build();
            }
            finally
            {
                loading = false;
                made = scene.ToList();
            }
            foreach (GameObject go in made) WakeTree(go, false);
        }

        internal static void RequestReload() { reloadRequested = true; }

        /// <summary>Takes a hierarchy the host built out of the scene: a prefab, which gets no messages.</summary>
        public static void Prefab(GameObject root)
        {
            root.inScene = false;
            scene.Remove(root);
            foreach (Transform c in root.transform.children) Prefab(c.gameObject);
        }

        /// <summary>Every live object of the running scene, in the order they were made.</summary>
        public static IEnumerable<GameObject> SceneObjects()
        {
            return scene.Where(g => !g.destroyed).ToArray();
        }

        internal static void Register(GameObject go)
        {
            if (building) return;
            go.inScene = true;
            scene.Add(go);
        }

        internal static void Later(Action action) { later.Add(action); }

        // ---- messages ----

        internal static bool Call(Component target, string name, object arg)
        {
            Type type = target.GetType();
            MethodInfo m = Find(type, name, arg);
            if (m == null) return false;
            try
            {
                object[] args = m.GetParameters().Length == 0 ? null : new object[] { arg };
                object result = m.Invoke(target, args);
                if (result is IEnumerator && target is MonoBehaviour) StartCoroutine((MonoBehaviour)target, (IEnumerator)result);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return true;
        }

        static MethodInfo Find(Type type, string name, object arg)
        {
            string key = type.FullName + "." + name + (arg == null ? "" : ":" + arg.GetType().Name);
            MethodInfo found;
            if (methods.TryGetValue(key, out found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 1 && (arg == null || ps[0].ParameterType.IsInstanceOfType(arg))) { found = m; break; }
                    if (ps.Length == 0 && found == null) found = m;
                }
            }
            methods[key] = found;
            return found;
        }

        static void Message(MonoBehaviour b, string name, object arg = null)
        {
            if (!b.destroyed) Call(b, name, arg);
        }

        internal static void Wake(Component c)
        {
            MonoBehaviour b = c as MonoBehaviour;
            if (b == null || b.destroyed) return;
            if (!b.awoken)
            {
                b.awoken = true;
                Message(b, "Awake");
            }
            if (b.enabled && !b.onEnabled && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.onEnabled = true;
                Message(b, "OnEnable");
            }
        }

        static void WakeTree(GameObject go, bool children)
        {
            if (go.destroyed || !go.inScene || !go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                Wake(c);
            }
            if (children)
                foreach (Transform t in go.transform.children.ToArray()) WakeTree(t.gameObject, true);
        }

        static void SleepTree(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (b == null || b.destroyed) continue;
                StopAll(b);
                Disable(b);
            }
            foreach (Transform t in go.transform.children.ToArray())
                if (t.gameObject.activeSelf) SleepTree(t.gameObject);
        }

        static void Disable(MonoBehaviour b)
        {
            if (!b.onEnabled) return;
            b.onEnabled = false;
            Message(b, "OnDisable");
        }

        internal static void ActivationChanged(GameObject go, bool nowActive)
        {
            if (!go.inScene || go.destroyed || Quiet) return;
            if (nowActive) WakeTree(go, true);
            else SleepTree(go);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb == null || mb.destroyed || Quiet || !mb.gameObject.inScene || !mb.gameObject.activeInHierarchy) return;
            if (mb.enabled) Wake(mb);
            else Disable(mb);
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co)
        {
            if (co != null) { co.done = true; coroutines.Remove(co); }
        }

        static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines.Where(c => c.owner == (object)owner).ToArray()) StopCoroutine(co);
        }

        static void Step(Coroutine co)
        {
            co.waitingFor = null;
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    StopCoroutine(co);
                    return;
                }
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) StopCoroutine(co);
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator) { co.stack.Push((IEnumerator)current); continue; }
                co.waitingFor = current ?? (object)frame;
                if (current is WaitForSeconds) co.resumeAt = Time.time + ((WaitForSeconds)current).seconds;
                if (current is Coroutine && ((Coroutine)current).done) continue;
                co.startFrame = frame;
                return;
            }
        }

        static bool Ready(Coroutine co, string stage)
        {
            object w = co.waitingFor;
            if (w is WaitForEndOfFrame) return stage == "end";
            if (w is WaitForFixedUpdate) return stage == "fixed" && co.startFrame < frame;
            if (stage != "update") return false;
            if (w is Coroutine) return ((Coroutine)w).done;
            if (w is WWW) return ((WWW)w).isDone;
            if (w is WaitForSeconds) return co.startFrame < frame && Time.time >= co.resumeAt;
            return co.startFrame < frame;
        }

        static void RunCoroutines(string stage)
        {
            foreach (Coroutine co in coroutines.ToArray())
                if (!co.done && Ready(co, stage)) Step(co);
        }

        // ---- frames ----

        /// <summary>Runs one frame of dt seconds: input, messages, coroutines, rendering, destruction.</summary>
        public static void Frame(float dt)
        {
            frame++;
            Time.Advance(dt);
            Input.NextFrame();
            foreach (Action a in later.ToArray()) { later.Remove(a); Guard(a); }
            EventSystems.EventSystem.Deliver();
            // Coroutines that yield WaitForFixedUpdate resume at most once per frame here,
            // whatever dt is. Unity resumes them after each physics step, and there can be zero or
            // several of those in one frame.
            RunCoroutines("fixed");
            MonoBehaviour[] live = Behaviours().ToArray();
            foreach (MonoBehaviour b in live)
                if (!b.started && Live(b)) { b.started = true; Message(b, "Start"); }
            // Each frame sends only Start and Update to scripts. Unity also sends FixedUpdate,
            // LateUpdate and OnGUI to enabled scripts, but this stub never does.
            foreach (Component c in Components().ToArray())
            {
                if (c is MonoBehaviour && ((MonoBehaviour)c).started && Live((MonoBehaviour)c)) Message((MonoBehaviour)c, "Update");
                else if (c is ITick && !c.destroyed && c.gameObject.activeInHierarchy && (!(c is Behaviour) || ((Behaviour)c).enabled)) Guard(((ITick)c).Tick);
            }
            RunCoroutines("update");
            foreach (Component c in Components().ToArray())
                if (c is UI.HorizontalLayoutGroup && c.gameObject.activeInHierarchy) ((UI.HorizontalLayoutGroup)c).Layout();
            foreach (Camera cam in Components().OfType<Camera>().ToArray())
                if (cam.enabled && cam.gameObject.activeInHierarchy) cam.Render();
            RunCoroutines("end");
            foreach (var d in destroys.ToArray())
            {
                if (d.Value > Time.time) continue;
                destroys.Remove(d);
                if (!d.Key.destroyed) DestroyNow(d.Key);
            }
            if (reloadRequested)
            {
                reloadRequested = false;
                Load(sceneBuilder);
            }
        }

        static void Guard(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        static bool Live(MonoBehaviour b) { return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy; }

        static IEnumerable<Component> Components()
        {
            foreach (GameObject go in scene.ToArray())
                if (!go.destroyed)
                    foreach (Component c in go.components.ToArray()) yield return c;
        }

        static IEnumerable<MonoBehaviour> Behaviours() { return Components().OfType<MonoBehaviour>(); }

        /// <summary>The app goes to the background (true) or comes back (false).</summary>
        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour b in Behaviours().ToArray())
                if (b.gameObject.activeInHierarchy) Message(b, "OnApplicationPause", paused);
        }

        // ---- destruction ----

        internal static void DestroyLater(Object obj, float delay)
        {
            destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void DestroyNow(Object obj)
        {
            GameObject go = obj as GameObject;
            if (go == null)
            {
                Component c = (Component)obj;
                // Destroying a Transform does nothing here and logs nothing. Unity refuses to
                // destroy a Transform and logs an error.
                if (c is Transform) return;
                MonoBehaviour b = c as MonoBehaviour;
                if (b != null && c.gameObject.inScene)
                {
                    StopAll(b);
                    Disable(b);
                    if (b.awoken) Message(b, "OnDestroy");
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                return;
            }
            if (go.inScene && go.activeInHierarchy) SleepTree(go);
            DestroyTree(go);
            if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
            go.transform.parentTransform = null;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (b != null && b.awoken && go.inScene) { StopAll(b); Message(b, "OnDestroy"); }
                c.destroyed = true;
            }
            go.destroyed = true;
            scene.Remove(go);
            foreach (Transform t in go.transform.children.ToArray()) DestroyTree(t.gameObject);
        }

        // ---- Instantiate ----

        internal static Object Clone(Object original)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy;
            building = true;
            try
            {
                copy = CopyTree(source, null, map);
            }
            finally
            {
                building = false;
            }
            copy.name = source.name + "(Clone)";
            foreach (var pair in map.ToArray())
                if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
            Place(copy);
            if (!loading) WakeTree(copy, true);
            return original is GameObject ? copy : map[original];
        }

        static void Place(GameObject go)
        {
            Register(go);
            foreach (Transform t in go.transform.children) Place(t.gameObject);
        }

        static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(source.name);
            go.tag = source.tag;
            go.activeSelfFlag = source.activeSelfFlag;
            map[source] = go;
            for (int i = 0; i < source.components.Count; i++)
            {
                Component src = source.components[i];
                Component c;
                if (i == 0)
                {
                    c = src is RectTransform ? go.AddComponent<RectTransform>() : go.transform;
                }
                else
                {
                    c = (Component)Activator.CreateInstance(src.GetType());
                    c.gameObject = go;
                    go.components.Add(c);
                }
                map[src] = c;
            }
            if (parent != null)
            {
                go.transform.parentTransform = parent;
                parent.children.Add(go.transform);
            }
            foreach (Transform child in source.transform.children) CopyTree(child.gameObject, go.transform, map);
            return go;
        }

        static readonly Assembly engineAssembly = typeof(Engine).Assembly;

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(Component); t = t.BaseType)
            {
                bool engine = t.Assembly == engineAssembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!engine && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (!engine && !Serializable(f.FieldType)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map));
                }
            }
        }

        static bool Serializable(Type t)
        {
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t) || t.IsSerializable;
        }

        static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            if (v == null || v is string || v.GetType().IsValueType) return v;
            Object o = v as Object;
            if (o != null)
            {
                Object mapped;
                if (map.TryGetValue(o, out mapped)) return mapped;
                if (o is Material) return new Material((Material)o);
                return o;
            }
            if (v is Array)
            {
                Array a = (Array)((Array)v).Clone();
                for (int i = 0; i < a.Length; i++) a.SetValue(CopyValue(a.GetValue(i), map), i);
                return a;
            }
            if (v is IList && v.GetType().IsGenericType)
            {
                IList list = (IList)Activator.CreateInstance(v.GetType());
                foreach (object e in (IList)v) list.Add(CopyValue(e, map));
                return list;
            }
            if (v is Events.UnityEventBase || v.GetType().IsSerializable && !(v is Delegate))
            {
                object copy = Activator.CreateInstance(v.GetType());
                CopyFields(v, copy, map);
                return copy;
            }
            return v;
        }
    }
}
