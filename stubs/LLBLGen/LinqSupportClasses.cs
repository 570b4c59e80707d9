/*
 * Stand-in for the LINQ part of the LLBLGen Pro runtime (SD.LLBLGen.Pro.LinqSupportClasses), which
 * NuGet does not serve. Queries go to EF Core over the adapter's database: prefetch paths become
 * includes, and the async methods run in SQL. Table hints and resultset caching belong to SQL Server
 * and the real runtime, and IncludeFields only trims what is read: these pass through, so every
 * query reads all fields from the database. Only the members that the project calls.
 */
using System.Collections;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace SD.LLBLGen.Pro.LinqSupportClasses
{
    public class DataSource2<T>(DataAccessAdapterBase adapter) : IOrderedQueryable<T> where T : class
    {
        readonly IQueryable<T> _query = adapter.QueryContext.Set<T>();

        public Type ElementType => typeof(T);
        public Expression Expression => _query.Expression;
        public IQueryProvider Provider => _query.Provider;
        public IEnumerator<T> GetEnumerator() => _query.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface IPathEdgeRootParser<T>
    {
        IPathEdgeParser<T, TDestination> Prefetch<TDestination>(Expression<Func<T, TDestination>> edge);
    }

    public interface IPathEdgeParser<T, TDestination> : IPathEdgeRootParser<T>
    {
        IPathEdgeRootParser<T> SubPath(Func<IPathEdgeRootParser<TDestination>, IPathEdgeRootParser<TDestination>> subPath);
    }

    /// <summary>Collects each prefetch edge as an include path such as "Customer.Server".</summary>
    class PathEdges<T, TDestination>(List<string> paths, string prefix, string path = null) : IPathEdgeParser<T, TDestination>
    {
        public IPathEdgeParser<T, TNext> Prefetch<TNext>(Expression<Func<T, TNext>> edge)
        {
            var edgePath = prefix + ((MemberExpression)edge.Body).Member.Name;
            paths.Add(edgePath);
            return new PathEdges<T, TNext>(paths, prefix, edgePath);
        }

        public IPathEdgeRootParser<T> SubPath(Func<IPathEdgeRootParser<TDestination>, IPathEdgeRootParser<TDestination>> subPath)
        {
            subPath(new PathEdges<TDestination, TDestination>(paths, path + "."));
            return this;
        }
    }

    public static class QueryableExtensionMethods
    {
        static IQueryable<T> Ef<T>(IQueryable<T> source) => source.Provider.CreateQuery<T>(source.Expression);

        public static IQueryable<T> WithHint<T>(this IQueryable<T> source, string hint) => source;

        public static IQueryable<T> CacheResultset<T>(this IQueryable<T> source, int durationInSeconds, string tag) => source;

        public static IQueryable<T> IncludeFields<T>(this IQueryable<T> source, params Expression<Func<T, object>>[] includedFields) => source;

        public static IQueryable<T> WithPath<T>(this IQueryable<T> source, Func<IPathEdgeRootParser<T>, IPathEdgeRootParser<T>> edgeSpecifier) where T : class
        {
            var paths = new List<string>();
            edgeSpecifier(new PathEdges<T, T>(paths, ""));
            return paths.Aggregate(source, (query, path) => query.Include(path));
        }

        public static Task<List<T>> ToListAsync<T>(this IQueryable<T> source) => EntityFrameworkQueryableExtensions.ToListAsync(Ef(source));

        public static Task<T> FirstOrDefaultAsync<T>(this IQueryable<T> source) => EntityFrameworkQueryableExtensions.FirstOrDefaultAsync(Ef(source));

        public static Task<bool> AnyAsync<T>(this IQueryable<T> source) => EntityFrameworkQueryableExtensions.AnyAsync(Ef(source));

        public static Task<int> CountAsync<T>(this IQueryable<T> source) => EntityFrameworkQueryableExtensions.CountAsync(Ef(source));

        public static Task<TResult> MaxAsync<T, TResult>(this IQueryable<T> source, Expression<Func<T, TResult>> selector) => EntityFrameworkQueryableExtensions.MaxAsync(Ef(source), selector);

        public static Task<double> SumAsync<T>(this IQueryable<T> source, Expression<Func<T, double>> selector) => EntityFrameworkQueryableExtensions.SumAsync(Ef(source), selector);

        public static async Task<TResult> ExecuteAsync<TResult>(this IQueryable source) where TResult : IList, new()
        {
            var result = new TResult();
            foreach (var item in await EntityFrameworkQueryableExtensions.ToListAsync((IQueryable<object>)source.Provider.CreateQuery(source.Expression))) result.Add(item);
            return result;
        }
    }
}
