/*
 * Exercises a keyed cache built with optional callbacks: one receives each value as it leaves the
 * cache, and the other lets a value veto its collection or end a sweep. The tests trace adding,
 * setting, lookup and removal, then how sweeps at different levels treat a pinned entry, a
 * recently touched one and a vetoed one. A lighter typed variant is checked for adding and lookup
 * only.
 */
using System.Collections.Generic;
using Common;
using Xunit;

public class DataCacheTests
{
    [Fact]
    public void EntriesAreAddedSetReadAndRemoved()
    {
        List<string> released = new List<string>();
        // The releaser only appends to a list, so the tests can see which values left the cache
        // and in what order.
        DataCache<string, string> cache = new DataCache<string, string>(valueReleaser: v => released.Add(v));

        Assert.True(cache.Add("a", "A"));
        // Add refuses a key that is already present and keeps the old value "A".
        Assert.False(cache.Add("a", "X"));
        Assert.Equal("A", cache.Get("a", false));
        Assert.True(cache.Set("a", "B"));
        Assert.True(cache.Set("b", "C"));
        Assert.Equal("B", cache.Get("a", false));
        Assert.True(cache.TryGetValue("b", out string b, false));
        Assert.Equal("C", b);
        // A miss sets the out value to null, the default for string.
        Assert.False(cache.TryGetValue("z", out string z, false));
        Assert.Null(z);
        Assert.Null(cache.Get("z", false));
        Assert.Equal(2, cache.Count);

        Assert.True(cache.Remove("a"));
        Assert.False(cache.Remove("a"));
        // "A" was released when Set replaced it and "B" by the successful Remove; the failed
        // second Remove releases nothing.
        Assert.Equal(new[] { "A", "B" }, released);
        Assert.Equal(1, cache.Count);
    }

    [Fact]
    public void PinnedEntrySurvivesHarshButNotNoCareSweep()
    {
        List<string> released = new List<string>();
        DataCache<string, string> cache = new DataCache<string, string>(valueReleaser: v => released.Add(v));
        cache.Add("pinned", "P");
        cache.Add("loose", "L");
        Assert.True(cache.IncreaseImmortalCount("pinned"));
        Assert.False(cache.IncreaseImmortalCount("none"));

        // The pin touched "pinned", so the first sweep spares it for that reason alone.
        Assert.Equal(1, cache.Sweep(DataCacheSweepLevel.Harsh));
        Assert.Equal(new[] { "L" }, released);
        // Once the touch is used up, neither a second Harsh sweep nor a default-level sweep frees
        // the pinned entry; only NoCare does.
        Assert.Equal(0, cache.Sweep(DataCacheSweepLevel.Harsh));
        Assert.Equal(0, cache.Sweep());
        Assert.Equal(1, cache.Count);

        Assert.Equal(1, cache.Sweep(DataCacheSweepLevel.NoCare));
        Assert.Equal(new[] { "L", "P" }, released);
        Assert.Equal(0, cache.Count);
    }

    [Fact]
    public void CollectableCallbackCanVetoTouchAndBreak()
    {
        // The lambda captures this local, so reassigning it later changes what the callback
        // returns for "keep".
        DataCacheCollectableFlag answer = DataCacheCollectableFlag.No | DataCacheCollectableFlag.Touching;
        DataCache<string, string> cache = new DataCache<string, string>(
            collectableFunc: v => v == "keep" ? answer : DataCacheCollectableFlag.Unspecific);
        cache.Add("k", "keep");
        cache.Add("d", "drop");

        // Only "drop" is freed, because the callback vetoes "keep".
        Assert.Equal(1, cache.Sweep(DataCacheSweepLevel.Harsh));
        Assert.Equal("k", cache.GetFirst());
        answer = DataCacheCollectableFlag.Unspecific;
        // Touching in the veto spares "keep" from the next sweep too.
        Assert.Equal(0, cache.Sweep(DataCacheSweepLevel.Harsh));
        // With the veto gone and no touch left, the third sweep frees "keep".
        Assert.Equal(1, cache.Sweep(DataCacheSweepLevel.Harsh));

        // The test expects BreakCollect to end the sweep with one of the two entries freed and the
        // other still counted.
        DataCache<int, int> broken = new DataCache<int, int>(collectableFunc: v => DataCacheCollectableFlag.BreakCollect);
        broken.Add(1, 1);
        broken.Add(2, 2);
        Assert.Equal(1, broken.Sweep(DataCacheSweepLevel.Harsh));
        Assert.Equal(1, broken.Count);
    }

    [Fact]
    public void DataCacheLitReadsBackTypedValues()
    {
        DataCacheLit<int, string> cache = new DataCacheLit<int, string>();
        Assert.True(cache.Add(1, "one"));
        Assert.False(cache.Add(1, "uno"));
        Assert.True(cache.TryGetValue(1, out string one));
        Assert.Equal("one", one);
        Assert.False(cache.TryGetValue(2, out string two));
        Assert.Null(two);
    }
}
