using FenmeNex.Server.Stub.State;
using Grpc.Core;
using Grpc.Core.Interceptors;

namespace FenmeNex.Server.Stub;

/// <summary>
/// Every call but the Auth service and System.GetStatus needs "Authorization: Bearer &lt;access token&gt;";
/// otherwise it fails with Unauthenticated. The caller's id is kept for the service.
/// </summary>
public sealed class AuthInterceptor(StubStore store) : Interceptor
{
    internal const string UserKey = "fenmenex-user";

    public override Task<TResponse> UnaryServerHandler<TRequest, TResponse>(TRequest request, ServerCallContext context,
        UnaryServerMethod<TRequest, TResponse> continuation)
    {
        Authorize(context);
        return continuation(request, context);
    }

    public override Task ServerStreamingServerHandler<TRequest, TResponse>(TRequest request,
        IServerStreamWriter<TResponse> responseStream, ServerCallContext context,
        ServerStreamingServerMethod<TRequest, TResponse> continuation)
    {
        Authorize(context);
        return continuation(request, responseStream, context);
    }

    private void Authorize(ServerCallContext context)
    {
        if (context.Method.StartsWith("/fenmenex.auth.AuthService/", StringComparison.Ordinal)
            || context.Method == "/fenmenex.system.SystemService/GetStatus")
        {
            return;
        }
        var header = context.RequestHeaders.GetValue("authorization");
        var user = header is not null && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
            ? store.Authenticate(header["Bearer ".Length..].Trim())
            : null;
        context.UserState[UserKey] = user
            ?? throw new RpcException(new Status(StatusCode.Unauthenticated, "Session expirée : reconnecte-toi."));
    }
}

public static class CallContextExtensions
{
    /// <summary>The caller, once the interceptor has authorised the call.</summary>
    public static string User(this ServerCallContext context) => (string)context.UserState[AuthInterceptor.UserKey];
}
