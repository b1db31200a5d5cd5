using System.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Mddso.Common.Classes;

namespace Mddso.Common.Logging;

/// <summary>
/// Extension methods for IServiceCollection to add traced services via <see cref="TracingProxy{T}"/>
/// </summary>
public static class TracingProxyExtensions
{
    /// <summary>
    /// Registers a service with automatic activity and logging support via <see cref="TracingProxy{T}"/>.
    /// When <see cref="CommonEnvironmentVariables.IsDetailedTraceLoggingEnabled"/> is false,
    /// registers the implementation directly without a proxy wrapper.
    /// </summary>
    public static IServiceCollection AddTracedScoped<TInterface, TImplementation>(
        this IServiceCollection services)
        where TInterface : class
        where TImplementation : class, TInterface
    {
        if (!CommonEnvironmentVariables.IsDetailedTraceLoggingEnabled)
        {
            services.AddScoped<TImplementation>();
            // Resolving the interface through the concrete registration means both types share one
            // instance per scope instead of each getting its own.
            services.AddScoped<TInterface>(provider => provider.GetRequiredService<TImplementation>());
            return services;
        }

        services.AddScoped<TImplementation>();

        // The concrete type stays resolvable on its own, so injecting TImplementation directly
        // gets an untraced instance.
        services.AddScoped<TInterface>(provider =>
        {
            var implementation = provider.GetRequiredService<TImplementation>();
            var logger = provider.GetRequiredService<ILogger<TImplementation>>();
            // The parent activity is captured when the proxy is built, so calls made later run
            // under the activity that was current at resolution time, not at call time.
            var parentActivity = Activity.Current;

            return TracingProxy<TInterface>.Create(implementation, parentActivity, logger);
        });

        return services;
    }

    /// <summary>
    /// Registers a service with automatic activity and logging support via <see cref="TracingProxy{T}"/>.
    /// When <see cref="CommonEnvironmentVariables.IsDetailedTraceLoggingEnabled"/> is false,
    /// registers the implementation directly without a proxy wrapper.
    /// </summary>
    public static IServiceCollection AddTracedTransient<TInterface, TImplementation>(
        this IServiceCollection services)
        where TInterface : class
        where TImplementation : class, TInterface
    {
        if (!CommonEnvironmentVariables.IsDetailedTraceLoggingEnabled)
        {
            services.AddTransient<TImplementation>();
            // Each resolution of the interface builds a fresh implementation because the concrete
            // type is transient too.
            services.AddTransient<TInterface>(provider => provider.GetRequiredService<TImplementation>());
            return services;
        }

        services.AddTransient<TImplementation>();

        services.AddTransient<TInterface>(provider =>
        {
            var implementation = provider.GetRequiredService<TImplementation>();
            var logger = provider.GetRequiredService<ILogger<TImplementation>>();
            var parentActivity = Activity.Current;

            return TracingProxy<TInterface>.Create(implementation, parentActivity, logger);
        });

        return services;
    }

    /// <summary>
    /// Registers a service with automatic activity and logging support via <see cref="TracingProxy{T}"/>.
    /// When <see cref="CommonEnvironmentVariables.IsDetailedTraceLoggingEnabled"/> is false,
    /// registers the implementation directly without a proxy wrapper.
    /// </summary>
    public static IServiceCollection AddTraced<TInterface, TImplementation>(
        this IServiceCollection services,
        ServiceLifetime lifetime)
        where TInterface : class
        where TImplementation : class, TInterface
    {
        if (!CommonEnvironmentVariables.IsDetailedTraceLoggingEnabled)
        {
            services.Add(new ServiceDescriptor(typeof(TImplementation), typeof(TImplementation), lifetime));
            services.Add(new ServiceDescriptor(typeof(TInterface), provider => provider.GetRequiredService<TImplementation>(), lifetime));
            return services;
        }

        services.Add(new ServiceDescriptor(typeof(TImplementation), typeof(TImplementation), lifetime));

        services.Add(new ServiceDescriptor(typeof(TInterface), provider =>
        {
            var implementation = provider.GetRequiredService<TImplementation>();
            var logger = provider.GetRequiredService<ILogger<TImplementation>>();
            // A singleton outlives the request that first resolves it, so no activity is captured
            // for it; scoped and transient instances keep the current one.
            var parentActivity = lifetime != ServiceLifetime.Singleton ? Activity.Current : null;

            return TracingProxy<TInterface>.Create(implementation, parentActivity, logger);
        }, lifetime));

        return services;
    }

    /// <summary>
    /// Registers a singleton service with automatic activity and logging support via <see cref="TracingProxy{T}"/>.
    /// When <see cref="CommonEnvironmentVariables.IsDetailedTraceLoggingEnabled"/> is false,
    /// registers the implementation directly without a proxy wrapper.
    /// </summary>
    public static IServiceCollection AddTracedSingleton<TInterface, TImplementation>(
        this IServiceCollection services)
        where TInterface : class
        where TImplementation : class, TInterface
    {
        if (!CommonEnvironmentVariables.IsDetailedTraceLoggingEnabled)
        {
            services.AddSingleton<TImplementation>();
            services.AddSingleton<TInterface>(provider => provider.GetRequiredService<TImplementation>());
            return services;
        }

        services.AddSingleton<TImplementation>();

        services.AddSingleton<TInterface>(provider =>
        {
            var implementation = provider.GetRequiredService<TImplementation>();
            var logger = provider.GetRequiredService<ILogger<TImplementation>>();

            // No parent activity is passed because the instance outlives whatever activity was
            // current when it was first resolved.
            return TracingProxy<TInterface>.Create(implementation, null, logger);
        });

        return services;
    }

    /// <summary>
    /// Wraps the instance with tracing via <see cref="TracingProxy{T}"/>.
    /// When <see cref="CommonEnvironmentVariables.IsDetailedTraceLoggingEnabled"/> is false,
    /// returns the instance unwrapped.
    /// </summary>
    public static TInterface WithTracing<TInterface>(
        this TInterface instance,
        ILogger logger,
        Activity? parentActivity = null)
        where TInterface : class
    {
        // The flag is read on every call, so the same call site can return either a proxy or the
        // plain instance.
        return CommonEnvironmentVariables.IsDetailedTraceLoggingEnabled
            ? TracingProxy<TInterface>.Create(instance, parentActivity, logger)
            : instance;
    }
}
