/*
 * Adds a one-argument GetWaypointConnectionsAsync to the generated waypoint connection client on
 * the given channel, forwarding with no headers, deadline or cancellation token; it has no event
 * stream and does not implement IControllerClient.
 */
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Interfaces;
using Fentania.Supervisor.CustomerApi.Protos.V3;
using Grpc.Net.Client;

namespace Fentania.Supervisor.Customerapi.Connector.NetStandard
{
    internal sealed class WaypointConnectionControllerClient : WaypointConnectionController.WaypointConnectionControllerClient, IWaypointConnectionControllerClient
    {
        public WaypointConnectionControllerClient(GrpcChannel grpcChannel) 
            : base(grpcChannel)
        {

        }
        public Grpc.Core.AsyncUnaryCall<GetWaypointConnectionsResponse> GetWaypointConnectionsAsync(GetWaypointConnectionsRequest request)
        {
            return GetWaypointConnectionsAsync(request, headers: null, deadline: null, cancellationToken: default);
        }
    }
}
