// Stand-in of the Unity engine (not the engine): ScriptableObject and TextAsset.
using System;
using System.Text;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>A data asset that is not attached to a game object.</summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            instance.name = "";
            return instance;
        }
    }

    /// <summary>A text file from the Resources folder; ToString() gives its text, as in Unity.</summary>
    public class TextAsset : Object
    {
        private readonly byte[] m_Bytes;
        private string m_Text;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            m_Text = text;
            m_Bytes = Encoding.UTF8.GetBytes(text);
        }

        internal TextAsset(byte[] bytes)
        {
            m_Bytes = bytes;
        }

        /// <summary>The file's text (UTF-8, without a byte order mark).</summary>
        public string text => m_Text ??= DecodeText(m_Bytes);

        public byte[] bytes => m_Bytes;

        public long dataSize => m_Bytes.LongLength;

        private static string DecodeText(byte[] data)
        {
            int start = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
            return Encoding.UTF8.GetString(data, start, data.Length - start);
        }

        public override string ToString() => text;
    }
}
