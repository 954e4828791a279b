using System;
using System.Threading;

namespace Fentania.Supervisor.Customerapi.Connector.NetStandard.Streams
{
    /// <summary>
    /// Base for streamed channels; it holds the callback raised when the client connection is lost.
    /// </summary>
    public abstract class GrpcStreamBase
    {
        /// <summary>
        /// Backing field.
        /// </summary>
        private StreamConnectionLostCallback _streamConnectionLostCallback = null;

        /// <summary>
        /// A callback for when communication to the client on this channel is lost.
        /// </summary>
        internal StreamConnectionLostCallback ConnectionLost
        {
            get => _streamConnectionLostCallback;
            // Null is refused, so once assigned the callback can be replaced but not removed.
            set => _streamConnectionLostCallback = value ?? 
                                                   throw new ArgumentNullException(nameof(ConnectionLost),
                                                  "The connection lost event cannot be made null.");
        }
        
        
        /// <summary>
        /// Starts this streamed channel.
        /// </summary>
        /// <param name="token">A cancellation token used to stop and cancel this gRPC stream.</param>
        public abstract void Start(CancellationToken token = default);
        
        
        /// <summary>
        /// Stops this streamed gRPC channel.
        /// </summary>
        public abstract void Stop();
    }
}
