/*
 * Holds the one active server stream writer and call context for a send stream, and lets a reader
 * block until a writer arrives. SetStreamWriter stores both, links a fresh token to the call's own
 * cancellation, and signals the event. ClearStreamWriter resets the event, cancels the stopping
 * token and drops the writer and context. CancellationToken fires when the writer is cleared or
 * the client cancels the call, so a loop linked to it ends in either case.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;

namespace Fentania.Supervisor.CustomerApi.Connector.NetStandard.Streams
{
    internal sealed class ServerStreamWriterComposite<TEventMessage>
    {
        /// <summary>
        /// Starts unsignalled; SetStreamWriter sets it and ClearStreamWriter resets it, and
        /// WaitForStreamWriterAsync blocks on it.
        /// </summary>
        private readonly ManualResetEventSlim _streamWriterAvailableResetEvent = new ManualResetEventSlim(false);
        /// <summary>
        /// Replaced after each cancel so that the next writer's linked token starts out
        /// uncancelled.
        /// </summary>
        private CancellationTokenSource _streamStoppingCancellationTokenSource = new CancellationTokenSource();
        private CancellationTokenSource _tokenSource;

        public IServerStreamWriter<TEventMessage> StreamWriter { get; private set; }
        public ServerCallContext CallContext { get; private set; }

        /// <summary>
        /// Yields CancellationToken.None while no writer is set, so a wait linked to it then cannot
        /// be cancelled from this side.
        /// </summary>
        public CancellationToken CancellationToken => _tokenSource?.Token ?? CancellationToken.None;

        public bool IsAvailable => StreamWriter != null && CallContext != null;

        public void SetStreamWriter(IServerStreamWriter<TEventMessage> streamWriter, ServerCallContext callContext)
        {
            StreamWriter = streamWriter ?? throw new ArgumentNullException(nameof(streamWriter), "The stream writer cannot be null.");
            CallContext = callContext ?? throw new ArgumentNullException(nameof(callContext), "The call context cannot be null when initializing an stream.");

            _tokenSource = CancellationTokenSource.CreateLinkedTokenSource(_streamStoppingCancellationTokenSource.Token,
                CallContext?.CancellationToken ?? CancellationToken.None);

            _streamWriterAvailableResetEvent.Set();
        }

        public void ClearStreamWriter()
        {
            _streamWriterAvailableResetEvent.Reset();
            // Cancelling before replacing the source ends any loop still reading with the old
            // linked token.
            _streamStoppingCancellationTokenSource.Cancel();
            _streamStoppingCancellationTokenSource.Dispose();
            _streamStoppingCancellationTokenSource = new CancellationTokenSource();
            StreamWriter = null;
            CallContext = null;

            _tokenSource?.Dispose();
            _tokenSource = null;
        }

        public async Task<bool> WaitForStreamWriterAsync(CancellationToken token)
        {
            try
            {
                using var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token, CancellationToken);
                // Blocks the calling thread until signalled; a cancelled token raises
                // OperationCanceledException, which is turned into false below.
                _streamWriterAvailableResetEvent.Wait(linkedTokenSource.Token);
                return true;
            }
            catch (OperationCanceledException)
            {
                return false;
            }
        }
    }
}
