// Stand-in for the engine's player loop: the host's part that Unity's player does (waking and starting
// behaviours, the frame's messages, coroutines, destruction) and a paced run that takes console commands.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Host
    {
        public const float FrameTime = 0.02f;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> doomed = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static bool running, initialized;

        public static bool QuitRequested { get; internal set; }
        internal static bool Drawing { get; private set; }

        // Takes every object out, so that a new scene can be built in the same process.
        public static void Reset()
        {
            foreach (var o in objects.ToList()) Destroy(o, true);
            objects.Clear();
            coroutines.Clear();
            doomed.Clear();
            Physics.Clear();
            Input.Clear();
            Application.ClearHandlers();
            running = QuitRequested = false;
            Time.timeAsDouble = 0;
            Time.frameCount = 0;
        }

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames && !QuitRequested; i++) Frame();
        }

        public static void Hold(KeyCode key, int frames = 1) => Input.Hold(key, frames);
        public static void Mouse(int button, float dx = 0, float dy = 0) => Input.Mouse(button, new Vector2(dx, dy));
        public static void Scroll(float dy) => Input.Scroll(dy);

        static void Frame()
        {
            if (!running)
            {
                running = true;
                if (!initialized) RunInitializers();
                initialized = true;
                foreach (var c in AllComponents().Where(c => c.gameObject.activeInHierarchy)) Awake(c);
            }
            Time.frameCount++;
            Time.timeAsDouble += FrameTime;
            Input.BeginFrame();
            foreach (var b in Live().Where(b => !b.started))
            {
                b.started = true;
                Send(b, "Start");
            }
            // FixedUpdate runs exactly once a frame with one physics step; Unity's loop runs it
            // zero or more times a frame, depending on elapsed time.
            Broadcast("FixedUpdate");
            Physics.Step(FrameTime);
            Broadcast("Update");
            RunCoroutines();
            Broadcast("LateUpdate");
            Input.EndFrame();
            foreach (var o in doomed.ToList()) Destroy(o, true);
            doomed.Clear();
        }

        static void RunInitializers()
        {
            var seen = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToList();
            for (int i = 0; i < seen.Count; i++)
                foreach (var name in seen[i].GetReferencedAssemblies())
                    if (!name.Name.StartsWith("System") && !name.Name.StartsWith("Microsoft") && seen.All(a => a.GetName().Name != name.Name))
                        try { seen.Add(Assembly.Load(name)); } catch (System.IO.IOException) { }
            var methods = seen.Where(a => a.GetReferencedAssemblies().Any(r => r.Name == "UnityEngine"))
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Where(m => m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute)));
            // These run on the first frame, before any Awake, whatever the load type; Unity's
            // default load type runs them after the scene's Awake calls.
            foreach (var m in methods) m.Invoke(null, null);
        }

        static IEnumerable<Component> AllComponents() => objects.ToList().SelectMany(o => o.components.ToList());

        static IEnumerable<MonoBehaviour> Live() =>
            AllComponents().OfType<MonoBehaviour>().Where(b => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy);

        internal static void Broadcast(string message, params object[] args)
        {
            foreach (var b in Live().Where(b => b.started)) Send(b, message, args);
        }

        internal static void Awake(Component c)
        {
            if (c.awoken) return;
            c.awoken = true;
            Send(c, "Awake");
        }

        internal static void Added(Component c)
        {
            if (running && c.gameObject.activeInHierarchy) Awake(c);
        }

        internal static void Activated(GameObject go)
        {
            if (!running || !go.activeInHierarchy) return;
            foreach (var c in go.GetComponentsInSelfAndChildren()) Awake(c);
        }

        static IEnumerable<Component> GetComponentsInSelfAndChildren(this GameObject go) =>
            go.components.ToList().Concat(go.transform.children.ToList().Where(t => t.gameObject.activeSelf)
                .SelectMany(t => t.gameObject.GetComponentsInSelfAndChildren()));

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out var found)) return found;
            for (var t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
            return messages[(type, name)] = found;
        }

        // Calls a message on one component as the engine does: by name, private ones included;
        // an exception is logged and the loop goes on.
        internal static void Send(Component c, string message, params object[] args)
        {
            if (c.destroyed) return;
            var method = FindMethod(c.GetType(), message);
            if (method == null) return;
            try
            {
                object result = method.Invoke(c, method.GetParameters().Length == 0 ? null : args);
                // Any message that returns an IEnumerator becomes a coroutine; Unity does this for
                // Start and some event messages, but not for Update.
                if (result is IEnumerator routine && c is MonoBehaviour mb) StartCoroutine(mb, routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError($"{e.InnerException.GetType().Name}: {e.InnerException.Message}\n{e.InnerException.StackTrace}");
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        static void Advance(Coroutine co)
        {
            bool more;
            try { more = co.routine.MoveNext(); }
            catch (Exception e)
            {
                Debug.LogError($"{e.GetType().Name}: {e.Message}\n{e.StackTrace}");
                more = false;
            }
            if (!more)
            {
                co.done = true;
                return;
            }
            co.waitFrame = Time.frameCount;
            // Only WaitForSeconds sets a delay; any other yielded value, including another
            // IEnumerator or a Coroutine, waits a single frame, whereas Unity waits for a nested
            // coroutine to finish.
            co.waitUntil = co.routine.Current is WaitForSeconds w ? Time.timeAsDouble + w.seconds : 0;
        }

        static void RunCoroutines()
        {
            foreach (var co in coroutines.ToList())
            {
                if (co.done || co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) co.done = true;
                else if (Time.frameCount > co.waitFrame && Time.timeAsDouble >= co.waitUntil - 1e-6) Advance(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static void Destroy(Object obj, bool now)
        {
            if (obj is null || obj.destroyed) return;
            if (!now)
            {
                if (!doomed.Contains(obj)) doomed.Add(obj);
                return;
            }
            switch (obj)
            {
                case GameObject go:
                    foreach (var child in go.transform.children.ToList()) Destroy(child.gameObject, true);
                    foreach (var c in go.components.ToList()) if (!(c is Transform)) Destroy(c, true);
                    go.transform.destroyed = true;
                    go.transform.parent?.children.Remove(go.transform);
                    objects.Remove(go);
                    break;
                case Transform _:
                    // Destroying a Transform on its own is ignored without a message; Unity
                    // refuses it with an error.
                    return;
                case Component c:
                    // Only OnDestroy is sent; Unity first sends OnDisable to enabled behaviours.
                    if (c.awoken) Send(c, "OnDestroy");
                    c.gameObject.components.Remove(c);
                    break;
            }
            obj.destroyed = true;
        }

        // The paced run: game time keeps with the wall clock, and console commands come from input,
        // one a line. It ends when quitting is allowed or at the end of the input.
        public static void Run(TextReader input)
        {
            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();
            var clock = System.Diagnostics.Stopwatch.StartNew();
            double resumeAt = 0;
            long frame = 0;
            while (!QuitRequested)
            {
                while (Time.timeAsDouble >= resumeAt && lines.TryTake(out string line))
                    resumeAt = Command(line, resumeAt);
                if (lines.IsCompleted && Time.timeAsDouble >= resumeAt) break;
                Frame();
                frame++;
                int ahead = (int)(frame * FrameTime * 1000 - clock.ElapsedMilliseconds);
                if (ahead > 0) Thread.Sleep(ahead);
            }
        }

        static double Command(string line, double resumeAt)
        {
            string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return resumeAt;
            float Arg(int i, float fallback) => w.Length > i ? float.Parse(w[i], CultureInfo.InvariantCulture) : fallback;
            GameObject Target() => w.Length > 1 ? GameObject.Find(w[1]) : null;
            switch (w[0])
            {
                case "mouse": Mouse((int)Arg(1, 0), Arg(2, 0), Arg(3, 0)); break;
                case "scroll": Scroll(Arg(1, 0)); break;
                case "wait": return Time.timeAsDouble + Arg(1, 0);
                case "quit": Application.Quit(); break;
                case "screen": Screen(); break;
                case "gizmos": DrawGizmos(); break;
                case "click":
                    var button = Target()?.GetComponent<Button>();
                    if (button == null) Console.WriteLine($"no active button {w.ElementAtOrDefault(1)}");
                    else button.onClick.Invoke();
                    break;
                case "select":
                    var dropdown = Target()?.GetComponent<TMP_Dropdown>();
                    if (dropdown == null) Console.WriteLine($"no active dropdown {w.ElementAtOrDefault(1)}");
                    else dropdown.value = (int)Arg(2, 0);
                    break;
                case "call": Call(Target(), w.ElementAtOrDefault(2)); break;
                default:
                    if (Enum.TryParse(w[0], out KeyCode key)) Hold(key, (int)Arg(1, 1));
                    else Console.WriteLine($"unknown command: {line}");
                    break;
            }
            return resumeAt;
        }

        // Calls a parameterless method, public or marked [ContextMenu], on each component of the object.
        public static int Call(GameObject target, string method)
        {
            int calls = 0;
            foreach (var c in target?.components.ToList() ?? new List<Component>())
            {
                var m = c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(x => x.Name == method && x.GetParameters().Length == 0
                        && (x.IsPublic || x.IsDefined(typeof(ContextMenu))));
                if (m == null) continue;
                calls++;
                try { m.Invoke(c, null); }
                catch (TargetInvocationException e) { Debug.LogError($"{e.InnerException.GetType().Name}: {e.InnerException.Message}"); }
            }
            if (calls == 0) Console.WriteLine($"no method {method} on {target?.name ?? "(no active object)"}");
            return calls;
        }

        // Runs the scripts' gizmo drawing; each Gizmos call prints a line.
        public static void DrawGizmos()
        {
            Drawing = true;
            Broadcast("OnDrawGizmos");
            // OnDrawGizmosSelected goes to every live behaviour, as if all objects were selected;
            // Unity calls it only for the selection.
            Broadcast("OnDrawGizmosSelected");
            Drawing = false;
        }

        // Prints what the screen shows: the active objects with their positions and UI state, then the OnGUI labels.
        public static void Screen()
        {
            foreach (var o in objects.Where(o => o.activeInHierarchy))
            {
                string line = $"{o.name} {o.transform.position}";
                var text = o.GetComponent<TextMeshProUGUI>();
                if (text != null) line += $" text=\"{text.text?.Replace("\n", "\\n")}\"";
                var image = o.GetComponent<RawImage>();
                if (image != null) line += image.texture == null ? " image=none" : $" image={image.texture.width}x{image.texture.height}";
                var dropdown = o.GetComponent<TMP_Dropdown>();
                if (dropdown != null) line += $" dropdown={dropdown.value}";
                if (o.GetComponent<Button>() != null) line += " [button]";
                Console.WriteLine(line);
            }
            Drawing = true;
            // OnGUI runs once per call; Unity calls it several times a frame, once per GUI event.
            Broadcast("OnGUI");
            Drawing = false;
        }
    }
}
