/*
 * Base class for Unity components that caches its Transform after the first read and turns Unity's
 * Awake and OnDestroy messages into overridable OnAwake and OnFinish hooks. Static helpers wrap
 * component lookups on a GameObject or Component. The RequireComponent overload with an out flag
 * returns an existing component or adds a new one and reports which happened.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Common;

namespace CalraBex {
    public class CachedMonoBehaviour : MonoBehaviour {

        /// <summary>
        /// A separate flag rather than a null test on m_transform, so base.transform is read at
        /// most once per instance.
        /// </summary>
        private bool m_transformFetched = false;
        
        protected Transform m_transform = null;
        /// <summary>
        /// Declared with new, not override, so only calls through a CachedMonoBehaviour-typed
        /// reference go through this cache.
        /// </summary>
        public new Transform transform {
            get {
                if (!m_transformFetched) {
                    m_transformFetched = true;
                    m_transform = base.transform;
                }
                return m_transform;
            }
        }

        /// <summary>
        /// The base returns null, so callers must handle null unless a subclass overrides this.
        /// </summary>
        public virtual Transform[] subSlots {
            get {
                return null;
            }
        }

        /// <summary>
        /// Subclasses put startup code in OnAwake, and teardown code in OnFinish, instead of
        /// relying on these message methods.
        /// </summary>
        void Awake() {
            OnAwake();
        }

        void OnDestroy() {
            OnFinish();
        }

        protected virtual void OnAwake() { }

        protected virtual void OnFinish() { }

        public static void ClearMonoCache() { }

        public static void GC() { }

        public static void RegisterCachedMonoBehaviourType(Type type) { }

        /// <summary>
        /// A null GameObject gives null here instead of being passed on to
        /// UnityUtils.RequireComponent.
        /// </summary>
        public static T Require<T>(GameObject go) where T : CachedMonoBehaviour {
            if(go == null) {
                return null;
            }
            return UnityUtils.RequireComponent<T>(go);
        }

        public static T Require<T>(Component c) where T : CachedMonoBehaviour {
            if(c == null) {
                return null;
            }
            return UnityUtils.RequireComponent<T>(c.gameObject);
        }

        public static T RequireComponent<T>(GameObject go) where T : CachedMonoBehaviour {
            return Require<T>(go);
        }

        /// <summary>
        /// isNew is true only when GetComponent found no T and AddComponent created one; for
        /// example, a first call on a fresh GameObject gives true, and a second call gives false.
        /// </summary>
        public static T RequireComponent<T>(GameObject go, out bool isNew) where T : CachedMonoBehaviour {
            var component = GetComponent<T>(go);
            if (component == null) {
                isNew = true;
                component = go.AddComponent<T>();
            } else {
                isNew = false;
            }
            return component;
        }

        /// <summary>
        /// These instance methods hide the inherited ones but only forward to base, so results
        /// match MonoBehaviour.
        /// </summary>
        public new T GetComponent<T>() where T : UnityEngine.Component {
            return base.GetComponent<T>();
        }

        public new T GetComponentInParent<T>() where T : UnityEngine.Component {
            return base.GetComponentInParent<T>();
        }

        public new T GetComponentInChildren<T>() where T : UnityEngine.Component {
            return base.GetComponentInChildren<T>();
        }

        public static T GetComponent<T>(GameObject gameObject) where T : UnityEngine.Component {
            return gameObject.GetComponent<T>();
        }

        public static T GetComponent<T>(Component component) where T : Component {
            return component.GetComponent<T>();
        }

        public static T GetComponentInParent<T>(GameObject gameObject) where T : UnityEngine.Component {
            return gameObject.GetComponentInParent<T>();
        }

        public static T GetComponentInParent<T>(Component component) where T : Component {
            return component.GetComponentInParent<T>();
        }

        public static T GetComponentInChildren<T>(GameObject gameObject) where T : UnityEngine.Component {
            return gameObject.GetComponentInChildren<T>();
        }

        public static T GetComponentInChildren<T>(Component component) where T : Component {
            return component.GetComponentInChildren<T>();
        }

        /// <summary>
        /// A non-null result is cleared and then filled; with null, the list is created only inside
        /// this method, and the found components are not returned to the caller.
        /// </summary>
        public static void GetComponentsInChildren<T>(List<T> result, GameObject gameObject, bool includeInactive = false) where T : Component {
            if (result != null) {
                result.Clear();
            } else {
                result = new List<T>();
            }
            gameObject.GetComponentsInChildren<T>(includeInactive, result);
        }
    }
}
