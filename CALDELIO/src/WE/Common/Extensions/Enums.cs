using System.ComponentModel;
using System.Reflection;
using WE.Data.Models;

namespace WE.Common.Extensions
{
    public static class Enums
    {
        /// <summary>
        /// The text of the member's [Description], or its name when it has none; a combination of
        /// flags gives the texts of its flags joined by ", ".
        /// </summary>
        public static string Description(this Enum value)
        {
            var type = value.GetType();
            if (!Enum.IsDefined(type, value) && type.IsDefined(typeof(FlagsAttribute), false))
            {
                return string.Join(", ", Enum.GetValues(type).Cast<Enum>()
                    .Where(m => Convert.ToInt64(m) != 0 && value.HasFlag(m)).Select(m => m.Description()));
            }
            var field = type.GetField(value.ToString());
            return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
        }

        /// <summary>
        /// The numbers of the declared non-zero flags that the value holds, in declaration order.
        /// </summary>
        public static int[] GetArrayValues<T>(this T value) where T : struct, Enum
        {
            var number = Convert.ToInt32(value);
            return Enum.GetValues<T>().Select(m => Convert.ToInt32(m)).Where(m => m != 0 && (number & m) == m).ToArray();
        }

        /// <summary>
        /// The members whose description holds the text, ignoring case.
        /// </summary>
        public static List<T> GetEnumMembersByPartialDescription<T>(string text) where T : struct, Enum
            => Enum.GetValues<T>().Where(m => m.Description().Contains(text ?? "", StringComparison.OrdinalIgnoreCase)).ToList();

        /// <summary>
        /// At most <paramref name="count"/> member descriptions holding the term, ignoring case.
        /// </summary>
        public static IReadOnlyList<string> GetDescriptions<T>(string term, int count) where T : struct, Enum
            => GetEnumMembersByPartialDescription<T>(term).Select(m => m.Description()).Take(count).ToList();

        /// <summary>
        /// Every member as its number and description.
        /// </summary>
        public static IReadOnlyList<KeyTextPair<int>> ToKeyTextPair<T>() where T : struct, Enum
            => Enum.GetValues<T>().Select(m => new KeyTextPair<int>(Convert.ToInt32(m), m.Description())).ToList();
    }
}
