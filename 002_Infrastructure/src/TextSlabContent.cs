namespace Infrastructure
{
    /// <summary>
    /// Plain ITextSlabContent for buttons and tabs built in code.
    /// </summary>
    public class TextSlabContent : ITextSlabContent
    {
        public string TextSlabText { get; }
        public string TextSlabHover { get; }
        public string Key { get; }

        public TextSlabContent(string text, string hover = null, string key = null)
        {
            TextSlabText = text;
            TextSlabHover = hover;
            Key = key;
        }

        /// <summary>
        /// Label from the text key, hover from "&lt;key&gt;.hover" when that text exists; the key
        /// doubles as the content key.
        /// </summary>
        public static TextSlabContent CreateFromKey(string textKey)
        {
            return new TextSlabContent(TextUtils.GetText(textKey), TextUtils.GetTextOrDefault(textKey + ".hover", null), textKey);
        }
    }
}
