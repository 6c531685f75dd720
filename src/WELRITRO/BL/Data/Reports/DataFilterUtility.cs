using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace WELRITRO.BL.Data.Reports
{
    /// <summary>
    /// Helpers for the reports' like / not-like filter lists. A list is kept as text (in the filter
    /// dialog and in the G1Like ... G3NotLike columns of ReportSearchFilters) with its patterns
    /// separated by commas, e.g. "Accepted, Declin%".
    /// </summary>
    public static class DataFilterUtility
    {
        /// <summary>
        /// The separator between the patterns of one list, as SearchFilterDialog joins them.
        /// </summary>
        public const string Separator = ", ";

        /// <summary>
        /// Splits the text of one list at its commas into trimmed patterns; empty parts are dropped,
        /// so null, "" and " , " all give an empty list.
        /// </summary>
        public static List<string> StringToList(string value)
        {
            List<string> patterns = new List<string>();
            if (string.IsNullOrEmpty(value))
            {
                return patterns;
            }
            foreach (string part in value.Split(','))
            {
                string pattern = part.Trim();
                if (pattern.Length > 0)
                {
                    patterns.Add(pattern);
                }
            }
            return patterns;
        }

        /// <summary>
        /// True when value matches any of the patterns as SQL LIKE would with a case-insensitive
        /// collation: the whole value must match, '%' stands for any run of characters and '_' for
        /// one character. A null or empty list gives matchIfEmpty, so the reports pass true for their
        /// like list (no list keeps every row) and false for their not-like list (no list removes
        /// none).
        /// </summary>
        public static bool MatchFound(string value, List<string> patterns, bool matchIfEmpty)
        {
            if (patterns == null || patterns.Count == 0)
            {
                return matchIfEmpty;
            }
            foreach (string pattern in patterns)
            {
                if (Regex.IsMatch(value ?? "", LikeToRegex(pattern), RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant))
                {
                    return true;
                }
            }
            return false;
        }

        private static string LikeToRegex(string pattern)
        {
            StringBuilder regex = new StringBuilder("^");
            foreach (char c in pattern ?? "")
            {
                if (c == '%')
                {
                    regex.Append(".*");
                }
                else if (c == '_')
                {
                    regex.Append('.');
                }
                else
                {
                    regex.Append(Regex.Escape(c.ToString()));
                }
            }
            return regex.Append('$').ToString();
        }
    }
}
