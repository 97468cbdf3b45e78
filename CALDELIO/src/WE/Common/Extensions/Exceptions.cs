using System.Text;

namespace WE.Common.Extensions
{
    public static class Exceptions
    {
        /// <summary>
        /// The messages of the exception and of every inner exception, one a line; with
        /// withStackTrace, the outer exception's stack trace follows.
        /// </summary>
        public static string Format(this Exception exception, bool withStackTrace)
        {
            var text = new StringBuilder();
            for (var current = exception; current != null; current = current.InnerException)
            {
                text.AppendLine(current.Message);
            }
            if (withStackTrace && exception?.StackTrace != null)
            {
                text.AppendLine(exception.StackTrace);
            }
            return text.ToString().TrimEnd();
        }
    }
}
