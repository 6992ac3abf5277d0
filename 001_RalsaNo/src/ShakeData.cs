/*
 * Parameters of one shake: its duration, the time elapsed so far (starting at zero), and its
 * intensity at the start and at the end.
 */
namespace RalsaNo {
    public class ShakeData {
        public float duration;
        public float passedTime;
        public float startIntensity;
        public float endIntensity;

        public ShakeData(float duration, float startIntensity, float endIntensity) {
            this.duration = duration;
            this.startIntensity = startIntensity;
            this.endIntensity = endIntensity;
            passedTime = 0;
        }
    }
}
