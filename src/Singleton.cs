/*
 * Gives each type a lazily created singleton with separate construct and initialize steps, and
 * keeps a registry of the singleton types that were created. sharedInstance only constructs;
 * Create constructs if needed and then calls Initialize once. Destroy calls Uninitialize, drops
 * the instance and blocks recreation until ResetForEditor clears the flags in an editor session
 * that is not playing. Each construction attempt records its type with a call-stack string in
 * SingletonReg.
 */
using System;
using System.Collections.Generic;
using Common;
using UnityEngine;

public static class SingletonReg
{
    private static Dictionary<Type, string> m_regs = new Dictionary<Type, string>();

    public static void DumpLeak()
    {
        if (m_regs.Count > 0)
        {
            m_regs.Clear();
        }
    }

    internal static int m_guard = 0;

    internal static void Reg(Type o)
    {
        string stack = UDebug.GetCallStack(3);
        // Dictionary.Add throws if the type is already registered.
        m_regs.Add(o, stack);
    }

    internal static void Unreg(Type o)
    {
        m_regs.Remove(o);
    }
}

public abstract class Singleton<T> where T : Singleton<T>, new()
{
    private static T _sharedInstance = null;
    private static bool _intialized = false;
    private static bool _created = false;
    private static bool _destroied = false;
    public static T sharedInstance
    {
        get
        {
            _CheckSharedInstance();
            return _sharedInstance;
        }
    }
    public static bool valid
    {
        get
        {
            return _sharedInstance != null;
        }
    }

    private static void _CheckSharedInstance()
    {
        // Runs at most once per reset: a throwing constructor is logged and leaves the instance
        // null, and _created still blocks any retry.
        if (!_destroied && _sharedInstance == null && !_created)
        {
            try
            {
                _sharedInstance = new T();
            }
            catch (System.Exception e)
            {
                ULogFile.sharedInstance.LogException(e);
            }

            SingletonReg.Reg(typeof(T));

            _created = true;
        }
    }

    public static void ResetForEditor()
    {
        if (Application.isEditor && !Application.isPlaying)// 在编辑状态初始化
        {
            if (_sharedInstance != null) Destroy();
            _sharedInstance = default(T);
            _intialized = false;
            _created = false;
            _destroied = false;

        }
    }

    public static T Create()
    {
        _CheckSharedInstance();
        _GInit();
        return _sharedInstance;
    }

    public static void Destroy()
    {
        if (_sharedInstance != null)
        {
            SingletonReg.Unreg(typeof(T));
            
            _GUninit();
            _sharedInstance = null;
        }
        _created = false;
        // From here on sharedInstance returns null instead of building a new instance.
        _destroied = true;
    }

    private static void _GInit()
    {
        if (!_intialized && _sharedInstance != null)
        {
            try
            {
                // m_guard counts Initialize calls in progress, nested ones included, and finally
                // restores it even when Initialize throws.
                ++SingletonReg.m_guard;
                _sharedInstance.Initialize();
            }
            catch (System.Exception e)
            {
                ULogFile.sharedInstance.LogException(e);
            }
            finally { --SingletonReg.m_guard; }
            // Set even if Initialize threw, so Initialize is not retried and Destroy still calls
            // Uninitialize.
            _intialized = true;
        }
    }

    private static void _GUninit()
    {
        if (_intialized)
        {
            if (_sharedInstance != null)
            {
                try
                {
                    _sharedInstance.Uninitialize();
                }
                catch (System.Exception e)
                {
                    ULogFile.sharedInstance.LogException(e);
                }
            }
            _intialized = false;
        }
    }

    public virtual void Initialize() { }

    public virtual void Uninitialize() { }

}
