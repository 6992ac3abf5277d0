/*
 * Wraps the GameState as the root object written to and read from save files, storing it under the
 * key "gameState" through the ISerializable constructor and GetObjectData pair.
 */
using System;
using System.Runtime.Serialization;
using RalsaNo.State;

namespace RalsaNo
{
    [Serializable]
    public class SaveData : ISerializable
    {
        public GameState gameState;

        public SaveData()
        {
            
        }

        public SaveData(SerializationInfo info, StreamingContext ctxt)
        {
            gameState = (GameState) info.GetValue("gameState", typeof(GameState));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("gameState", gameState);
        }
    }
}
