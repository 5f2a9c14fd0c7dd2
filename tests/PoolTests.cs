/*
 * Tests the pooling helpers. Dispose returns GlobalBuffer lists to a pool and Get reuses them,
 * with per-type and overall byte counts of pooled capacity. BlockPool keeps spares that
 * SimplePoolSweeper frees, and sweeper callbacks take part in sweeps, size totals and a
 * once-per-second tick. The pools are static, so tests clear or sweep them first and measure
 * against values read at the start.
 */
using System;
using System.Collections.Generic;
using Common;
using Xunit;

public class PoolTests
{
    /// <summary>
    /// Two ints give 8 bytes per cell, the size the byte counts below are multiplied by.
    /// </summary>
    struct BufferCell
    {
        public int a;
        public int b;
    }

    struct BlockCell
    {
        public long v;
    }

    [Fact]
    public void GlobalBufferReusesDisposedListsAndReportsPooledCapacity()
    {
        GlobalBuffer<BufferCell>.ClearAll();
        try
        {
            int helperBefore = GlobalBufferHelper.GetTotalMemoryUsed();
            GlobalBuffer<BufferCell> list = GlobalBuffer<BufferCell>.Get();
            list.Add(new BufferCell());
            list.Add(new BufferCell());
            list.Add(new BufferCell());
            list.Dispose();
            // Dispose empties the list before pooling it.
            Assert.Empty(list);
            // capacity 4 of 8-byte cells
            Assert.Equal(32, GlobalBuffer<BufferCell>.GetTotalMemoryUsed());
            Assert.Equal(helperBefore + 32, GlobalBufferHelper.GetTotalMemoryUsed());

            List<Type> types = new List<Type> { typeof(string) };
            // GetAllTypes replaces the list contents: string is gone and the pooled cell type is
            // listed.
            GlobalBufferHelper.GetAllTypes(types);
            Assert.Contains(typeof(BufferCell), types);
            Assert.DoesNotContain(typeof(string), types);

            // Get hands back the pooled list and removes it from the count.
            Assert.Same(list, GlobalBuffer<BufferCell>.Get());
            Assert.Equal(0, GlobalBuffer<BufferCell>.GetTotalMemoryUsed());
            list.Dispose();
            // Clear empties the pool, so the next Get builds a new list.
            GlobalBufferHelper.Clear();
            Assert.Equal(0, GlobalBuffer<BufferCell>.GetTotalMemoryUsed());
            Assert.NotSame(list, GlobalBuffer<BufferCell>.Get());
        }
        finally
        {
            GlobalBuffer<BufferCell>.ClearAll();
        }
    }

    [Fact]
    public void GlobalBufferPoolsEachListOnceTrimsLaterOnesAndHoldsAtMostSixteen()
    {
        GlobalBuffer<BufferCell>.ClearAll();
        try
        {
            GlobalBuffer<BufferCell> a = GlobalBuffer<BufferCell>.Get();
            GlobalBuffer<BufferCell> b = GlobalBuffer<BufferCell>.Get();
            a.Capacity = 300;
            b.Capacity = 300;
            a.Dispose();
            // A second Dispose of the same list pools nothing more, so the total stays 300 cells
            // of 8 bytes.
            a.Dispose();
            Assert.Equal(300 * 8, GlobalBuffer<BufferCell>.GetTotalMemoryUsed());
            b.Dispose();
            Assert.Equal(300, a.Capacity);
            // a keeps capacity 300 while b, pooled next, is cut to 256, giving (300 + 256) * 8 =
            // 4448 bytes.
            Assert.Equal(256, b.Capacity);
            Assert.Equal((300 + 256) * 8, GlobalBuffer<BufferCell>.GetTotalMemoryUsed());

            // Get returns b, the list pooled last.
            Assert.Same(b, GlobalBuffer<BufferCell>.Get());
            b.Dispose();
            Assert.Equal((300 + 256) * 8, GlobalBuffer<BufferCell>.GetTotalMemoryUsed());

            GlobalBuffer<BufferCell>.ClearAll();
            GlobalBuffer<BufferCell>[] lists = new GlobalBuffer<BufferCell>[17];
            for (int i = 0; i < 17; ++i)
            {
                // Lists made with new are also pooled on Dispose.
                lists[i] = new GlobalBuffer<BufferCell> { Capacity = 1 };
            }
            foreach (GlobalBuffer<BufferCell> l in lists)
            {
                l.Dispose();
            }
            // Seventeen one-cell lists are disposed but only sixteen are held, so 16 * 8 = 128
            // bytes.
            Assert.Equal(16 * 8, GlobalBuffer<BufferCell>.GetTotalMemoryUsed());
        }
        finally
        {
            GlobalBuffer<BufferCell>.ClearAll();
        }
    }

    [Fact]
    public void SweeperAndStatisticsCountABlockPoolsBlocksAndSpares()
    {
        BlockPool<BlockCell> pool = BlockPool<BlockCell>.sharedInstance;
        // Sweeping first drops spares left by other tests, so the baseline reflects only this
        // pool's current state.
        SimplePoolSweeper.Sweep();
        int sizeBefore = MemoryHelper.GetTotalSize();
        long countBefore = SimplePoolStatistics.GetTotalCount();

        BlockCell[] x = pool.Alloc();
        BlockCell[] y = pool.Alloc();
        Assert.Equal(countBefore + 2, SimplePoolStatistics.GetTotalCount());
        // Live blocks add to the count but not to the size.
        Assert.Equal(sizeBefore, MemoryHelper.GetTotalSize());
        Assert.Contains("BlockPool<BlockCell> count = 2" + Environment.NewLine, SimplePoolStatistics.GetPoolsInfo());

        // Freed blocks are kept as spares, so they are still counted and now add to the size.
        pool.Free(x);
        pool.Free(y);
        // two spare blocks of 256 eight-byte cells
        Assert.Equal(sizeBefore + 2 * 2048, MemoryHelper.GetTotalSize());
        Assert.Equal(countBefore + 2, SimplePoolStatistics.GetTotalCount());

        // Sweep releases the spares, returning both totals to the baseline and the pool line to
        // count 0.
        SimplePoolSweeper.Sweep();
        Assert.Equal(sizeBefore, MemoryHelper.GetTotalSize());
        Assert.Equal(countBefore, SimplePoolStatistics.GetTotalCount());
        Assert.Contains("BlockPool<BlockCell> count = 0" + Environment.NewLine, SimplePoolStatistics.GetPoolsInfo());
    }

    [Fact]
    public void RegisteredCallbacksAreSweptSizedAndTickedOncePerSecond()
    {
        int sweeps = 0;
        int ticks = 0;
        int size = 0;
        float lastDt = 0f;
        // The size callback is read on every GetTotalSize call, so a later change to size shows up
        // at once.
        SimplePoolSweeper.Register(() => ++sweeps, () => size, dt => { ++ticks; lastDt = dt; });
        try
        {
            int before = SimplePoolSweeper.GetTotalSize();
            size = 7;
            Assert.Equal(before + 7, SimplePoolSweeper.GetTotalSize());
            SimplePoolSweeper.Sweep();
            Assert.Equal(1, sweeps);

            // One full second fires the tick callback once.
            SimplePoolSweeper.Tick(1f);
            Assert.Equal(1, ticks);
            // 1.0 - 0.4 - 0.4 stays above zero; the third frame fires and passes the reset 1.0
            SimplePoolSweeper.Tick(0.4f);
            SimplePoolSweeper.Tick(0.4f);
            Assert.Equal(1, ticks);
            lastDt = 0f;
            SimplePoolSweeper.Tick(0.4f);
            Assert.Equal(2, ticks);
            // The callback receives the one-second interval, not the 0.4 frame time.
            Assert.Equal(1f, lastDt);
        }
        finally
        {
            // The test never unregisters the callbacks, so size is zeroed to keep them out of
            // totals read by later tests.
            size = 0;
        }
    }
}
