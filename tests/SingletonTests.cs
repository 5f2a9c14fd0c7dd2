/*
 * Tests Singleton and MonoSingleton lifetimes. sharedInstance builds the object on first use,
 * Create also runs Initialize once, and Destroy runs Uninitialize and leaves the type empty until
 * an editor reset outside play. Mono singletons are placed under Root.node and recorded in
 * MonoSingletonSaver, which can update edit-mode types and drop destroyed entries. Counters are
 * static, so each counted subclass is used by one test only, and Application flags are restored in
 * finally blocks.
 */
using System;
using CalraBex;
using Common;
using UnityEngine;
using Xunit;

public class SingletonTests
{
    /// <summary>
    /// Static counters record constructor, Initialize and Uninitialize calls across the whole test.
    /// </summary>
    class CountedSingleton : Singleton<CountedSingleton>
    {
        public static int constructed;
        public static int initialized;
        public static int uninitialized;

        public CountedSingleton() { ++constructed; }
        public override void Initialize() { ++initialized; }
        public override void Uninitialize() { ++uninitialized; }
    }

    class BadCtor : Singleton<BadCtor>
    {
        public static int constructed;

        public BadCtor() { ++constructed; throw new InvalidOperationException(); }
    }

    class BadInit : Singleton<BadInit>
    {
        public static int initialized;
        public static int uninitialized;

        public override void Initialize() { ++initialized; throw new InvalidOperationException(); }
        public override void Uninitialize() { ++uninitialized; }
    }

    class PlainMono : MonoSingleton<PlainMono>
    {
        public int updates;

        void Update() { ++updates; }
    }

    [ExecuteInEditMode]
    class EditMono : MonoSingleton<EditMono>
    {
        public int updates;

        void Update() { ++updates; }
    }

    [Fact]
    public void SingletonCreatesLazilyInitializesOnceAndStaysDestroyedUntilEditorReset()
    {
        bool wasEditor = Application.isEditor;
        bool wasPlaying = Application.isPlaying;
        try
        {
            // Reading sharedInstance constructs the object but leaves Initialize to Create.
            CountedSingleton first = CountedSingleton.sharedInstance;
            Assert.Same(first, CountedSingleton.sharedInstance);
            Assert.Equal(1, CountedSingleton.constructed);
            Assert.Equal(0, CountedSingleton.initialized);

            CountedSingleton.Create();
            Assert.Same(first, CountedSingleton.Create());
            Assert.Equal(1, CountedSingleton.initialized);

            CountedSingleton.Destroy();
            Assert.Equal(1, CountedSingleton.uninitialized);
            // After Destroy, the instance is not rebuilt on access.
            Assert.Null(CountedSingleton.sharedInstance);
            Assert.False(CountedSingleton.valid);

            Application.isEditor = true;
            Application.isPlaying = true;
            // While playing in the editor the reset does nothing; only with isPlaying false does
            // it allow a new instance.
            CountedSingleton.ResetForEditor();
            Assert.Null(CountedSingleton.sharedInstance);

            Application.isPlaying = false;
            CountedSingleton.ResetForEditor();
            CountedSingleton second = CountedSingleton.sharedInstance;
            Assert.NotNull(second);
            // The reset allows a second construction, which gives a different object.
            Assert.NotSame(first, second);
            Assert.Equal(2, CountedSingleton.constructed);
        }
        finally
        {
            CountedSingleton.Destroy();
            Application.isEditor = wasEditor;
            Application.isPlaying = wasPlaying;
        }
    }

    [Fact]
    public void SingletonFailuresAreNotRetriedAndUninitializeStillRuns()
    {
        try
        {
            // The throwing constructor leaves the instance null, and Create also returns null
            // without trying again, so constructed stays 1.
            Assert.Null(BadCtor.sharedInstance);
            Assert.Null(BadCtor.Create());
            Assert.Equal(1, BadCtor.constructed);

            // A throwing Initialize still yields the instance and is not repeated by a later
            // Create, and Uninitialize still runs on Destroy.
            BadInit instance = BadInit.Create();
            Assert.NotNull(instance);
            Assert.Same(instance, BadInit.Create());
            Assert.Equal(1, BadInit.initialized);
            BadInit.Destroy();
            Assert.Equal(1, BadInit.uninitialized);
        }
        finally
        {
            BadCtor.Destroy();
            BadInit.Destroy();
        }
    }

    [Fact]
    public void MonoSingletonLivesUnderRootDestroysDuplicatesAndClearsOnDestroy()
    {
        try
        {
            PlainMono s = PlainMono.sharedInstance;
            // The object is named after the type in brackets and is parented under Root.node.
            Assert.Equal("[PlainMono]", s.gameObject.name);
            Assert.Same(Root.node.transform, s.transform.parent);
            Assert.True(MonoSingletonSaver.Exists(typeof(PlainMono)));

            // A second component of the type is destroyed on creation, leaving the first as the
            // instance.
            PlainMono duplicate = new GameObject("duplicate").AddComponent<PlainMono>();
            Assert.True(duplicate == null);
            Assert.Same(s, PlainMono.sharedInstance);

            PlainMono.Destroy();
            Assert.False(PlainMono.valid);
            // Destroy removes the game object and its saver entry.
            Assert.True(s == null);
            Assert.False(MonoSingletonSaver.Exists(typeof(PlainMono)));
        }
        finally
        {
            PlainMono.Destroy();
        }
    }

    [Fact]
    public void SaverUpdatesOnlyEditModeTypesOutsidePlayAndSweepsDestroyedEntries()
    {
        bool wasPlaying = Application.isPlaying;
        try
        {
            EditMono edit = EditMono.sharedInstance;
            PlainMono plain = PlainMono.sharedInstance;
            Application.isPlaying = true;
            // While playing, UpdateInEditMode calls no Update.
            MonoSingletonSaver.UpdateInEditMode();
            Assert.Equal(0, edit.updates);

            Application.isPlaying = false;
            MonoSingletonSaver.UpdateInEditMode();
            Assert.Equal(1, edit.updates);
            // Outside play, only the ExecuteInEditMode type is updated.
            Assert.Equal(0, plain.updates);

            // destroyed without Remove, so only Sweep can drop the entry
            UnityEngine.Object.Destroy(edit.gameObject);
            MonoSingletonSaver.Sweep();
            // Remove returning false confirms that the entry is already gone.
            Assert.False(MonoSingletonSaver.Remove(edit));
        }
        finally
        {
            Application.isPlaying = wasPlaying;
            EditMono.Destroy();
            PlainMono.Destroy();
        }
    }
}
