/**
 * Stand-in for the Unity engine: objects, game objects, components, transforms and behaviours.
 * Only what the launcher calls; a destroyed object compares equal to null, as in Unity.
**/
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
#pragma warning disable 660, 661
    public class Object
    {
        internal bool IsDestroyed { get; set; }

        /// <summary>
        /// A component keeps a name of its own here, unlike Unity, where a component's name is its
        /// game object's.
        /// </summary>
        public string name { get; set; }

        public static void Destroy(Object obj)
        {
            if (obj != null)
            {
                Engine.DestroyAtEndOfFrame(obj);
            }
        }

        // there are no scenes, so every object outlives a load already.
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            // Only a GameObject clones here; any other Object makes the cast null and the call
            // throw, unlike Unity, which clones any Object.
            GameObject copy = (original as GameObject).Copy(null);
            copy.name = original.name + "(Clone)";
            return copy as T;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xIsNull = ReferenceEquals(x, null) || x.IsDestroyed;
            bool yIsNull = ReferenceEquals(y, null) || y.IsDestroyed;
            return (xIsNull || yIsNull) ? (xIsNull && yIsNull) : ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }
    }
#pragma warning restore 660, 661

    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();
        private readonly bool _isAsset;
        private bool _activeSelf = true;

        public GameObject(string name) : this(name, false)
        {
        }

        // an asset (a loaded prefab) lives outside the scene: no calls, not found.
        internal GameObject(string name, bool isAsset)
        {
            this.name = name;
            _isAsset = isAsset;
            transform = new Transform();
            transform.gameObject = this;
            if (!isAsset)
            {
                Engine.SceneObjects.Add(this);
            }
        }

        #region properties
        public Transform transform { get; private set; }

        public bool activeSelf
        {
            get { return _activeSelf; }
        }

        public bool activeInHierarchy
        {
            get { return _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        internal List<Component> Components
        {
            get { return _components; }
        }
        #endregion

        public static GameObject Find(string name)
        {
            // A name with '/' is compared whole here, unlike Unity, which walks it as a path.
            return Engine.SceneObjects.Find(go => go.name == name && go.activeInHierarchy);
        }

        public void SetActive(bool value)
        {
            bool wasActive = activeInHierarchy;
            // Deactivating calls no OnDisable here, unlike Unity.
            _activeSelf = value;
            if (!wasActive && activeInHierarchy && !_isAsset)
            {
                CallOnEnable();
            }
        }

        private void CallOnEnable()
        {
            foreach (Component component in _components.ToArray())
            {
                Engine.Call(component, "OnEnable");
            }
            foreach (Transform child in transform.Children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    child.gameObject.CallOnEnable();
                }
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(require.ComponentType) == null)
                {
                    AddComponent(require.ComponentType);
                }
            }

            Component component = (Component)Activator.CreateInstance(componentType, true);
            component.gameObject = this;
            _components.Add(component);
            if (!_isAsset)
            {
                // Awake runs at once even on an inactive object, unlike Unity, which holds it
                // until the object is first activated.
                Engine.Call(component, "Awake");
                if (activeInHierarchy)
                {
                    Engine.Call(component, "OnEnable");
                }
            }
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return GetComponent(typeof(T)) as T;
        }

        public Component GetComponent(Type type)
        {
            if (type.IsInstanceOfType(transform))
            {
                return transform;
            }
            return _components.Find(component => type.IsInstanceOfType(component));
        }

        // a copy in the scene with its children and component types.
        internal GameObject Copy(Transform parent)
        {
            GameObject copy = new GameObject(name);
            copy._activeSelf = _activeSelf;
            copy.transform.parent = parent;
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localScale = transform.localScale;
            foreach (Transform child in transform.Children)
            {
                child.gameObject.Copy(copy.transform);
            }
            foreach (Component component in _components)
            {
                // One component per type is copied, with none of its field values, unlike Unity,
                // which copies every component and its serialized fields.
                if (copy.GetComponent(component.GetType()) == null)
                {
                    copy.AddComponent(component.GetType());
                }
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }
    }

    public class Transform : Component
    {
        private Transform _parent;

        internal Transform()
        {
            localScale = Vector3.one;
        }

        #region properties
        public Vector3 localPosition { get; set; }

        public Vector3 localScale { get; set; }

        internal List<Transform> Children { get; } = new List<Transform>();

        public Transform parent
        {
            get { return _parent; }
            set
            {
                if (_parent != null)
                {
                    _parent.Children.Remove(this);
                }
                _parent = value;
                if (value != null)
                {
                    value.Children.Add(this);
                }
            }
        }
        #endregion

        // path of child names, such as "a/b".
        public Transform FindChild(string path)
        {
            Transform current = this;
            foreach (string childName in path.Split('/'))
            {
                current = current.Children.Find(child => child.gameObject.name == childName);
                if (current == null)
                {
                    return null;
                }
            }
            return current;
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool Started { get; set; }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.IsDone = true;
            }
        }
    }
}
