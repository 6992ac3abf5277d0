/*
 * Saved clock values: game time, threat time, time in the current map and real time in game, all
 * starting at zero.
 */
using System;

namespace RalsaNo.State
{
    [Serializable]
    public class TimeManagerState
    {
        public float gameTime;
        public float threatTime;
        public float timeInMap;
        public float realTimeInGame;

        public TimeManagerState()
        {
            this.gameTime = 0f;
            this.threatTime = 0f;
            this.timeInMap = 0f;
            this.realTimeInGame = 0f;
        }
    }
}
