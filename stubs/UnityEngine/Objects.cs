// Stand-in for Unity's object model (Object, Component, MonoBehaviour, Transform, GameObject): the
// members the library calls. Components really attach to GameObjects, Transform keeps the hierarchy,
// and Awake, OnDestroy and SendMessage reach the private methods of those names, as Unity does.
// Destroy acts at once rather than at the end of the frame.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static List<Object> s_liveObjects = new List<Object>();

        private string m_name = string.Empty;
        private bool m_destroyed;

        protected Object()
        {
            s_liveObjects.Add(this);
        }

        public virtual string name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        /// <summary>
        /// Unity refuses to destroy a Transform component and logs an error instead; this stub
        /// destroys a Transform passed here like any other component.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj == null)
                return;
            obj.OnDestroyObject();
            obj.m_destroyed = true;
            s_liveObjects.Remove(obj);
        }

        public static Object FindObjectOfType(System.Type type)
        {
            for (int i = 0; i < s_liveObjects.Count; ++i)
            {
                if (type.IsInstanceOfType(s_liveObjects[i]))
                    return s_liveObjects[i];
            }
            return null;
        }

        internal virtual void OnDestroyObject() { }

        /// <summary>
        /// Calls the parameterless method of that name, whatever its access, declared on the
        /// object's type or the nearest base type. An exception from it is logged, as Unity does.
        /// </summary>
        internal static bool SendTo(object target, string methodName)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (System.Type type = target.GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(methodName, flags, null, System.Type.EmptyTypes, null);
                if (method != null)
                {
                    try
                    {
                        method.Invoke(target, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException);
                    }
                    return true;
                }
            }
            return false;
        }

        private static bool IsNull(Object obj)
        {
            return (object)obj == null || obj.m_destroyed;
        }

        /// <summary>
        /// A destroyed object compares equal to null.
        /// </summary>
        public static bool operator ==(Object lhs, Object rhs)
        {
            if (IsNull(lhs) || IsNull(rhs))
                return IsNull(lhs) && IsNull(rhs);
            return ReferenceEquals(lhs, rhs);
        }

        public static bool operator !=(Object lhs, Object rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object other)
        {
            return this == (other as Object);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject { get { return m_gameObject; } }

        public Transform transform { get { return m_gameObject.transform; } }

        public override string name
        {
            get { return m_gameObject.name; }
            set { m_gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return m_gameObject.GetComponent<T>();
        }

        public T GetComponentInParent<T>()
        {
            return m_gameObject.GetComponentInParent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return m_gameObject.GetComponentInChildren<T>();
        }

        /// <summary>
        /// Calls the named method on every component of the GameObject that has one.
        /// </summary>
        public void SendMessage(string methodName, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component component in m_gameObject.m_components.ToArray())
            {
                received |= SendTo(component, methodName);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        internal override void OnDestroyObject()
        {
            SendTo(this, "OnDestroy");
            m_gameObject.m_components.Remove(this);
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component
    {
        private Transform m_parent;
        internal List<Transform> m_children = new List<Transform>();

        public Transform parent
        {
            get { return m_parent; }
            set
            {
                if ((object)m_parent != null)
                    m_parent.m_children.Remove(this);
                m_parent = value;
                if ((object)value != null)
                    value.m_children.Add(this);
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> m_components = new List<Component>();
        private Transform m_transform;

        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            m_transform = new Transform();
            Attach(m_transform);
        }

        public Transform transform { get { return m_transform; } }

        private void Attach(Component component)
        {
            component.m_gameObject = this;
            m_components.Add(component);
        }

        /// <summary>
        /// The new component's Awake runs before this returns.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            T component = (T)System.Activator.CreateInstance(typeof(T), true);
            Attach(component);
            // Only Awake is sent here. Unity also calls OnEnable right after Awake when the new
            // component is enabled on an active object, and this stub never does.
            SendTo(component, "Awake");
            return component;
        }

        public T GetComponent<T>()
        {
            for (int i = 0; i < m_components.Count; ++i)
            {
                if (m_components[i] is T found)
                    return found;
            }
            return default(T);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = m_transform; (object)t != null; t = t.parent)
            {
                T found = t.m_gameObject.GetComponent<T>();
                if (found != null)
                    return found;
            }
            return default(T);
        }

        public T GetComponentInChildren<T>()
        {
            T found = GetComponent<T>();
            for (int i = 0; found == null && i < m_transform.m_children.Count; ++i)
            {
                found = m_transform.m_children[i].m_gameObject.GetComponentInChildren<T>();
            }
            return found;
        }

        /// <summary>
        /// Appends the components of this object and all its descendants, depth first. The
        /// stand-in has no inactive objects, so includeInactive changes nothing.
        /// </summary>
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            for (int i = 0; i < m_components.Count; ++i)
            {
                if (m_components[i] is T found)
                    result.Add(found);
            }
            for (int i = 0; i < m_transform.m_children.Count; ++i)
            {
                m_transform.m_children[i].m_gameObject.GetComponentsInChildren<T>(includeInactive, result);
            }
        }

        internal override void OnDestroyObject()
        {
            // Only this object's own components are destroyed here. Unity also destroys every
            // child GameObject under its Transform, while in this stub the children stay live.
            foreach (Component component in m_components.ToArray())
            {
                Destroy(component);
            }
        }
    }
}
