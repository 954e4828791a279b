/*
 * Defines the shape of a server-streaming gRPC method that takes an empty request and yields event
 * messages, with optional headers, deadline and cancellation.
 */
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using System;
using System.Threading;

namespace Fentania.Supervisor.Customerapi.Connector.NetStandard.Streams
{
	public delegate AsyncServerStreamingCall<TEventMessage> GrpcEventStreamRequestAsync<TEventMessage>(
		Empty empty,
		Metadata headers = null,
		DateTime? deadline = null,
		CancellationToken cancellationToken = default)
        where TEventMessage : IBufferMessage;
}
