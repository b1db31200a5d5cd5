// Stand-in for the maker's eventbus.common package: one in-process broker (exchanges, queues, competing consumers, RPC), messages passed as JSON.
using System.Globalization;
using System.Text.Json;
using jalridex.mdcs.common;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace jalridex.mdss.eventbus.common;

/// <summary>
/// Behaves like a broker seen from one process:
/// - Publish declares the exchange only; queues exist once a Subscribe/SubscribeRpc declared and bound them.
///   A message that no queue is bound for is dropped (an unrouted RPC request therefore times out).
/// - Messages wait in their queue until a consumer takes them; each consumer handles one message at a time,
///   and several consumers of one queue compete for its messages.
/// - Every message and reply crosses as System.Text.Json text, so the receiver never shares the sender's object.
/// - A failing event handler is logged and its message dropped; a failing RPC handler makes the caller get a
///   response with Result = Error. No reply within the timeout throws TimeoutException.
/// Exclusive/AutoDelete/Durable are not modelled (there is no unsubscribe and nothing outlives the process).
/// </summary>
public sealed class InProcessEventBus : IEventBus, IDisposable
{
    private const string DefaultRpcTimeoutVariable = "RABBITMQ_RPC_DEFAULT_MDDSO_TIMEOUT";
    private const string MessageTtlArgument = "x-message-ttl";
    private static readonly TimeSpan FallbackRpcTimeout = TimeSpan.FromMinutes(6);

    private readonly Lock _gate = new();
    private readonly Dictionary<string, Exchange> _exchanges = new();
    private readonly Dictionary<string, MessageQueue> _queues = new();
    private readonly CancellationTokenSource _shutdown = new();
    private readonly ILogger _logger;

    public InProcessEventBus(ILogger<InProcessEventBus>? logger = null)
    {
        _logger = logger ?? NullLogger<InProcessEventBus>.Instance;
    }

    public Task Publish<TMessage>(TMessage message, EventBusOptions options, CancellationToken cancellationToken = default)
        where TMessage : EventBusInternalMessage
    {
        ArgumentNullException.ThrowIfNull(message);
        cancellationToken.ThrowIfCancellationRequested();
        Route(options, new Envelope(JsonSerializer.Serialize(message), message.MessagePriority, ReplyTo: null));
        return Task.CompletedTask;
    }

    public Task Subscribe<TMessage>(EventBusOptions options, Func<TMessage, CancellationToken, Task> callback,
        CancellationToken cancellationToken = default)
        where TMessage : EventBusInternalMessage
    {
        cancellationToken.ThrowIfCancellationRequested();
        var queue = DeclareAndBind(options);
        StartConsumer(queue, async (envelope, token) =>
        {
            try
            {
                await callback(Deserialize<TMessage>(envelope.Json), token);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Handler of queue {QueueName} failed on {MessageType}; the message is dropped",
                    queue.Name, typeof(TMessage).Name);
            }
        });
        return Task.CompletedTask;
    }

    public async Task<TResponse> PublishRpc<TMessage, TResponse>(TMessage message, EventBusOptions options,
        CancellationToken cancellationToken = default)
        where TMessage : EventBusInternalMessage
        where TResponse : RpcResponse, new()
    {
        ArgumentNullException.ThrowIfNull(message);
        cancellationToken.ThrowIfCancellationRequested();

        var replyTo = new TaskCompletionSource<Reply>(TaskCreationOptions.RunContinuationsAsynchronously);
        var routed = Route(options, new Envelope(JsonSerializer.Serialize(message), message.MessagePriority, replyTo));
        var timeout = options.RpcTimeout ?? DefaultRpcTimeout();

        Reply reply;
        try
        {
            reply = await replyTo.Task.WaitAsync(timeout, cancellationToken);
        }
        catch (TimeoutException)
        {
            throw new TimeoutException(
                $"No reply to {typeof(TMessage).Name} on exchange '{options.Exchange}' (routing key '{options.RoutingKey}') within {timeout}" +
                (routed ? "." : "; no queue was bound, so the request was dropped."));
        }

        if (reply.Error is not null)
        {
            return new TResponse { Result = RpcResponse.ResultType.Error, ResponseMessage = reply.Error };
        }

        return JsonSerializer.Deserialize<TResponse>(reply.Json!)
               ?? new TResponse { Result = RpcResponse.ResultType.Error, ResponseMessage = "The RPC handler returned no response." };
    }

    public Task SubscribeRpc<TMessage, TResponse>(EventBusOptions options, Func<TMessage, CancellationToken, Task<TResponse>> callback,
        CancellationToken cancellationToken = default)
        where TMessage : EventBusInternalMessage
        where TResponse : RpcResponse
    {
        cancellationToken.ThrowIfCancellationRequested();
        var queue = DeclareAndBind(options);
        StartConsumer(queue, async (envelope, token) =>
        {
            Reply reply;
            try
            {
                var response = await callback(Deserialize<TMessage>(envelope.Json), token);
                reply = new Reply(JsonSerializer.Serialize(response), Error: null);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "RPC handler of queue {QueueName} failed on {MessageType}; the caller gets an error response",
                    queue.Name, typeof(TMessage).Name);
                reply = new Reply(Json: null, $"{ex.GetType().Name}: {ex.Message}");
            }

            // A request sent with Publish has nobody waiting; its reply is discarded, as a broker would.
            envelope.ReplyTo?.TrySetResult(reply);
        });
        return Task.CompletedTask;
    }

    public Task<int> GetNumberOfMessagesInQueue(string queueName, MessagePriority priority, CancellationToken cancellationToken = default)
    {
        MessageQueue? queue;
        lock (_gate)
        {
            _queues.TryGetValue(queueName, out queue);
        }

        return Task.FromResult(queue?.CountWaiting(priority) ?? 0);
    }

    // Only cancels: consumers started later still read the token, and a bare source holds nothing to free.
    public void Dispose() => _shutdown.Cancel();

    /// <summary>Whole minutes, as the library reads the same variable.</summary>
    private static TimeSpan DefaultRpcTimeout() =>
        int.TryParse(Environment.GetEnvironmentVariable(DefaultRpcTimeoutVariable), out var minutes) && minutes > 0
            ? TimeSpan.FromMinutes(minutes)
            : FallbackRpcTimeout;

    private static TMessage Deserialize<TMessage>(string json) =>
        JsonSerializer.Deserialize<TMessage>(json) ?? throw new JsonException($"The message is not a {typeof(TMessage).Name}.");

    /// <summary>Puts the envelope into every queue the exchange routes it to; false when none (the message is dropped).</summary>
    private bool Route(EventBusOptions options, Envelope envelope)
    {
        List<MessageQueue> targets;
        lock (_gate)
        {
            var exchange = DeclareExchange(options);
            targets = exchange.Bindings
                .Where(b => exchange.Type == ExchangeType.Fanout || b.RoutingKey == options.RoutingKey)
                .Select(b => b.Queue)
                .Distinct()
                .ToList();
        }

        if (targets.Count == 0)
        {
            _logger.LogDebug("No queue is bound on exchange {Exchange} for routing key {RoutingKey}; the message is dropped",
                options.Exchange, options.RoutingKey);
            return false;
        }

        foreach (var queue in targets)
        {
            queue.Add(envelope);
        }

        return true;
    }

    private Exchange DeclareExchange(EventBusOptions options)
    {
        if (options.ExchangeType is not (ExchangeType.Direct or ExchangeType.Fanout))
        {
            throw new NotSupportedException($"Exchange type '{options.ExchangeType}' is not supported in process.");
        }

        if (!_exchanges.TryGetValue(options.Exchange, out var exchange))
        {
            exchange = new Exchange(options.ExchangeType);
            _exchanges.Add(options.Exchange, exchange);
        }
        else if (exchange.Type != options.ExchangeType)
        {
            // A broker refuses to redeclare an exchange with another type; so does this one.
            throw new InvalidOperationException(
                $"Exchange '{options.Exchange}' is {exchange.Type}, not {options.ExchangeType}.");
        }

        return exchange;
    }

    private MessageQueue DeclareAndBind(EventBusOptions options)
    {
        lock (_gate)
        {
            var exchange = DeclareExchange(options);
            // An empty name asks for a server-named queue, as on a broker.
            var name = string.IsNullOrEmpty(options.QueueName) ? $"amq.gen-{Guid.NewGuid():N}" : options.QueueName;
            if (!_queues.TryGetValue(name, out var queue))
            {
                queue = new MessageQueue(name, MessageTtl(options.QueueOptions));
                _queues.Add(name, queue);
            }

            if (!exchange.Bindings.Any(b => b.Queue == queue && b.RoutingKey == options.RoutingKey))
            {
                exchange.Bindings.Add((options.RoutingKey, queue));
            }

            return queue;
        }
    }

    private static TimeSpan? MessageTtl(QueueOptions? queueOptions) =>
        queueOptions?.Arguments?.TryGetValue(MessageTtlArgument, out var ttl) == true
            ? TimeSpan.FromMilliseconds(Convert.ToDouble(ttl, CultureInfo.InvariantCulture))
            : null;

    private void StartConsumer(MessageQueue queue, Func<Envelope, CancellationToken, Task> handle)
    {
        var token = _shutdown.Token;
        _ = Task.Run(async () =>
        {
            while (true)
            {
                Envelope envelope;
                try
                {
                    envelope = await queue.Take(token);
                }
                catch (OperationCanceledException)
                {
                    return;
                }

                // handle catches the handler's exceptions, so one bad message never stops the consumer.
                await handle(envelope, token);
            }
        }, CancellationToken.None);
    }

    private sealed record Envelope(string Json, MessagePriority Priority, TaskCompletionSource<Reply>? ReplyTo);

    private sealed record Reply(string? Json, string? Error);

    private sealed class Exchange(string type)
    {
        public string Type { get; } = type;
        public List<(string RoutingKey, MessageQueue Queue)> Bindings { get; } = [];
    }

    private sealed class MessageQueue(string name, TimeSpan? messageTtl)
    {
        private readonly Lock _gate = new();
        private readonly Queue<(Envelope Envelope, DateTime? ExpiresAt)> _waiting = new();
        // Counts the waiting messages, so consumers sleep until there is one to take.
        private readonly SemaphoreSlim _available = new(0);

        public string Name { get; } = name;

        public void Add(Envelope envelope)
        {
            lock (_gate)
            {
                _waiting.Enqueue((envelope, DateTime.UtcNow + messageTtl));
            }

            _available.Release();
        }

        public async Task<Envelope> Take(CancellationToken cancellationToken)
        {
            while (true)
            {
                await _available.WaitAsync(cancellationToken);
                lock (_gate)
                {
                    var (envelope, expiresAt) = _waiting.Dequeue();
                    if (expiresAt is null || expiresAt > DateTime.UtcNow)
                    {
                        return envelope;
                    }
                }
            }
        }

        public int CountWaiting(MessagePriority priority)
        {
            var now = DateTime.UtcNow;
            lock (_gate)
            {
                return _waiting.Count(w => w.Envelope.Priority == priority && (w.ExpiresAt is null || w.ExpiresAt > now));
            }
        }
    }
}
