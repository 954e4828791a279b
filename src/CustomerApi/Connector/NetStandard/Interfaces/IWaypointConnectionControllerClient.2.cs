/*
 * Offers a single unary gRPC call that lists waypoint connections, with no event stream.
 */
using Grpc.Core;
using Fentania.Supervisor.CustomerApi.Protos.V3;

namespace Fentania.Supervisor.Customerapi.Connector.NetStandard.Interfaces
{
	public interface IWaypointConnectionControllerClient
	{
		AsyncUnaryCall<GetWaypointConnectionsResponse> GetWaypointConnectionsAsync(GetWaypointConnectionsRequest request);
	}
}
