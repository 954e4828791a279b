/*
 * Describes the entity instance client: a stream of entity instance events plus unary gRPC calls
 * that list and update entity instances.
 */
using Grpc.Core;
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Clients;
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Interfaces;
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Streams;
using Fentania.Supervisor.CustomerApi.Protos.V3;

namespace Fentania.Supervisor.Customerapi.Connector.NetStandard.Interfaces
{
    public interface IEntityInstanceControllerClient : IControllerClient
    {
        GrpcReceiveStream<EntityInstanceEvent> EventStream { get; }
        /// <summary>
        /// Omitting the request passes null, the default for a reference type.
        /// </summary>
        AsyncUnaryCall<GetEntityInstancesResponse> GetEntityInstancesAsync(GetEntityInstancesRequest request = default);
        AsyncUnaryCall<EntityInstanceProto> UpdateEntityInstanceAsync(UpdateEntityInstanceRequest request);
    }
}
