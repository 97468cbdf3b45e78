namespace WE.Common.Extensions
{
    public static class Strings
    {
        /// <summary>
        /// The text with every character that a file name may not hold replaced by '_'.
        /// </summary>
        public static string ToFileName(this string value)
        {
            var invalid = Path.GetInvalidFileNameChars().Concat(new[] { ':', '\\', '/', '*', '?', '"', '<', '>', '|' }).ToHashSet();
            return new string(value.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }
    }
}
