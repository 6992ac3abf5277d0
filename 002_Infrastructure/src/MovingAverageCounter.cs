namespace Infrastructure
{
    /// <summary>
    /// Time-weighted average of a value over a sliding window of recent time, e.g. the share of
    /// time a building was working. The window is made of bucketCount buckets of bucketDuration
    /// seconds each; the oldest bucket is dropped when a new one starts.
    /// </summary>
    public class MovingAverageCounter
    {
        private readonly float bucketDuration;
        private readonly float[] sums;
        private readonly float[] times;
        private int current;

        public MovingAverageCounter(int bucketDuration, int bucketCount)
        {
            this.bucketDuration = bucketDuration;
            sums = new float[bucketCount];
            times = new float[bucketCount];
        }

        /// <summary>
        /// The average over the window; NaN before any time was counted.
        /// </summary>
        public float Average
        {
            get
            {
                float sum = 0f;
                float time = 0f;
                for (int i = 0; i < sums.Length; i++)
                {
                    sum += sums[i];
                    time += times[i];
                }
                return time > 0f ? sum / time : float.NaN;
            }
        }

        /// <summary>
        /// Records that the value held for deltaTime seconds.
        /// </summary>
        public void Count(float value, float deltaTime)
        {
            sums[current] += value * deltaTime;
            times[current] += deltaTime;
            if (times[current] >= bucketDuration)
            {
                current = (current + 1) % sums.Length;
                sums[current] = 0f;
                times[current] = 0f;
            }
        }
    }
}
