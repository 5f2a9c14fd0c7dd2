/*
 * Checks that the smoother averages only the samples added since the last Clear, and that once
 * more samples arrive than the capacity of 4 given here, the oldest stop counting.
 */
using Common;
using Xunit;

public class FrameTimeSmootherTests
{
    [Fact]
    public void GetAveragesTheSamplesAddedSinceClear()
    {
        FrameTimeSmoother smoother = new FrameTimeSmoother(4);
        smoother.Add(1).Add(2).Add(6);
        // The average is (1 + 2 + 6) / 3 = 3.
        Assert.Equal(3f, smoother.Get());

        smoother.Clear();
        smoother.Add(5);
        Assert.Equal(5f, smoother.Get());
    }

    [Fact]
    public void AfterWrappingGetAveragesTheNewestSamples()
    {
        FrameTimeSmoother smoother = new FrameTimeSmoother(4);
        smoother.Add(100).Add(4).Add(2).Add(8).Add(2);
        // the newest three (2, 8, 2) and the newest four (4, 2, 8, 2) both average 4
        Assert.Equal(4f, smoother.Get());
    }
}
