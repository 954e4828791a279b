using System;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;

namespace Fentania.Supervisor.Customerapi.Connector.NetStandard.Streams
{
    /// <summary>
    /// Holds the single current stream writer and call context, and lets the sender loop block
    /// until one is set.
    /// </summary>
    internal sealed class ServerStreamWriterComposite<TEventMessage> 
    {
        /// <summary>
        /// Signals whether a stream writer is available. 
        /// </summary>
        private readonly ManualResetEventSlim _streamWriterAvailableResetEvent = new ManualResetEventSlim();
        
        /// <summary>
        /// A cancellation token source that for holding the stream and its call context lifetime. 
        /// </summary>
        private CancellationTokenSource _streamStoppingCancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// A cancellation token source that for holding the stream and its call context lifetime. 
        /// </summary>
        private CancellationTokenSource _tokenSource;

        /// <summary>
        /// The gRPC stream where all generated <see cref="TEventMessage"/> will be written to.
        /// </summary>
        public IServerStreamWriter<TEventMessage> StreamWriter { get; private set; }

        /// <summary>
        /// The server call context used to start and manage this gRPC stream.
        /// Holds the channel by where events are streamed to the clients.
        /// </summary>
        public ServerCallContext CallContext { get; private set; }

        /// <summary>
        /// The combined cancellation token of both the stream writer as well as the call context token.
        /// </summary>
        public CancellationToken CancellationToken => _tokenSource?.Token ?? CancellationToken.None;

        /// <summary>
        /// Determines whether this stream writer and its context is fully available and ready to send data.
        /// </summary>
        public bool IsAvailable => StreamWriter != null && CallContext != null;
        
        /// <summary>
        /// Sets up the composite with both the stream writer and the call context.
        /// </summary>
        /// <param name="streamWriter"></param>
        /// <param name="callContext"></param>
        /// <exception cref="ArgumentNullException">If an argument is null.</exception>
        public void SetStreamWriter(IServerStreamWriter<TEventMessage> streamWriter, ServerCallContext callContext)
        {
            StreamWriter = streamWriter ?? throw new ArgumentNullException(nameof(streamWriter), "The stream writer cannot be null.");
            CallContext = callContext ?? throw new ArgumentNullException(nameof(callContext), "The call context cannot be null when initializing an stream.");

            // The linked token is cancelled either by ClearStreamWriter or when the client's call
            // ends, so a waiting loop wakes up in both cases.
            _tokenSource = CancellationTokenSource.CreateLinkedTokenSource(_streamStoppingCancellationTokenSource.Token, CallContext?.CancellationToken ?? CancellationToken.None);

            // Set last, so a waiter that wakes always finds StreamWriter and CallContext assigned.
            _streamWriterAvailableResetEvent.Set();
        }

        /// <summary>
        /// Cancels and removes the stream writer and its context.
        /// </summary>
        public void ClearStreamWriter()
        {
            // The event is reset first, so no new wait passes while the writer is being removed.
            _streamWriterAvailableResetEvent.Reset();

            _streamStoppingCancellationTokenSource.Cancel();
            _streamStoppingCancellationTokenSource.Dispose();
            // A fresh source is needed because a cancelled source stays cancelled, and the next
            // SetStreamWriter links to it.
            _streamStoppingCancellationTokenSource = new CancellationTokenSource();

            StreamWriter = null;
            CallContext = null;

            _tokenSource?.Dispose();
            _tokenSource = null;

        }

        /// <summary>
        /// Returns true once a writer is set, and false when the given token or the current call's
        /// token is cancelled. It blocks the calling thread while waiting.
        /// </summary>
        public async Task<bool> WaitForStreamWriterAsync(CancellationToken token)
        {
            try
            {
                // merges both the stream writer availability as well as the token from the 
                // requested method with the token given to the onConnect method.
                using (var linkedTokenSource = CancellationTokenSource
                    .CreateLinkedTokenSource(token, CancellationToken))
                {
                    // With no writer set, CancellationToken is None, so only the caller's token
                    // can end this wait.
                    _streamWriterAvailableResetEvent.Wait(linkedTokenSource.Token);
                    return true;
                }
            }
            catch (Exception e) when (e is OperationCanceledException || e is ObjectDisposedException)
            {
                // A writer being cleared meanwhile disposes its token source, which ends the wait
                // as a cancellation does.
                return false;
            }
        }
    }
}
