/*
 * Extends the generated WorldController gRPC client with a receive stream for WorldEvent messages,
 * built from the base client's WorldEventStream call, and exposes it both alone and in a one-item
 * list of streams.
 */
using System.Collections.Generic;
using Grpc.Net.Client;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Streams;
using Fentania.Supervisor.CustomerApi.Protos.V3;

namespace Fentania.Supervisor.CustomerApi.Connector.NetStandard
{
    /// <summary>
    /// Wrapper to add typed interface and add event functions.
    /// </summary>
    internal sealed class WorldControllerClient : WorldController.WorldControllerClient, Interfaces.IWorldControllerClient, Clients.IControllerClient
    {
        public WorldControllerClient(GrpcChannel grpcChannel)
            : base(grpcChannel)
        {
            EventStream = new GrpcReceiveStream<WorldEvent>(WorldEventStream);
            // The list holds the same instance as EventStream, so starting or stopping through
            // either reaches one stream.
            EventStreams = new List<GrpcStreamBase> { EventStream };
        }

        public GrpcReceiveStream<WorldEvent> EventStream { get; }
        public List<GrpcStreamBase> EventStreams { get; }
    }
}
