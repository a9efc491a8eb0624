// Stand-in for the Unity engine: objects, components and the transform hierarchy, as far as the game's scripts use them.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        // A destroyed object compares equal to null, as in Unity.
        static bool IsNull(Object obj) => (object)obj == null || obj.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object obj ? this == obj : other == null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// The object is destroyed at once, even mid-frame, while Unity waits until the end of the
        /// frame. A destroyed component also stays in its object's list, while Unity removes it.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            obj.destroyed = true;
            if (obj is GameObject gameObject)
            {
                gameObject.components.ForEach(component => component.destroyed = true);
                gameObject.transform.children.ToList().ForEach(child => Destroy(child.gameObject));
                gameObject.transform.parent = null;
                SceneManager.objects.Remove(gameObject);
            }
        }

        // A clone of the original's name, tag, local placement and children, under that parent.
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            // No components are copied and the name is kept as it is, while Unity copies every
            // component and adds "(Clone)" to the name.
            var clone = new GameObject(original.name) { tag = original.tag };
            clone.SetActive(original.activeSelf);
            clone.transform.parent = parent;
            clone.transform.SetLocalPositionAndRotation(original.transform.localPosition, original.transform.localRotation);
            foreach (Transform child in original.transform) Instantiate(child.gameObject, clone.transform);
            return clone;
        }
    }

    public class GameObject : Object
    {
        /// <summary>
        /// Any string can be set as a tag here, while Unity throws for a tag that is not defined.
        /// </summary>
        public string tag = "Untagged";
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        // A new object belongs to the loaded scene.
        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = AddComponent<Transform>();
            SceneManager.objects.Add(this);
        }

        public bool CompareTag(string tag) => this.tag == tag;
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            SceneManager.objects.Where(obj => obj.activeSelf && obj.CompareTag(tag)).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class Behaviour : Component { }

    // Start and Update are called by the player loop (Engine.RunFrame).
    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        // Runs the routine at once up to its first yield, then from the player loop.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = this, routine = routine };
            Engine.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine != null) coroutine.done = true;
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        internal int frame;
        internal double resumeTime;

        // Resumes the routine up to its next yield; it ends with the routine or with its owner.
        internal void Step()
        {
            frame = Time.frameCount;
            done = done || owner == null || !routine.MoveNext();
            resumeTime = !done && routine.Current is WaitForSeconds wait ? Time.timeAsDouble + wait.seconds : 0;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent
        {
            get => parentTransform;
            // Local placement is kept, so the world position moves with the new parent, while
            // Unity's parent setter keeps the world placement.
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public Vector3 position => parent == null ? localPosition : parent.position + parent.rotation * localPosition;

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public void SetLocalPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            localPosition = position;
            localRotation = rotation;
        }

        // The children, as `foreach (Transform t in parent.transform)` walks them.
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }
}
