/*
 * Holds the descriptive header stored near the start of each save file. SaveGameMetadataSerializer
 * wraps it so it is written under the single key "metadata". fileName and key are not serialized,
 * and the loader fills fileName from the file on disk.
 */
using System;
using System.Runtime.Serialization;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    [Serializable]
    public class SaveGameMetadataSerializer : ISerializable
    {
        public SaveGameMetadata metadata;

        public SaveGameMetadataSerializer()
        {
            
        }

        public SaveGameMetadataSerializer(SerializationInfo info, StreamingContext ctxt)
        {
            metadata = (SaveGameMetadata)info.GetValue("metadata", typeof(SaveGameMetadata));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("metadata", metadata);
        }
    }
    
    [Serializable]
    public class SaveGameMetadata : IIdentifiable
    {
        /// <summary>
        /// A new GUID is made when key is null, as it is after binary deserialization, because that
        /// skips field initializers.
        /// </summary>
        public string Key => key ?? (key = Guid.NewGuid().ToString());

        public byte[] screenshot;
        public string name;
        public string desc;
        public int buildNum;
        public float playTime;
        public DateTime date;
        public bool ironman;

        [NonSerialized]
        public string fileName;

        [NonSerialized] 
        public string key = Guid.NewGuid().ToString();
    }
}
