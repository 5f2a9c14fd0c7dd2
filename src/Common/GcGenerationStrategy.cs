/*
 * Default generation rules: an item at generation g is promoted once its lived time exceeds 60000
 * × g ms, and may be collected once more than 60000 × g ms have passed since its last touch,
 * measured in either direction. Generations are capped at 32, and Now is the clock the cache uses.
 */
using System;

namespace Common
{
    public class GcGenerationStrategy : IGcGenerationStrategy
    {
        public static GcGenerationStrategy sharedInstance = new GcGenerationStrategy();

        public const int GENERATION_LIFE_TIME = 60000;

        public const int MAX_GENERATION_INDEX = 32;
        public static int Now()
        {
            return Utils.GetSystemTicksMS();
        }
        public int GetMaxGenerationCount()
        {
            return MAX_GENERATION_INDEX;
        }
        public int GetGenerationLifeTime()
        {
            return GENERATION_LIFE_TIME;
        }
        public bool NextGeneration(int gen, int lived)
        {
            return lived > GENERATION_LIFE_TIME * gen;
        }

        public bool Collectable(int gen, int last)
        {
            return Math.Abs(Now() - last) > GENERATION_LIFE_TIME * gen;
        }
    }
}
