/*
 * Wraps the entity instance gRPC service with a one-argument fetch and update plus an entity
 * instance event stream, built on the channel given at construction. The stream sits idle until
 * its Start opens the server-streaming call.
 */
using System.Collections.Generic;
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Clients;
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Interfaces;
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Streams;
using Fentania.Supervisor.CustomerApi.Protos.V3;
using Grpc.Net.Client;

namespace Fentania.Supervisor.Customerapi.Connector.NetStandard
{
    internal sealed class EntityInstanceControllerClient : EntityInstanceController.EntityInstanceControllerClient, IEntityInstanceControllerClient, IControllerClient
    {
        public EntityInstanceControllerClient(GrpcChannel grpcChannel) 
            : base(grpcChannel)
        {
            EventStream = new GrpcReceiveStream<EntityInstanceEvent>(EntityInstanceEventStream);
            EventStreams = new List<GrpcStreamBase> { EventStream };
        }
        
        public GrpcReceiveStream<EntityInstanceEvent> EventStream { get; }
        public List<GrpcStreamBase> EventStreams { get; }
        
        public Grpc.Core.AsyncUnaryCall<GetEntityInstancesResponse> GetEntityInstancesAsync(GetEntityInstancesRequest request = null)
        {
            // Omitting the request, or passing null, sends an empty GetEntityInstancesRequest
            // instead of handing null to the generated call.
            request ??= new GetEntityInstancesRequest();
            return GetEntityInstancesAsync(request, headers: null, deadline: null, cancellationToken: default);
        }

        public Grpc.Core.AsyncUnaryCall<EntityInstanceProto> UpdateEntityInstanceAsync(UpdateEntityInstanceRequest request)
        {
            // Passes no headers, deadline or cancellation token, and the caller awaits the
            // returned call for the updated entity instance.
            return UpdateEntityInstanceAsync(request, headers: null, deadline: null, cancellationToken: default);
        }
    }
}
