using System.Diagnostics;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Microsoft.Extensions.Logging;

namespace Mddso.Common.Logging;

/// <summary>
/// Opens one activity per call on the wrapped interface and logs the call. T must be an interface
/// (a DispatchProxy requirement).
/// </summary>
public class TracingProxy<T> : DispatchProxy where T : class
{
    // The telemetry setup listens to every source named Mddso.Proxy.*.
    private static readonly ActivitySource ActivitySource = new($"Mddso.Proxy.{typeof(T).Name}");
    private static readonly MethodInfo AwaitResultMethod =
        typeof(TracingProxy<T>).GetMethod(nameof(AwaitResult), BindingFlags.Instance | BindingFlags.NonPublic)!;

    private T _implementation = null!;
    private Activity? _parentActivity;
    private ILogger _logger = null!;

    public static T Create(T implementation, Activity? parentActivity, ILogger logger)
    {
        var proxy = Create<T, TracingProxy<T>>();
        var tracingProxy = (TracingProxy<T>)(object)proxy;
        tracingProxy._implementation = implementation;
        tracingProxy._parentActivity = parentActivity;
        tracingProxy._logger = logger;
        return proxy;
    }

    protected override object? Invoke(MethodInfo? targetMethod, object?[]? args)
    {
        var method = targetMethod!;
        var operation = $"{typeof(T).Name}.{method.Name}";
        // Starting an activity makes it current in the caller's context too, because this method
        // is synchronous; the previous one is put back once the call has been started.
        var previousActivity = Activity.Current;
        var activity = ActivitySource.StartActivity(operation, ActivityKind.Internal, _parentActivity?.Context ?? default);
        _logger.LogDebug("Calling {Operation}", operation);

        try
        {
            var result = method.Invoke(_implementation, args);
            if (result is not Task task)
            {
                Complete(activity, operation, null);
                return result;
            }

            // The activity ends when the task does, before the caller resumes; Task<TResult> needs a
            // wrapper of its own type so the result still reaches the caller.
            return method.ReturnType.IsGenericType
                ? AwaitResultMethod.MakeGenericMethod(method.ReturnType.GetGenericArguments()[0])
                    .Invoke(this, [task, activity, operation])
                : AwaitTask(task, activity, operation);
        }
        catch (TargetInvocationException exception) when (exception.InnerException is not null)
        {
            Complete(activity, operation, exception.InnerException);
            ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
            throw;
        }
        finally
        {
            Activity.Current = previousActivity;
        }
    }

    private async Task AwaitTask(Task task, Activity? activity, string operation)
    {
        try
        {
            await task;
        }
        catch (Exception exception)
        {
            Complete(activity, operation, exception);
            throw;
        }

        Complete(activity, operation, null);
    }

    private async Task<TResult> AwaitResult<TResult>(Task task, Activity? activity, string operation)
    {
        await AwaitTask(task, activity, operation);
        return ((Task<TResult>)task).Result;
    }

    private void Complete(Activity? activity, string operation, Exception? exception)
    {
        if (exception is null)
        {
            _logger.LogDebug("{Operation} completed", operation);
        }
        else
        {
            activity?.SetStatus(ActivityStatusCode.Error, exception.Message);
            activity?.AddException(exception);
            _logger.LogError(exception, "{Operation} failed", operation);
        }

        activity?.Dispose();
    }
}
