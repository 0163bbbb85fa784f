using System.Linq;

namespace Ralvavik.Belnetix.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Turns typed lines into HTML paragraphs, as the server stores content: "a\nb" becomes
        /// "&lt;p&gt;a&lt;/p&gt;&lt;p&gt;b&lt;/p&gt;". Null or empty text, and a line that is a
        /// paragraph already (text loaded for editing), are returned as they are.
        /// </summary>
        public static string ReplaceNewLineWithParagraph(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            var lines = text.Replace("\r\n", "\n").Split('\n');
            return string.Concat(lines.Select(line => line.StartsWith("<p>") ? line : "<p>" + line + "</p>"));
        }
    }
}
