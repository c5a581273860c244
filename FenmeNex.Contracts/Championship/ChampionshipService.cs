#pragma warning disable 0414, 1591, 8981
#region Designer generated code

using grpc = global::Grpc.Core;

namespace FenmeNex.Contracts.Championship {
  public static class ChampionshipService
  {
    static readonly string __ServiceName = "fenmenex.championship.ChampionshipService";

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::FenmeNex.Contracts.Championship.ChampionshipRequest> __Marshaller_fenmenex_championship_ChampionshipRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::FenmeNex.Contracts.Championship.ChampionshipRequest.Parser));
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::FenmeNex.Contracts.Championship.ChampionshipSnapshot> __Marshaller_fenmenex_championship_ChampionshipSnapshot = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::FenmeNex.Contracts.Championship.ChampionshipSnapshot.Parser));

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::FenmeNex.Contracts.Championship.ChampionshipRequest, global::FenmeNex.Contracts.Championship.ChampionshipSnapshot> __Method_GetCurrentStandings = new grpc::Method<global::FenmeNex.Contracts.Championship.ChampionshipRequest, global::FenmeNex.Contracts.Championship.ChampionshipSnapshot>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetCurrentStandings",
        __Marshaller_fenmenex_championship_ChampionshipRequest,
        __Marshaller_fenmenex_championship_ChampionshipSnapshot);

    /// <summary>Service descriptor</summary>
    public static global::Google.Protobuf.Reflection.ServiceDescriptor Descriptor
    {
      get { return global::FenmeNex.Contracts.Championship.ChampionshipReflection.Descriptor.Services[0]; }
    }

    /// <summary>Base class for server-side implementations of ChampionshipService</summary>
    [grpc::BindServiceMethod(typeof(ChampionshipService), "BindService")]
    public abstract class ChampionshipServiceBase
    {
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual global::System.Threading.Tasks.Task<global::FenmeNex.Contracts.Championship.ChampionshipSnapshot> GetCurrentStandings(global::FenmeNex.Contracts.Championship.ChampionshipRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }
    }

    /// <summary>Client for ChampionshipService</summary>
    public class ChampionshipServiceClient : grpc::ClientBase<ChampionshipServiceClient>
    {
      /// <summary>Creates a new client for ChampionshipService</summary>
      /// <param name="channel">The channel to use to make remote calls.</param>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public ChampionshipServiceClient(grpc::ChannelBase channel) : base(channel)
      {
      }
      /// <summary>Creates a new client for ChampionshipService that uses a custom <c>CallInvoker</c>.</summary>
      /// <param name="callInvoker">The callInvoker to use to make remote calls.</param>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public ChampionshipServiceClient(grpc::CallInvoker callInvoker) : base(callInvoker)
      {
      }
      /// <summary>Protected parameterless constructor to allow creation of test doubles.</summary>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      protected ChampionshipServiceClient() : base()
      {
      }
      /// <summary>Protected constructor to allow creation of configured clients.</summary>
      /// <param name="configuration">The client configuration.</param>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      protected ChampionshipServiceClient(ClientBaseConfiguration configuration) : base(configuration)
      {
      }

      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual global::FenmeNex.Contracts.Championship.ChampionshipSnapshot GetCurrentStandings(global::FenmeNex.Contracts.Championship.ChampionshipRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetCurrentStandings(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual global::FenmeNex.Contracts.Championship.ChampionshipSnapshot GetCurrentStandings(global::FenmeNex.Contracts.Championship.ChampionshipRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_GetCurrentStandings, null, options, request);
      }
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::FenmeNex.Contracts.Championship.ChampionshipSnapshot> GetCurrentStandingsAsync(global::FenmeNex.Contracts.Championship.ChampionshipRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetCurrentStandingsAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::FenmeNex.Contracts.Championship.ChampionshipSnapshot> GetCurrentStandingsAsync(global::FenmeNex.Contracts.Championship.ChampionshipRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_GetCurrentStandings, null, options, request);
      }
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      protected override ChampionshipServiceClient NewInstance(ClientBaseConfiguration configuration)
      {
        return new ChampionshipServiceClient(configuration);
      }
    }

    /// <summary>Creates service definition that can be registered with a server</summary>
    /// <param name="serviceImpl">An object implementing the server-side handling logic.</param>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    public static grpc::ServerServiceDefinition BindService(ChampionshipServiceBase serviceImpl)
    {
      return grpc::ServerServiceDefinition.CreateBuilder()
          .AddMethod(__Method_GetCurrentStandings, serviceImpl.GetCurrentStandings)
          .Build();
    }

    /// <summary>Register service method with existing ServiceBinderBase implementation</summary>
    /// <param name="serviceBinder">Service methods will be bound by calling <c>AddMethod</c> on this object.</param>
    /// <param name="serviceImpl">An object implementing the server-side handling logic.</param>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    public static void BindService(grpc::ServiceBinderBase serviceBinder, ChampionshipServiceBase serviceImpl)
    {
      serviceBinder.AddMethod(__Method_GetCurrentStandings, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::FenmeNex.Contracts.Championship.ChampionshipRequest, global::FenmeNex.Contracts.Championship.ChampionshipSnapshot>(serviceImpl.GetCurrentStandings));
    }

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static class __Helper_MessageCache<T>
    {
      public static readonly bool IsBufferMessage = global::System.Reflection.IntrospectionExtensions.GetTypeInfo(typeof(global::Google.Protobuf.IBufferMessage)).IsAssignableFrom(typeof(T));
    }

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static void __Helper_SerializeMessage(global::Google.Protobuf.IMessage message, grpc::SerializationContext context)
    {
      #if !GRPC_DISABLE_FAST_SERIALIZATION
      if (message is global::Google.Protobuf.IBufferMessage)
      {
        context.SetPayloadLength(message.CalculateSize());
        global::Google.Protobuf.MessageExtensions.WriteTo(message, context.GetBufferWriter());
        context.Complete();
        return;
      }
      #endif
      context.Complete(global::Google.Protobuf.MessageExtensions.ToByteArray(message));
    }

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static T __Helper_DeserializeMessage<T>(grpc::DeserializationContext context, global::Google.Protobuf.MessageParser<T> parser) where T : global::Google.Protobuf.IMessage<T>
    {
      #if !GRPC_DISABLE_FAST_SERIALIZATION
      if (__Helper_MessageCache<T>.IsBufferMessage)
      {
        return parser.ParseFrom(context.PayloadAsReadOnlySequence());
      }
      #endif
      return parser.ParseFrom(context.PayloadAsNewBuffer());
    }
  }
}
#endregion
