using System.Collections.Generic;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Streams;

namespace Fentania.Supervisor.CustomerApi.Connector.NetStandard.Clients
{
    /// <summary>
    /// A controller client with event streams, which the connection starts and stops.
    /// </summary>
    public interface IControllerClient
    {
        List<GrpcStreamBase> EventStreams { get; }
    }
}
