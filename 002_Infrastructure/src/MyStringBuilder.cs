using System.Text;

namespace Infrastructure
{
    /// <summary>
    /// Builds multi-line UI texts (hovers, descriptions). Each call returns the builder so calls
    /// can be chained. Line and paragraph breaks go only between texts: the first text added
    /// never gets a break before it.
    /// </summary>
    public class MyStringBuilder
    {
        private readonly StringBuilder builder = new StringBuilder();

        /// <summary>
        /// Appends the text on the current line.
        /// </summary>
        public MyStringBuilder AddText(string text)
        {
            builder.Append(text);
            return this;
        }

        /// <summary>
        /// Starts a new line (unless the builder is still empty) and appends the text.
        /// </summary>
        public MyStringBuilder AddTextNextLine(string text)
        {
            if (builder.Length > 0)
            {
                builder.Append('\n');
            }
            builder.Append(text);
            return this;
        }

        /// <summary>
        /// Leaves an empty line (unless the builder is still empty) and appends the text.
        /// </summary>
        public MyStringBuilder AddTextNextParagraph(string text = "")
        {
            if (builder.Length > 0)
            {
                builder.Append("\n\n");
            }
            builder.Append(text);
            return this;
        }

        public override string ToString()
        {
            return builder.ToString();
        }
    }
}
