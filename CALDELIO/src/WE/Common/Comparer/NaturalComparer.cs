/*
 * Orders strings so digit runs compare by their numeric value. Each string is split into
 * alternating runs of digits and non-digits, and the runs are compared pair by pair. The first
 * pair that differs decides the order.
 */
using System.Text.RegularExpressions;

namespace WE.Common.Comparer
{
    /// <summary>
    /// Сравнивает строки в естественном порядке: группы цифр сравниваются как числа ("2" раньше "10")
    /// </summary>
    public sealed class NaturalComparer : IComparer<string>, IDisposable
    {
        private static readonly Regex Parts = new(@"\d+|\D+", RegexOptions.Compiled);

        public int Compare(string? x, string? y)
        {
            if (x == null || y == null) return string.Compare(x, y, StringComparison.CurrentCulture);
            var xs = Parts.Matches(x);
            var ys = Parts.Matches(y);
            for (var i = 0; i < xs.Count && i < ys.Count; i++)
            {
                var a = xs[i].Value;
                var b = ys[i].Value;
                // Leading zeros are trimmed first, so "007" and "7" tie. A digit run against a
                // text run falls back to culture comparison.
                var result = char.IsDigit(a[0]) && char.IsDigit(b[0])
                    ? CompareNumbers(a.TrimStart('0'), b.TrimStart('0'))
                    : string.Compare(a, b, StringComparison.CurrentCulture);
                if (result != 0) return result;
            }
            // When one string's runs are a prefix of the other's, the one with fewer runs sorts
            // first: "a" gives one run and "a1" gives two, so "a" comes before "a1".
            return xs.Count.CompareTo(ys.Count);
        }

        /// <summary>
        /// After trimming, a shorter digit run is the smaller number, so "9" sorts before "10" by
        /// length alone. Runs of equal length compare digit by digit.
        /// </summary>
        private static int CompareNumbers(string a, string b) =>
            a.Length != b.Length ? a.Length.CompareTo(b.Length) : string.CompareOrdinal(a, b);

        public void Dispose()
        {
        }
    }
}
