/*
 * Declares the entity instance client: a receive stream of EntityInstanceEvent messages, a query
 * for instances, and an update that returns an EntityInstanceProto.
 */
using Grpc.Core;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Clients;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Streams;
using Fentania.Supervisor.CustomerApi.Protos.V3;

namespace Fentania.Supervisor.CustomerApi.Connector.NetStandard.Interfaces
{
    public interface IEntityInstanceControllerClient : IControllerClient
    {
        GrpcReceiveStream<EntityInstanceEvent> EventStream { get; }

        #region Simple methods
        /// <summary>
        /// The request defaults to null, so callers may omit it.
        /// </summary>
        AsyncUnaryCall<GetEntityInstancesResponse> GetEntityInstancesAsync(GetEntityInstancesRequest request = null);
        AsyncUnaryCall<EntityInstanceProto> UpdateEntityInstanceAsync(UpdateEntityInstanceRequest request);
        #endregion
    }
}
