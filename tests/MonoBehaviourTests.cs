/*
 * Checks CachedMonoBehaviour's Require helpers, its lazily cached transform and its awake and
 * finish hooks, the tracker's awake and destroy callbacks, and how BaseMonoBehaviourBinder
 * destroys an instance it replaces. Destroyed objects compare equal to null under Unity's
 * overloaded ==, while their C# fields stay readable.
 */
using System;
using CalraBex;
using UnityEngine;
using Xunit;

public class MonoBehaviourTests
{
    class Hooked : CachedMonoBehaviour
    {
        public int awakes;
        public int finishes;

        /// <summary>
        /// Exposes the protected cache field so the test can see when it gets filled.
        /// </summary>
        public Transform cached { get { return m_transform; } }

        protected override void OnAwake() { ++awakes; }
        protected override void OnFinish() { ++finishes; }
    }

    [Fact]
    public void CachedMonoBehaviourIsRequiredOnceCachesTransformAndForwardsHooks()
    {
        GameObject go = new GameObject("cached");
        Hooked h = CachedMonoBehaviour.Require<Hooked>(go);
        // Requiring through the transform finds the same component, and OnAwake has still run only
        // once.
        Assert.Same(h, CachedMonoBehaviour.Require<Hooked>(go.transform));
        Assert.Equal(1, h.awakes);

        // The cache is empty until transform is read, and the first read fills it.
        Assert.Null(h.cached);
        Assert.Same(go.transform, h.transform);
        Assert.Same(go.transform, h.cached);

        UnityEngine.Object.Destroy(go);
        Assert.Equal(1, h.finishes);
    }

    [Fact]
    public void RequireGivesNullForMissingObjectsAndReportsWhetherItAdded()
    {
        GameObject gone = new GameObject("gone");
        UnityEngine.Object.Destroy(gone);
        Assert.Null(CachedMonoBehaviour.Require<Hooked>((GameObject)null));
        Assert.Null(CachedMonoBehaviour.Require<Hooked>((Component)null));
        // A destroyed object counts as missing, just like null.
        Assert.Null(CachedMonoBehaviour.Require<Hooked>(gone));

        GameObject go = new GameObject("fresh");
        try
        {
            bool isNew;
            Hooked h = CachedMonoBehaviour.RequireComponent<Hooked>(go, out isNew);
            Assert.True(isNew);
            Assert.Same(h, CachedMonoBehaviour.RequireComponent<Hooked>(go, out isNew));
            Assert.False(isNew);
        }
        finally
        {
            UnityEngine.Object.Destroy(go);
        }
    }

    [Fact]
    public void TrackerCallsItsListenersOnAwakeAndDestroy()
    {
        GameObject go = new GameObject("tracked");
        MonoBehaviourTracker tracker = go.AddComponent<MonoBehaviourTracker>();
        int awakes = 0;
        int destroys = 0;
        tracker.onAwake = () => ++awakes;
        tracker.onDestroy = () => ++destroys;

        // Awake is sent by hand to drive onAwake.
        tracker.SendMessage("Awake", SendMessageOptions.RequireReceiver);
        Assert.Equal(1, awakes);
        UnityEngine.Object.Destroy(go);
        Assert.Equal(1, destroys);
    }

    [Fact]
    public void BinderDestroysTheInstanceItReplacesAndExposesItThroughTheFunc()
    {
        GameObject go = new GameObject("binder");
        try
        {
            BaseMonoBehaviourBinder binder = go.AddComponent<BaseMonoBehaviourBinder>();
            Hooked first = go.AddComponent<Hooked>();
            Hooked second = go.AddComponent<Hooked>();
            binder.instance = first;
            binder.instance = second;
            // Assigning second destroys first: Unity reports it as null, yet its finish counter
            // shows OnFinish ran once.
            Assert.True(first == null);
            Assert.Equal(1, first.finishes);
            Assert.Same(second, binder.instance);

            // The func returns the instance for a binder and null for any other object or for
            // null.
            Func<object, MonoBehaviour> get = BaseMonoBehaviourBinder.GetInstanceFunc();
            Assert.Same(second, get(binder));
            Assert.Null(get(go));
            Assert.Null(get(null));

            // Clearing the instance destroys the current one as well.
            binder.instance = null;
            Assert.True(second == null);
            Assert.Null(get(binder));
        }
        finally
        {
            UnityEngine.Object.Destroy(go);
        }
    }
}
