namespace Utilities {
    using System.Text;
    using System.Text.RegularExpressions;
    using System.IO;

    /// <summary>
    /// Represents a wildcard running on the
    /// <see cref="System.Text.RegularExpressions.Regex"/> engine.
    /// </summary>
    public class Wildcard : Regex {

        /// <summary>
        /// Initializes a wildcard with the given search pattern.
        /// </summary>
        /// <param name="pattern">The wildcard pattern to match.</param>
        public Wildcard(string pattern) : base(WildcardToRegex(pattern)) {
        }

        /// <summary>
        /// Initializes a wildcard with the given search pattern and options.
        /// </summary>
        /// <param name="pattern">The wildcard pattern to match.</param>
        /// <param name="options">A combination of one or more <see cref="System.Text.RegularExpressions.RegexOptions"/>.</param>
        public Wildcard(string pattern, RegexOptions options) : base(WildcardToRegex(pattern), options) {
        }

        /// <summary>
        /// Converts a wildcard to a regex.
        /// </summary>
        /// <param name="wildcard">The wildcard pattern to convert.</param>
        /// <returns>A regex equivalent of the given wildcard.</returns>
        public static string WildcardToRegex(string wildcard) {
            // Extra room for the anchors and the expansions of the wildcard characters.
            StringBuilder bufferString = new StringBuilder(wildcard.Length + 8);
            // Anchored at both ends, so the whole input must match, e.g. "*.txt" gives
            // "^.*\.txt$".
            bufferString.Append("^");
            for (int i = 0; i < wildcard.Length; i++) {
                switch (wildcard[i]) {
                    case '*':
                        // Star matches any run of characters, including directory separators and
                        // nothing at all.
                        bufferString.Append(".*");
                        break;
                    case '?':
                        bufferString.Append(".");
                        break;
                    case '\\':
                        // On Windows a backslash matches either separator, giving [/\\]; where the
                        // separator is '/', it matches only a literal backslash.
                        if (Path.DirectorySeparatorChar != '/') {
                            bufferString.Append("[/" + Escape(wildcard[i].ToString()) + "]");
                        } else {
                            bufferString.Append(Escape("\\"));
                        }
                        break;
                    default:
                        // Every other character is escaped, so regex metacharacters such as '.' or
                        // '+' match literally.
                        bufferString.Append(Escape(wildcard[i].ToString()));
                        break;
                }
            }
            bufferString.Append("$");
            return bufferString.ToString();
        }
    }
}
