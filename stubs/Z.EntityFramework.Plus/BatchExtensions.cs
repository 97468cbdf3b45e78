// Stand-in for Z.EntityFramework.Plus (not served): the batch DeleteAsync() and
// UpdateAsync(x => new T { A = ..., B = ... }) on queries, handed on to EF Core's
// ExecuteDeleteAsync / ExecuteUpdateAsync; each member assignment becomes one SetProperty call.
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;

namespace Z.EntityFramework.Plus
{
    public static class BatchExtensions
    {
        public static Task<int> DeleteAsync<T>(this IQueryable<T> query) where T : class
            => query.ExecuteDeleteAsync();

        public static Task<int> UpdateAsync<T>(this IQueryable<T> query, Expression<Func<T, T>> updateFactory) where T : class
        {
            var x = updateFactory.Parameters[0];
            var bindings = ((MemberInitExpression)updateFactory.Body).Bindings.Cast<MemberAssignment>().ToList();
            return query.ExecuteUpdateAsync(setters =>
            {
                foreach (var b in bindings)
                    setters.SetProperty(Expression.Lambda(Expression.MakeMemberAccess(x, b.Member), x), Expression.Lambda(b.Expression, x));
            });
        }
    }
}
