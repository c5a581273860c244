using System.Threading.Channels;

namespace FenmeNex.Server.Stub.State;

/// <summary>Fans items out to the open server streams; each subscriber may belong to one user.</summary>
public sealed class Hub<T>
{
    private readonly object _gate = new();
    private readonly List<Subscription> _subscribers = [];

    public Subscription Subscribe(string? userId = null)
    {
        var subscription = new Subscription(this, userId);
        lock (_gate) _subscribers.Add(subscription);
        return subscription;
    }

    /// <summary>Sends to every subscriber, or to those whose user matches.</summary>
    public void Publish(T item, Func<string?, bool>? to = null)
    {
        lock (_gate)
        {
            foreach (var subscriber in _subscribers)
            {
                if (to is null || to(subscriber.UserId)) subscriber.Channel.Writer.TryWrite(item);
            }
        }
    }

    public void Complete(Func<string?, bool> which)
    {
        lock (_gate)
        {
            foreach (var subscriber in _subscribers.Where(item => which(item.UserId))) subscriber.Channel.Writer.TryComplete();
        }
    }

    public sealed class Subscription(Hub<T> hub, string? userId) : IDisposable
    {
        public string? UserId { get; } = userId;
        public Channel<T> Channel { get; } = System.Threading.Channels.Channel.CreateBounded<T>(
            new BoundedChannelOptions(512) { FullMode = BoundedChannelFullMode.DropOldest });
        public ChannelReader<T> Reader => Channel.Reader;

        public void Dispose()
        {
            lock (hub._gate) hub._subscribers.Remove(this);
            Channel.Writer.TryComplete();
        }
    }
}
