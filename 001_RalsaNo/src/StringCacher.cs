/*
 * Maps strings to sequential integer ids during a save and maps ids back to strings on load. It
 * works through the static instance that SaveGameSystem sets around each read or write. Only the
 * id-to-string list is persisted, and the reverse dictionary is rebuilt after deserialization.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RalsaNo
{
    [System.Serializable]
    public class StringCacher
    {
        public static StringCacher instance;
        
        [System.NonSerialized]
        protected Dictionary<string, int> stringToId;
        protected List<string> idToString;
        
        public StringCacher()
        {
            stringToId = new Dictionary<string, int>();
            idToString = new List<string>();
        }
        
        public int GetIdForString(string str)
        {
            if (str == null)
            {
                // Null maps to -1, which GetStringFromId turns back into null.
                return -1;
            }
            
            if (stringToId.ContainsKey(str))
            {
                return stringToId[str];
            }

            // Ids follow insertion order, so a new id equals its index in idToString. The first
            // three distinct strings get 0, 1 and 2, and a repeated string returns its existing
            // id.
            var result = stringToId.Count;
            
            idToString.Add(str);
            stringToId[str] = result;

            return result;
        }
        
        public string GetStringFromId(int id)
        {
            if (id < 0)
            {
                return null;
            }
            return idToString[id];
        }
        
        public StringCacher(SerializationInfo info, StreamingContext ctxt)
        {
            idToString = (List<string>)info.GetValue("idToString", typeof(List<string>));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("idToString", idToString);
        }

        [OnDeserializedAttribute]
        private void OnDeserializedMethod(StreamingContext context)
        {
            // Rebuilds the lookup from the list so GetIdForString keeps working on a loaded
            // cacher.
            stringToId = new Dictionary<string, int>(idToString.Count);
            
            for (int i = 0; i < idToString.Count; i++)
            {
                stringToId[idToString[i]] = i;
            }
        }
    }
}
