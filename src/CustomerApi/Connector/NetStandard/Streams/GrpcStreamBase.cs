/*
 * Abstract base for the connector's gRPC streams: subclasses implement Start and Stop and report a
 * dropped stream through the internal ConnectionLost callback.
 */
using System;
using System.Threading;

namespace Fentania.Supervisor.CustomerApi.Connector.NetStandard.Streams
{
    public abstract class GrpcStreamBase
    {
        private StreamConnectionLostCallback _streamConnectionLostCallback;

        public abstract void Start(CancellationToken token = default);

        public abstract void Stop();

        internal StreamConnectionLostCallback ConnectionLost
        {
            get => _streamConnectionLostCallback;
            // Assigning null throws, so once set the callback can be replaced but never cleared.
            set => _streamConnectionLostCallback = value ?? throw new ArgumentNullException(nameof(ConnectionLost), "The connection lost event cannot be made null.");
        }
    }
}
