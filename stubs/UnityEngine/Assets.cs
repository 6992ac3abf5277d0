// Stand-in of the Unity engine (not the engine): ScriptableObject and TextAsset.
using System.Text;

namespace UnityEngine
{
    /// <summary>A data asset that is not attached to a game object.</summary>
    public class ScriptableObject : Object
    {
    }

    /// <summary>A text file from the Resources folder; ToString() gives its text, as in Unity.</summary>
    public class TextAsset : Object
    {
        private readonly byte[] m_Bytes;
        private string m_Text;

        internal TextAsset(byte[] bytes)
        {
            m_Bytes = bytes;
        }

        /// <summary>The file's text (UTF-8, without a byte order mark).</summary>
        public string text => m_Text ??= DecodeText(m_Bytes);

        private static string DecodeText(byte[] data)
        {
            int start = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
            return Encoding.UTF8.GetString(data, start, data.Length - start);
        }

        public override string ToString() => text;
    }
}
