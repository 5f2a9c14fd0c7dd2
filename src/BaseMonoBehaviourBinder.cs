using Common;
using CalraBex;
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Base component that links to a script instance; subclasses override the data and serialization
/// hooks, whose defaults do nothing.
/// </summary>
public class BaseMonoBehaviourBinder : MonoBehaviour
{
    public UnityEngine.Object m_userData;

    /// <summary>
    /// The disable awake hook (-1 Disable,0 Default, 1 Activate)
    /// </summary>
    public static int DisableAwakeHook;

    [NonSerialized, HideInInspector]
    public MonoBehaviour m_instance;

    /// <summary>
    /// 获取关联到的脚本实例
    /// </summary>
    public MonoBehaviour instance
    {
        get { return m_instance; }
        set
        {
            // Assigning a new instance always destroys the old one first, so the binder owns the
            // instance it holds.
            if(m_instance != null)
            {
                Common.UnityUtils.DestroyObject(m_instance);
                m_instance = null;
            }
            m_instance = value;
        }
    }

    protected virtual Func<BaseMonoBehaviourBinder, MonoBehaviour> GetInitHook()
    {
        return null;
    }

    /// <summary>
    /// Return a generic func used to get target instance in this component
    /// </summary>
    /// <returns></returns>
    public static Func<object, MonoBehaviour> GetInstanceFunc()
    {
        // Returns null for anything that is not a binder, so callers can pass any object without a
        // type check.
        return (o) =>
        {
            BaseMonoBehaviourBinder m = o as BaseMonoBehaviourBinder;
            if (m != null)
                return m.instance;
            return null;
        };
    }

    #region Simple Data Access

    public virtual System.Object GetSimpleInternalData()
    {
        return null;
    }

    public virtual void SetSimpleInternalData(System.Object obj)
    {

    }

    #endregion

    #region Binary Serialization

    public virtual void SerializeToTable(ref DataTable table)
    {

    }

    /// <summary>
    /// Returns the number of bytes written; the base writes nothing and returns zero.
    /// </summary>
    public virtual int SerializeToBin(ref BinaryWriter w)
    {
        return 0;
    }

    public virtual bool IsPrefabRootScript()
    {
        return false;
    }

    #endregion

    /// <summary>
    /// For prefab use only.
    /// Set Override type. If non empty, override
    /// the current object type to the one in the prefab
    /// </summary>
    public string m_classOverride = string.Empty;
    public string m_assetPath = string.Empty;
};
