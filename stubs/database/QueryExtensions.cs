// Stand-in for the maker's database.common package: tenant-scoped bulk update and delete, audited (LastUpdated) updates.
using System.Linq.Expressions;
using System.Reflection;
using jalridex.mdcs.common;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.Extensions.Logging;

namespace jalridex.mdss.database.common;

public static class QueryExtensions
{
    private const string TenantIdProperty = "TenantId";
    private const string LastUpdatedProperty = "LastUpdated";

    /// <summary>
    /// Runs the update on the provider's tenant rows only, and also sets LastUpdated where the row has one.
    /// </summary>
    public static Task<int> ExecuteAuditedUpdateAsync<T>(this IQueryable<T> query,
        Expression<Func<SetPropertyCalls<T>, SetPropertyCalls<T>>> setPropertyCalls, ITenantProvider tenantProvider,
        CancellationToken cancellationToken = default) where T : class
    {
        var setters = setPropertyCalls;
        if (typeof(T).GetProperty(LastUpdatedProperty) is { } lastUpdated
            && (lastUpdated.PropertyType == typeof(DateTime) || lastUpdated.PropertyType == typeof(DateTime?)))
        {
            setters = AddSetter(setPropertyCalls, lastUpdated, DateTime.UtcNow);
        }

        return query.ForTenant(tenantProvider).ExecuteUpdateAsync(setters, cancellationToken);
    }

    public static Task<int> ExecuteTenantDeleteAsync<T>(this IQueryable<T> query, ITenantProvider tenantProvider,
        CancellationToken cancellationToken = default) where T : class =>
        query.ForTenant(tenantProvider).ExecuteDeleteAsync(cancellationToken);

    /// <summary>Logs each retry of the execution strategy as a warning instead of at debug level.</summary>
    public static DbContextOptionsBuilder LogExecutionStrategyRetryException(this DbContextOptionsBuilder optionsBuilder) =>
        optionsBuilder.ConfigureWarnings(w => w.Log((CoreEventId.ExecutionStrategyRetrying, LogLevel.Warning)));

    private static IQueryable<T> ForTenant<T>(this IQueryable<T> query, ITenantProvider tenantProvider) where T : class
    {
        if (typeof(T).GetProperty(TenantIdProperty, BindingFlags.Public | BindingFlags.Instance) is null)
        {
            return query;
        }

        var tenantId = tenantProvider.TenantId;
        return query.Where(e => EF.Property<string?>(e, TenantIdProperty) == tenantId);
    }

    private static Expression<Func<SetPropertyCalls<T>, SetPropertyCalls<T>>> AddSetter<T>(
        Expression<Func<SetPropertyCalls<T>, SetPropertyCalls<T>>> setters, PropertyInfo property, DateTime value)
    {
        var entity = Expression.Parameter(typeof(T), "e");
        var selector = Expression.Lambda(typeof(Func<,>).MakeGenericType(typeof(T), property.PropertyType),
            Expression.Property(entity, property), entity);
        var setProperty = typeof(SetPropertyCalls<T>).GetMethods()
            .Single(m => m.Name == nameof(SetPropertyCalls<T>.SetProperty)
                         && m.GetParameters()[1].ParameterType.IsGenericParameter)
            .MakeGenericMethod(property.PropertyType);
        var body = Expression.Call(setters.Body, setProperty, selector, Expression.Constant(value, property.PropertyType));
        return Expression.Lambda<Func<SetPropertyCalls<T>, SetPropertyCalls<T>>>(body, setters.Parameters);
    }
}
