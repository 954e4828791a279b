/*
 * Declares a client whose only own member is a receive stream of WorldEvent messages; it adds no
 * unary calls to IControllerClient.
 */
using Grpc.Core;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Clients;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Streams;
using Fentania.Supervisor.CustomerApi.Protos.V3;

namespace Fentania.Supervisor.CustomerApi.Connector.NetStandard.Interfaces
{
    public interface IWorldControllerClient : IControllerClient
    {
        GrpcReceiveStream<WorldEvent> EventStream { get; }
    }
}
