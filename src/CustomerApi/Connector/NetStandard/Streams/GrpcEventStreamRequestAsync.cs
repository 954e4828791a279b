/*
 * Describes a method that starts a server-streaming gRPC call from an Empty request, with optional
 * headers, deadline and cancellation, and yields messages of a protobuf buffer-message type.
 */
using Google.Protobuf.WellKnownTypes;
using Google.Protobuf;
using Grpc.Core;
using System;

namespace Fentania.Supervisor.CustomerApi.Connector.NetStandard.Streams
{
    public delegate AsyncServerStreamingCall<TEventMessage> GrpcEventStreamRequestAsync<TEventMessage>(Empty empty, Metadata headers = null, DateTime? deadline = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken)) where TEventMessage : IBufferMessage;
}
