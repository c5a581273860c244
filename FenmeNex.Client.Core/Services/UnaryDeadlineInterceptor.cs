using Grpc.Core;
using Grpc.Core.Interceptors;

namespace FenmeNex.Client.Services;

/// <summary>
/// Ajoute une échéance par défaut aux appels unaires. Les appels qui fixent déjà
/// leur propre échéance la conservent inchangée.
/// </summary>
internal sealed class UnaryDeadlineInterceptor : Interceptor
{
    public override AsyncUnaryCall<TResponse> AsyncUnaryCall<TRequest, TResponse>(
        TRequest request,
        ClientInterceptorContext<TRequest, TResponse> context,
        AsyncUnaryCallContinuation<TRequest, TResponse> continuation)
    {
        // Only unary calls get the 10-second default. Streaming calls such as the event watches
        // pass through the base Interceptor without a deadline.
        var options = context.Options.Deadline is null
            ? context.Options.WithDeadline(DateTime.UtcNow.AddSeconds(10))
            : context.Options;
        return continuation(request, new ClientInterceptorContext<TRequest, TResponse>(
            context.Method,
            context.Host,
            options));
    }
}
