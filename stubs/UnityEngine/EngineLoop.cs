// Stand-in for the Unity engine's player loop: see README.md. Not a Unity API: the start (Player)
// and the tests drive it with Frame(deltaTime). It sends the MonoBehaviour messages, resumes
// coroutines, fires Invoke timers and carries out Destroy at the end of each frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal IEnumerator Root;
        internal string MethodName;
        internal bool done;
        internal int waitFrame;
        internal float waitTime;
        internal object waitFor;

        internal bool Ready
        {
            get
            {
                if (Time.frameCount < waitFrame || Time.time < waitTime) return false;
                if (waitFor is WWW www) return www.isDone;
                if (waitFor is Coroutine other) return other.done;
                if (waitFor is CustomYieldInstruction custom) return !custom.keepWaiting;
                return true;
            }
        }
    }

    public static class EngineLoop
    {
        const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        sealed class InvokeEntry { public MonoBehaviour owner; public string name; public float time; public float rate; }

        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();

        /// <summary>Runs one frame of deltaTime seconds (scaled by Time.timeScale).</summary>
        public static void Frame(float deltaTime)
        {
            Time.Advance(deltaTime);
            List<MonoBehaviour> all = Behaviours();
            foreach (MonoBehaviour b in all)
                if (!b.started && b.isActiveAndEnabled && !b.destroyed) { b.started = true; Call(b, "Start"); }
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                Each(all, "FixedUpdate");
            }
            Each(all, "Update");
            RunInvokes();
            RunCoroutines();
            Each(all, "LateUpdate");
            GUI.BeginFrame();
            // Each behaviour gets one OnGUI call per frame here, whereas Unity calls OnGUI once
            // for each GUI event, so a frame has at least a layout pass and a repaint pass.
            Each(all, "OnGUI");
            RunDestroys();
        }

        /// <summary>OnApplicationQuit to every behaviour of the scene.</summary>
        public static void Quit()
        {
            foreach (MonoBehaviour b in Behaviours()) Call(b, "OnApplicationQuit");
        }

        internal static void Reset()
        {
            coroutines.Clear();
            invokes.Clear();
            destroys.Clear();
            Time.Reset();
        }

        static List<MonoBehaviour> Behaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in Scene.AllObjects())
                if (go.activeInHierarchy)
                    foreach (Component c in go.Components())
                        if (c is MonoBehaviour mb && mb.awoken) list.Add(mb);
            return list;
        }

        static void Each(List<MonoBehaviour> all, string message)
        {
            foreach (MonoBehaviour b in all)
                if (b.started && b.isActiveAndEnabled && !b.destroyed) Call(b, message);
        }

        internal static MethodInfo FindMethod(Type type, string name, object[] args)
        {
            int count = args == null ? 0 : args.Length;
            var key = (type, name, count);
            if (!methods.TryGetValue(key, out MethodInfo found))
            {
                for (Type t = type; t != null && found == null; t = t.BaseType)
                    found = t.GetMethods(AnyInstance).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == count);
                methods[key] = found;
            }
            return found;
        }

        static object Invoke(MonoBehaviour b, MethodInfo m, object[] args)
        {
            try { return m.Invoke(b, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (ArgumentException e) { Debug.LogException(e); }
            return null;
        }

        /// <summary>Calls a message on one behaviour if it has it; an IEnumerator result runs as a coroutine.</summary>
        internal static void Call(MonoBehaviour b, string message)
        {
            MethodInfo m = FindMethod(b.GetType(), message, null);
            if (m == null) return;
            if (Invoke(b, m, null) is IEnumerator routine) StartCoroutine(b, routine, message);
        }

        internal static void Send(GameObject go, string name, object value, SendMessageOptions options)
        {
            object[] args = value == null ? null : new[] { value };
            bool received = false;
            foreach (Component c in go.Components().ToArray())
            {
                if (!(c is MonoBehaviour b) || b.destroyed) continue;
                MethodInfo m = FindMethod(b.GetType(), name, args) ?? FindMethod(b.GetType(), name, args == null ? new object[1] : null);
                if (m == null) continue;
                received = true;
                Invoke(b, m, m.GetParameters().Length == 0 ? null : args ?? new object[1]);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + name + " has no receiver!");
        }

        internal static void Wake(MonoBehaviour b)
        {
            if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
            if (b.enabled && !b.enabledSent && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.enabledSent = true;
                Call(b, "OnEnable");
            }
        }

        internal static void Disable(MonoBehaviour b)
        {
            if (!b.enabledSent) return;
            b.enabledSent = false;
            Call(b, "OnDisable");
        }

        /// <summary>OnDisable to the hierarchy's active behaviours; their coroutines stop.</summary>
        internal static void SendDisable(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.Components().ToArray())
                if (c is MonoBehaviour b)
                {
                    Disable(b);
                    StopCoroutines(b, r => true);
                }
            foreach (Transform child in go.transform.Children()) SendDisable(child.gameObject);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { owner = owner, Root = routine, MethodName = methodName };
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                if (c.stack.Count == 0) { c.done = true; break; }
                IEnumerator top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.done = true; break; }
                if (!moved) { c.stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { c.stack.Push(nested); continue; }
                // Null, WaitForEndOfFrame and any other yielded value resume on the next frame
                // here; in Unity, WaitForEndOfFrame resumes at the end of the current frame.
                c.waitFrame = Time.frameCount + 1;
                c.waitTime = y is WaitForSeconds w ? Time.time + w.seconds : 0f;
                c.waitFor = y;
                if (y is WWW || y is Coroutine || y is CustomYieldInstruction) c.waitFrame = 0;
                return;
            }
            coroutines.Remove(c);
        }

        static void RunCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { c.done = true; coroutines.Remove(c); continue; }
                if (c.Ready) Step(c);
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in coroutines.ToArray())
                if (c.owner == (object)owner && which(c)) { c.done = true; coroutines.Remove(c); }
        }

        internal static void AddInvoke(MonoBehaviour owner, string name, float time, float rate)
        {
            invokes.Add(new InvokeEntry { owner = owner, name = name, time = Time.time + time, rate = rate });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string name)
        {
            invokes.RemoveAll(i => i.owner == (object)owner && (name == null || i.name == name));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string name)
        {
            return invokes.Any(i => i.owner == (object)owner && (name == null || i.name == name));
        }

        static void RunInvokes()
        {
            foreach (InvokeEntry i in invokes.ToArray())
            {
                if (i.time > Time.time || !invokes.Contains(i)) continue;
                if (i.owner.destroyed) { invokes.Remove(i); continue; }
                if (i.rate > 0f) i.time += i.rate; else invokes.Remove(i);
                MethodInfo m = FindMethod(i.owner.GetType(), i.name, null);
                if (m == null) Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.name + " couldn't be called.");
                else Invoke(i.owner, m, null);
            }
        }

        internal static void ScheduleDestroy(Object obj, float at)
        {
            destroys.Add(new KeyValuePair<Object, float>(obj, at));
        }

        static void RunDestroys()
        {
            foreach (KeyValuePair<Object, float> d in destroys.ToArray())
                if (d.Value <= Time.time)
                {
                    destroys.Remove(d);
                    DestroyNow(d.Key);
                }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                SendDisable(go);
                DestroyTree(go);
                go.transform.SetParentRaw(null);
                Scene.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is Transform) { Debug.LogError("Destroying the transform component is not allowed."); return; }
                if (c is MonoBehaviour b) DestroyBehaviour(b);
                c.destroyed = true;
                c.gameObject.Detach(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Component c in go.Components().ToArray())
            {
                if (c is MonoBehaviour b) DestroyBehaviour(b);
                c.destroyed = true;
            }
            foreach (Transform child in go.transform.Children()) DestroyTree(child.gameObject);
            go.destroyed = true;
        }

        static void DestroyBehaviour(MonoBehaviour b)
        {
            Disable(b);
            StopCoroutines(b, r => true);
            CancelInvoke(b, null);
            if (b.awoken) Call(b, "OnDestroy");
        }
    }
}
