/*
 * Declares the contract for a gRPC connection: it opens synchronously from options with an
 * optional cancellation token, closes asynchronously, and reports state changes through two
 * settable event handlers.
 */
using Grpc.Core;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Interfaces;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Fentania.Supervisor.CustomerApi.Connector.NetStandard.Connectors.Interfaces
{
    public interface IGrpcConnection : IDisposable, IAsyncDisposable
    {
        void Connect(GrpcConnectionOptions grpcConnectionOptions, CancellationToken token = default(CancellationToken));
        Task DisconnectAsync();

        EventHandler OnConnectionLost { get; set; }
        EventHandler OnConnected { get; set; }
    }
}
