using System.Globalization;
using System.Text;

namespace VelviLin.Core.FunctionLibrary
{
    /// <summary>Comparații de text tolerante la diacritice, majuscule și spații.</summary>
    public static class StringHelpers
    {
        private static string Normalizeaza(string text)
        {
            var sb = new StringBuilder();
            foreach (char c in (text ?? "").Normalize(NormalizationForm.FormD))
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    sb.Append(char.IsWhiteSpace(c) ? ' ' : char.ToLowerInvariant(c));
            return string.Join(' ', sb.ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>Textul conține una dintre expresii, fără a ține cont de diacritice, majuscule și spații.</summary>
        public static bool ContainsSimilar(string text, IEnumerable<string> expresii)
        {
            string t = Normalizeaza(text);
            return t.Length > 0 && expresii.Any(e => Normalizeaza(e) is { Length: > 0 } n && t.Contains(n, StringComparison.Ordinal));
        }

        /// <summary>Scoate propozițiile (despărțite prin '.') care conțin unul dintre termeni.</summary>
        public static string RemoveSentencesContaining(string text, IEnumerable<string> termeni)
        {
            var pastrate = (text ?? "").Split('.')
                .Select(p => p.Trim())
                .Where(p => p.Length > 0 && !ContainsSimilar(p, termeni));
            return string.Join(". ", pastrate);
        }
    }
}
