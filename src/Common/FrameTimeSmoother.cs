/*
 * Averages recent frame times in a fixed ring buffer. Add writes at a cursor that wraps with a
 * bitwise AND, and Get averages the slots filled so far. Clear resets the counters but leaves the
 * old values in the array.
 */
using UnityEngine;

namespace Common {
  public class FrameTimeSmoother {
    private const int DefaultSampleNum = 15;

    private float[] samples;
    private int size;
    private int cur;
    private int sampleNum;

    public FrameTimeSmoother(int sampleNum = DefaultSampleNum) {
      if (sampleNum <= 0) {
        sampleNum = DefaultSampleNum;
      }
      // From here on, sampleNum serves as the index mask, and the buffer has sampleNum + 1 slots.
      sampleNum = MathLib.CeilPowerOfTwo(sampleNum) - 1;
      this.samples = new float[sampleNum + 1];
      this.sampleNum = sampleNum;
    }

    public FrameTimeSmoother Add(float dt) {
      if (this.size <= this.sampleNum) {
        // The count stops at the array length, so Get never reads past the buffer.
        ++this.size;
      }
      this.samples[this.cur++] = dt;
      this.cur &= this.sampleNum;
      return this;
    }

    public void Clear() {
      this.cur = 0;
      this.size = 0;
    }

    public float Get() {
      float ave = 0;
      for (int i = 0; i < this.size; ++i) {
        ave += this.samples[i];
      }
      // Before the buffer wraps, the filled slots are exactly 0 to size - 1. With no samples this
      // divides 0 by 0 and returns NaN.
      return ave / size;
    }
  }
}
