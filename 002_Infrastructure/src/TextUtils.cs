namespace Infrastructure
{
    /// <summary>
    /// Text lookup for game code, callable statically (TextUtils.GetText("key")) or as string
    /// extensions ("key".GetText()). Uses the TextsManager of the current game config. Name and
    /// description keys are a base key plus ".name" / ".desc", e.g. "items.fuel.name".
    /// </summary>
    public static class TextUtils
    {
        private static TextsManager Texts => GameSpecificConnector.GameConfig.TextsManager;

        /// <summary>
        /// The text for key formatted with args; a missing key returns the key itself.
        /// </summary>
        public static string GetText(this string key, params object[] args)
        {
            return Texts.GetText(key, args);
        }

        /// <summary>
        /// The text for key formatted with args, or def (possibly null) when the key is missing.
        /// </summary>
        public static string GetTextOrDefault(string key, string def, params object[] args)
        {
            return Texts.GetTextOrDefault(key, def, args);
        }

        public static bool HasKey(this string key)
        {
            return Texts.HasKey(key);
        }

        public static string GetName(this string baseKey)
        {
            return GetText(baseKey + ".name");
        }

        public static bool HasName(this string baseKey)
        {
            return HasKey(baseKey + ".name");
        }

        public static string GetDesc(this string baseKey)
        {
            return GetText(baseKey + ".desc");
        }

        public static bool HasDesc(this string baseKey)
        {
            return HasKey(baseKey + ".desc");
        }

        /// <summary>
        /// Looks up string.Format(keyFormat, id), e.g. ("hud.buttons.{0}", "inventory"), and
        /// formats the text with args.
        /// </summary>
        public static string GetTextFromKeyAndId(string keyFormat, string id, params object[] args)
        {
            return GetText(string.Format(keyFormat, id), args);
        }

        public static bool HasKeyAndId(string keyFormat, string id)
        {
            return HasKey(string.Format(keyFormat, id));
        }

        /// <summary>
        /// Labels a modifier text with the specifier it is limited to, using the format text
        /// "modifiers.specifier-format" ({0} the text, {1} the label from
        /// "modifiers.specifiers.&lt;specifier&gt;"). Without a specifier the text is returned as
        /// it is.
        /// </summary>
        public static string GetTextWithSpecifier(string specifier, string text)
        {
            if (string.IsNullOrEmpty(specifier))
            {
                return text;
            }
            return GetText("modifiers.specifier-format", text, GetText("modifiers.specifiers." + specifier));
        }

        /// <summary>
        /// Turns highlight markup into rich-text colour: text between &lt;h&gt; and &lt;/h&gt; is
        /// shown in the colour given as "#RRGGBB".
        /// </summary>
        public static string FormatHighlight(this string text, string colorHex)
        {
            return text.Replace("<h>", "<color=" + colorHex + ">").Replace("</h>", "</color>");
        }

        /// <summary>
        /// A random name from a list in the name pools text data, e.g. "city-names".
        /// </summary>
        public static string GetRandomNameFromPool(string pool)
        {
            return Texts.GetRandomNameFromPool(pool);
        }
    }
}
