// Stand-in for Unity's object model: Object, GameObject, Component, Behaviour, MonoBehaviour,
// Transform/RectTransform, the attributes and yield instructions the scripts use. The frame loop
// that calls Awake/Start/Update and steps coroutines is in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.UI;

namespace UnityEngine
{
    public class Object
    {
        string objectName;

        // A component's name is its GameObject's name.
        public string name
        {
            get { return this is Component c ? c.gameObject.name : objectName; }
            set { if (this is Component c) c.gameObject.name = value; else objectName = value; }
        }

        // Frees what the object holds: a destroyed texture keeps no pixels, so a later read fails, as in Unity.
        public static void Destroy(Object obj)
        {
            if (obj is Texture2D t) t.pixels = null;
        }

        // Copies a GameObject with its children and their components; the copy is unparented,
        // named "<name>(Clone)" and gets Awake/Start as new components do.
        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject source = (GameObject)(Object)original;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(source, null, map);
            copy.name = source.name + "(Clone)";
            foreach (Object o in map.Values)
            {
                if (o is Component c) Remap(c, map);
            }
            return (T)(Object)copy;
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject go = (GameObject)source.MemberwiseClone();
            map[source] = go;
            go.components = new List<Component>();
            foreach (Component c in source.components)
            {
                Component k = (Component)c.MemberwiseClone();
                k.owner = go;
                map[c] = k;
                go.components.Add(k);
                if (k is MonoBehaviour mb) mb.awoken = mb.started = false;
                if (k is Button b) b.onClick = new Button.ButtonClickedEvent();
            }
            go.transform = (Transform)map[source.transform];
            go.transform.parentTransform = parent;
            go.transform.children = new List<Transform>();
            if (parent != null) parent.children.Add(go.transform);
            Engine.objects.Add(go);
            foreach (Transform child in source.transform.children) CloneTree(child.gameObject, go.transform, map);
            return go;
        }

        // Fields that point into the copied hierarchy are pointed at the copies.
        static void Remap(Component c, Dictionary<Object, Object> map)
        {
            for (Type t = c.GetType(); t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.GetValue(c) is Object o && map.TryGetValue(o, out Object copy)) f.SetValue(c, copy);
                }
            }
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();

        public Transform transform { get; internal set; }
        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy
        {
            get { return activeSelf && (transform.parentTransform == null || transform.parentTransform.gameObject.activeInHierarchy); }
        }

        // Every transform is a RectTransform, so asking for one adds nothing.
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = new RectTransform();
            transform.owner = this;
            this.components.Add(transform);
            Engine.objects.Add(this);
            foreach (Type t in components)
            {
                if (FindComponent(t) == null) AddComponent(t);
            }
        }

        // Deactivating stops the coroutines of the behaviours that are no longer active, as Unity does.
        public void SetActive(bool value)
        {
            activeSelf = value;
            if (!value) Engine.coroutines.RemoveAll(c => c.StopIf(!c.owner.gameObject.activeInHierarchy));
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        // [RequireComponent] types are added first when missing. Awake comes with the next Tick.
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (FindComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.owner = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t) return t;
            }
            return default(T);
        }

        internal Component FindComponent(Type type)
        {
            return components.Find(c => type.IsInstanceOfType(c));
        }

        public void SendMessage(string methodName)
        {
            foreach (Component c in components.ToArray()) Engine.Call(c, methodName);
        }

        public static GameObject Find(string name)
        {
            return Engine.objects.Find(go => go.name == name && go.activeInHierarchy);
        }
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner.transform; } }

        public T GetComponent<T>()
        {
            return owner.GetComponent<T>();
        }

        public void SendMessage(string methodName)
        {
            owner.SendMessage(methodName);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        // The first step runs now; an inactive object can't start one (Unity logs an error).
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Console.WriteLine("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(this, routine);
            Engine.coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopAllCoroutines()
        {
            Engine.coroutines.RemoveAll(c => c.StopIf(c.owner == this));
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Engine.invokes.Add(new Engine.Repeating { owner = this, method = methodName, next = Time.realtimeSinceStartup + time, rate = repeatRate });
        }

        public static void print(object message)
        {
            Console.WriteLine(message);
        }
    }

    public class Transform : Component
    {
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 localEulerAngles { get; set; }

        // Rotation and scale are not modelled: the world position is the sum of local positions.
        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
        }

        // Keeps the world position, as Unity's SetParent(parent) does.
        public void SetParent(Transform parent)
        {
            Vector3 world = position;
            parentTransform?.children.Remove(this);
            parentTransform = parent;
            parent?.children.Add(this);
            Vector3 p = parent == null ? new Vector3(0, 0, 0) : parent.position;
            localPosition = new Vector3(world.x - p.x, world.y - p.y, world.z - p.z);
        }

        public Transform Find(string name)
        {
            return children.Find(t => t.name == name);
        }
    }

    // Anchors sit at the parent's centre and the pivot at the rect's centre, so anchoredPosition is
    // localPosition's x/y and rect is centred on the position.
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }

        public Vector2 anchoredPosition
        {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Rect rect
        {
            get { return new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y); }
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class WaitForEndOfFrame
    {
    }

    // A running coroutine: a stack of enumerators, the innermost on top.
    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal int resumeFrame;
        internal float resumeTime;
        internal Coroutine waitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        // Marks the coroutine stopped when stop is true; returns stop (for RemoveAll).
        internal bool StopIf(bool stop)
        {
            if (stop) done = true;
            return stop;
        }

        internal bool Ready
        {
            get
            {
                if (waitFor != null) return waitFor.done;
                return Engine.frame >= resumeFrame && Time.realtimeSinceStartup >= resumeTime;
            }
        }

        // Runs until the next yield that waits; a yielded IEnumerator runs nested first.
        internal void Step()
        {
            waitFor = null;
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    done = true;
                    return;
                }
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) done = true;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                if (y is Coroutine other)
                {
                    waitFor = other;
                    return;
                }
                resumeFrame = Engine.frame + 1;
                resumeTime = y is WaitForSeconds w ? Time.realtimeSinceStartup + w.seconds : 0;
                return;
            }
        }
    }
}
