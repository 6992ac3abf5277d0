/*
 * Saved map progress: the city map, map number and world difficulty (both starting at 1), and
 * difficulty time.
 */
using System;
using Infrastructure;

namespace RalsaNo.State
{
    [Serializable]
    public class MapManagerState
    {
        public MapState cityMap;
        public int mapNumber = 1;
        public int worldDifficulty = 1;
        public float timeInDifficulty;

        public MapManagerState()
        {
            this.cityMap = null;
        }
    }
}
