/*
 * Describes the world client: unlike the other controller clients, it offers only a stream of
 * world events and no unary request calls.
 */
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Clients;
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Interfaces;
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Streams;
using Fentania.Supervisor.CustomerApi.Protos.V3;

namespace Fentania.Supervisor.Customerapi.Connector.NetStandard.Interfaces
{
	public interface IWorldControllerClient : IControllerClient
	{
		GrpcReceiveStream<WorldEvent> EventStream { get; }

	}
}
