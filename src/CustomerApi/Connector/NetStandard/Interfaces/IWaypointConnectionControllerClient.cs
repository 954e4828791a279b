/*
 * Declares a single unary query for waypoint connections, with no event stream and no
 * IControllerClient base.
 */
using Grpc.Core;
using Fentania.Supervisor.CustomerApi.Protos.V3;

namespace Fentania.Supervisor.CustomerApi.Connector.NetStandard.Interfaces
{
    public interface IWaypointConnectionControllerClient
    {
        AsyncUnaryCall<GetWaypointConnectionsResponse> GetWaypointConnectionsAsync(GetWaypointConnectionsRequest request);
    }
}
