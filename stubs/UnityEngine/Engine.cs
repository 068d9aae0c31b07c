// Host API of the engine stand-in (not Unity API): the frame loop that the start and the tests
// drive. It calls the scripts' Awake/Start/Update/OnApplicationQuit through reflection (private
// ones too), steps coroutines and InvokeRepeating, and prints exceptions from them to Console.Out.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        internal class Repeating
        {
            internal MonoBehaviour owner;
            internal string method;
            internal float next;
            internal float rate;
        }

        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<Repeating> invokes = new List<Repeating>();
        internal static int frame;
        static float lastTickTime = -1;
        static bool quit;
        static volatile bool cancelled;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        public static bool QuitRequested { get { return quit; } }

        internal static void RequestQuit()
        {
            quit = true;
        }

        public static void Reset()
        {
            objects.Clear();
            coroutines.Clear();
            invokes.Clear();
            Input.mousePosition = new Vector3(0, 0, 0);
            Input.keysDown.Clear();
            Input.keysHeld.Clear();
            Screen.SetResolution(800, 600, false);
            quit = false;
            lastTickTime = -1;
            PlayerPrefs.Reload();
        }

        public static void Tick()
        {
            frame++;
            float now = Time.realtimeSinceStartup;
            Time.deltaTime = lastTickTime < 0 ? 0 : now - lastTickTime;
            lastTickTime = now;

            // Awake for components whose object is active, then Start for enabled ones; again for
            // objects that those calls activated or created.
            bool again = true;
            while (again)
            {
                again = false;
                foreach (MonoBehaviour mb in Behaviours())
                {
                    if (mb.awoken || !mb.gameObject.activeInHierarchy) continue;
                    mb.awoken = again = true;
                    Call(mb, "Awake");
                }
                foreach (MonoBehaviour mb in Behaviours())
                {
                    if (!mb.awoken || mb.started || !mb.enabled || !mb.gameObject.activeInHierarchy) continue;
                    mb.started = again = true;
                    Call(mb, "Start");
                }
            }

            foreach (MonoBehaviour mb in Behaviours())
            {
                if (mb.started && mb.enabled && mb.gameObject.activeInHierarchy) Call(mb, "Update");
            }

            foreach (Repeating r in invokes.ToArray())
            {
                if (Time.realtimeSinceStartup < r.next) continue;
                r.next += r.rate;
                Call(r.owner, r.method);
            }

            foreach (Coroutine c in coroutines.ToArray())
            {
                if (!c.done && c.Ready) c.Step();
            }
            coroutines.RemoveAll(c => c.done);

            Input.keysDown.Clear();
        }

        public static void Run(int fps = 60)
        {
            cancelled = false;
            ConsoleCancelEventHandler onCancel = (sender, e) => { e.Cancel = true; cancelled = true; };
            Console.CancelKeyPress += onCancel;
            float period = 1f / fps;
            float next = Time.realtimeSinceStartup;
            while (!quit && !cancelled)
            {
                // The host's keyboard: an Escape typed in the terminal is down for this frame.
                while (!Console.IsInputRedirected && Console.KeyAvailable)
                {
                    if (Console.ReadKey(true).Key == ConsoleKey.Escape) Input.keysDown.Add(KeyCode.Escape);
                }
                Tick();
                next += period;
                float wait = next - Time.realtimeSinceStartup;
                if (wait > 0) Thread.Sleep((int)(wait * 1000));
                else next = Time.realtimeSinceStartup;
            }
            Console.CancelKeyPress -= onCancel;
            Shutdown();
        }

        // OnApplicationQuit on every component; Unity also writes PlayerPrefs on quit.
        public static void Shutdown()
        {
            foreach (GameObject go in objects.ToArray())
            {
                foreach (Component c in go.components.ToArray()) Call(c, "OnApplicationQuit");
            }
            PlayerPrefs.Save();
        }

        static List<MonoBehaviour> Behaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in objects.ToArray())
            {
                foreach (Component c in go.components)
                {
                    if (c is MonoBehaviour mb) list.Add(mb);
                }
            }
            return list;
        }

        // Calls a no-argument method (any visibility, declared on the type or a base) if it exists;
        // an exception it throws is printed with its stack trace.
        internal static void Call(object target, string name)
        {
            Type type = target.GetType();
            if (!methods.TryGetValue((type, name), out MethodInfo m))
            {
                for (Type t = type; t != null && m == null; t = t.BaseType)
                {
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                methods[(type, name)] = m;
            }
            if (m == null) return;
            try
            {
                m.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine(e.InnerException);
            }
        }
    }
}
