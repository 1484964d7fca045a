// Stand-in for the Unity engine (not Unity's code): the scene objects that the scripts under src/
// call, with the player loop's part in Engine.cs.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>Clones a GameObject with its components, their field values and its children.</summary>
        public static GameObject Instantiate(GameObject original)
        {
            // Fields are copied as they stand, so a reference to one of the original's components
            // or children still points at the original, where Unity would point it at the matching
            // clone.
            return original.Clone(original.name + "(Clone)");
        }

        /// <summary>Carried out at the end of the frame, as the engine does.</summary>
        public static void Destroy(Object obj)
        {
            // At frame end this stub handles only GameObjects; a destroyed Component stays
            // attached, and no destroyed object compares equal to null, unlike Unity.
            Engine.pendingDestroys.Add(obj);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
        }

        public Transform transform => (Transform)components[0];

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            if (component is Transform replacement)
            {
                // A UI object's RectTransform takes the place of its plain Transform.
                Transform old = transform;
                replacement.gameObject = this;
                replacement.parent = old.parent;
                replacement.children = old.children;
                foreach (Transform child in old.children)
                    child.parent = replacement;
                if (old.parent != null)
                    old.parent.children[old.parent.children.IndexOf(old)] = replacement;
                components[0] = replacement;
                return component;
            }
            Attach(component);
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (Component component in components)
                if (component is T found)
                    return found;
            return null;
        }

        private void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour)
                Engine.Register(behaviour);
        }

        internal GameObject Clone(string cloneName)
        {
            GameObject clone = new GameObject(cloneName);
            clone.components.Clear();
            foreach (Component component in components)
            {
                Component copy = component.Copy();
                if (copy is Transform t)
                {
                    t.parent = null;
                    t.children = new List<Transform>();
                    copy.gameObject = clone;
                    clone.components.Add(copy);
                }
                else
                    clone.Attach(copy);
            }
            foreach (Transform child in transform.children)
                child.gameObject.Clone(child.gameObject.name).transform.SetParent(clone.transform);
            return clone;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }

        internal Component Copy()
        {
            return (Component)MemberwiseClone();
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(this, routine);
            if (coroutine.Step())
                Engine.coroutines.Add(coroutine);
            return coroutine;
        }

        /// <summary>Calls Awake, Start, Update or OnEnable, public or private, where the script has it.</summary>
        internal void Call(string message)
        {
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null)?.Invoke(this, null);
        }
    }

    public class Transform : Component
    {
        internal Transform parent;
        internal List<Transform> children = new List<Transform>();

        public Vector3 localScale = Vector3.one;
        public Vector3 localPosition;

        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            return children[index];
        }

        /// <summary>The direct child with this name, or null.</summary>
        public Transform Find(string n)
        {
            // Unlike Unity's Find, a name containing '/' is not read as a path.
            return children.Find(child => child.gameObject.name == n);
        }

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            // Local position and scale are kept; Unity's SetParent keeps the world position and
            // changes these instead.
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        public Rect rect;
        public Vector2 anchoredPosition;

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            if (axis == Axis.Horizontal)
                rect.width = size;
            else
                rect.height = size;
        }
    }
}
