using UnityEngine;

namespace Common
{
    public static class UnityUtils
    {
        public static void DestroyObject(Object obj)
        {
            if (obj != null)
            {
                Object.Destroy(obj);
            }
        }

        /// <summary>
        /// The component already on the object, or a new one added to it.
        /// </summary>
        public static T RequireComponent<T>(GameObject go) where T : Component
        {
            T component = go.GetComponent<T>();
            if (component == null)
            {
                component = go.AddComponent<T>();
            }
            return component;
        }

        /// <summary>
        /// The names from below root down to this transform, joined with '/': for root/fx/spark
        /// it gives "fx/spark", and for root itself "". When root is not an ancestor the path
        /// starts at the top.
        /// </summary>
        public static string GetHierarchyPathFrom(this Transform transform, Transform root)
        {
            if (transform == root)
                return string.Empty;
            string path = transform.name;
            for (Transform t = transform.parent; t != null && t != root; t = t.parent)
            {
                path = t.name + "/" + path;
            }
            return path;
        }
    }
}
