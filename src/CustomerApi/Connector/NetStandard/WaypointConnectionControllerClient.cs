/*
 * Adapts the generated gRPC waypoint-connection client to IWaypointConnectionControllerClient. It
 * has no event stream, and GetWaypointConnectionsAsync forwards the caller's request unchanged.
 * The request parameter has no default, so callers must pass one.
 */
using Grpc.Core;
using Grpc.Net.Client;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Interfaces;
using Fentania.Supervisor.CustomerApi.Protos.V3;

namespace Fentania.Supervisor.CustomerApi.Connector.NetStandard
{
	sealed class WaypointConnectionControllerClient : WaypointConnectionController.WaypointConnectionControllerClient, IWaypointConnectionControllerClient
	{
		public WaypointConnectionControllerClient(GrpcChannel grpcChannel) : base(grpcChannel)
		{
		}

		public AsyncUnaryCall<GetWaypointConnectionsResponse> GetWaypointConnectionsAsync(
			GetWaypointConnectionsRequest request)
		{
			return base.GetWaypointConnectionsAsync(request);
		}
	}
}
