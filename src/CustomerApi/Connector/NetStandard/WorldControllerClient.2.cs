/*
 * Binds the generated world client to a channel only for its world event stream: it adds no unary
 * wrappers, and the stream opens its server-streaming call when Start runs and not before.
 */
using System.Collections.Generic;
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Clients;
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Interfaces;
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Streams;
using Fentania.Supervisor.CustomerApi.Protos.V3;
using Grpc.Net.Client;

namespace Fentania.Supervisor.Customerapi.Connector.NetStandard
{
    internal sealed class WorldControllerClient : WorldController.WorldControllerClient, IWorldControllerClient, IControllerClient
    {
        public WorldControllerClient(GrpcChannel grpcChannel) 
            : base(grpcChannel)
        {
            EventStream = new GrpcReceiveStream<WorldEvent>(WorldEventStream);
            // EventStreams holds this one stream and nothing else.
            EventStreams = new List<GrpcStreamBase> { EventStream };
        }
        
        public GrpcReceiveStream<WorldEvent> EventStream { get; }
        public List<GrpcStreamBase> EventStreams { get; }
    }
}
