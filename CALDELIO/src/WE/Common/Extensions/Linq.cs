/*
 * Composes expression-tree predicates. And and Or merge two lambdas into one over the left
 * lambda's single parameter, and WhereDateBetween appends date bounds parsed from text through
 * And. The result stays one lambda with one parameter rather than a call into another delegate.
 */
using System.Globalization;
using System.Linq.Expressions;

namespace WE.Common.Extensions
{
    /// <summary>
    /// Builds predicates from parts joined by AND / OR
    /// </summary>
    public static class PredicateBuilder
    {
        /// <summary>
        /// Neutral start for a chain of And calls. Starting an Or chain from it would make the
        /// whole predicate always true.
        /// </summary>
        public static Expression<Func<T, bool>> True<T>() => m => true;

        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
            => Join(left, right, Expression.AndAlso);

        public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
            => Join(left, right, Expression.OrElse);

        private static Expression<Func<T, bool>> Join<T>(Expression<Func<T, bool>> left, Expression<Func<T, bool>> right,
            Func<Expression, Expression, BinaryExpression> join)
        {
            // The right body still refers to its own parameter. Rewriting it to the left parameter
            // makes both halves use the one parameter the new lambda declares; otherwise the tree
            // would hold an unbound parameter.
            var body = new Rebind(right.Parameters[0], left.Parameters[0]).Visit(right.Body);
            return Expression.Lambda<Func<T, bool>>(join(left.Body, body), left.Parameters);
        }

        private sealed class Rebind : ExpressionVisitor
        {
            private readonly ParameterExpression _from;
            private readonly ParameterExpression _to;

            public Rebind(ParameterExpression from, ParameterExpression to) => (_from, _to) = (from, to);

            /// <summary>
            /// Matches by reference, so only the exact parameter object of the right lambda is
            /// replaced and any other parameter stays as it is.
            /// </summary>
            protected override Expression VisitParameter(ParameterExpression node) => node == _from ? _to : node;
        }
    }

    public static class LinqQueries
    {
        private static readonly string[] DateFormats = { "dd.MM.yyyy", "dd.MM.yyyy HH:mm:ss", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd HH:mm:ss" };

        /// <summary>
        /// Narrows the predicate to dates from the first day (inclusive) through the last day
        /// (inclusive); an empty or unreadable bound leaves that side open.
        /// </summary>
        public static Expression<Func<T, bool>> WhereDateBetween<T>(this Expression<Func<T, bool>> predicate,
            Expression<Func<T, DateTime>> selector, string? dtStart, string? dtEnd)
        {
            // This bound is inclusive. The selector's own parameter is used here, and And rebinds
            // it to the predicate's parameter.
            if (TryParseDate(dtStart, out var start))
            {
                var from = Expression.Lambda<Func<T, bool>>(Expression.GreaterThanOrEqual(selector.Body, Expression.Constant(start)), selector.Parameters);
                predicate = predicate.And(from);
            }
            if (TryParseDate(dtEnd, out var end))
            {
                // The time part of the end is dropped and the bound becomes an exclusive next
                // midnight. An end of day D at 15:00 therefore still admits every time on day D.
                var to = Expression.Lambda<Func<T, bool>>(Expression.LessThan(selector.Body, Expression.Constant(end.Date.AddDays(1))), selector.Parameters);
                predicate = predicate.And(to);
            }
            return predicate;
        }

        /// <summary>
        /// A null value stays null after the trim, TryParseExact returns false, and that side of
        /// the range stays open. Only the listed layouts are accepted.
        /// </summary>
        private static bool TryParseDate(string? value, out DateTime date) =>
            DateTime.TryParseExact(value?.Trim(), DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
    }
}
