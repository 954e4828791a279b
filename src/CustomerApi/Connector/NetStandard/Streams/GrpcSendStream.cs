using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Google.Protobuf;
using Grpc.Core;
using Microsoft.Extensions.Logging;

namespace Fentania.Supervisor.CustomerApi.Connector.NetStandard.Streams
{
    /// <summary>
    /// Class that handles all the major responsibilities of a client's/server's send stream of a certain <see cref="TEventMessage"/> type.
    /// </summary>
    /// <typeparam name="TEventMessage">The type of event the stream handles.</typeparam>
    public sealed class GrpcSendStream<TEventMessage> : GrpcStreamBase
        where TEventMessage : class, IBufferMessage
    {
        /// <summary>
        /// With 64 messages queued, SendEventAsync waits until the writer loop drains one, because
        /// FullMode is Wait.
        /// </summary>
        private const int ChannelMessageCapacity = 64;
        private readonly ILogger _log;
        private readonly Channel<TEventMessage> _messageChannel;
        private readonly ServerStreamWriterComposite<TEventMessage> _streamWriterComposite;
        private CancellationTokenSource _streamWritingCancellationTokenSource;
        private TaskCompletionSource<bool> _writerTaskCompletionSource;

        /// <summary>
        /// Creates a new gRPC stream instance.
        /// </summary>
        /// <param name="logger">An optional logger when there needs to be some logging information outputted from this instance.</param>
        public GrpcSendStream(ILogger logger = null)
        {
            _log = logger;
            _messageChannel = Channel.CreateBounded<TEventMessage>(new BoundedChannelOptions(ChannelMessageCapacity)
            {
                SingleWriter = false,
                SingleReader = true,
                AllowSynchronousContinuations = false,
                FullMode = BoundedChannelFullMode.Wait
            });
            _streamWriterComposite = new ServerStreamWriterComposite<TEventMessage>();
            // Sending starts at construction, so messages can be queued before any client
            // connects; they wait in the channel until a stream writer is set.
            Start();
        }

        /// <inheritdoc />
        public override void Start(CancellationToken token = default)
        {
            token.ThrowIfCancellationRequested();

            // A non-null source means a writer loop is already running; Stop sets it back to null.
            if (_streamWritingCancellationTokenSource != null)
            {
                return;
            }

            _log?.LogInformation("Starting gRPC stream sender for {TEventMessage}.", typeof(TEventMessage));
            _streamWritingCancellationTokenSource = new CancellationTokenSource();

#pragma warning disable 4014
            Task.Factory.StartNew(WriteMessagesToStreamWriterLoopAsync, token, TaskCreationOptions.LongRunning,
                TaskScheduler.Default)
                .ContinueWith(HandleStreamWriterLoopException, CancellationToken.None,
                    TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Default);
#pragma warning restore 4014
        }

        private async Task WriteMessagesToStreamWriterLoopAsync()
        {
            _log?.LogTrace("Start sending event messages of type: {TEventMessage}.", typeof(TEventMessage));

            try
            {
                // Blocks until HandleClientEventStreamRequestAsync supplies a writer. Its Wait
                // call is synchronous, so this long-running thread is held until then.
                await _streamWriterComposite.WaitForStreamWriterAsync(_streamWritingCancellationTokenSource.Token).ConfigureAwait(false);

                // Linking ends the loop when either this stream is stopped or the client's call is
                // cancelled or cleared.
                using var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(_streamWritingCancellationTokenSource.Token, _streamWriterComposite.CancellationToken);

                while (true)
                {
                    try
                    {
                        var message = await _messageChannel.Reader.ReadAsync(linkedTokenSource.Token).ConfigureAwait(false);
                        await _streamWriterComposite.StreamWriter.WriteAsync(message).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                        _log?.LogTrace("Stopped sending event messages of type: '{TEventMessage}', because the running task was cancelled.", typeof(TEventMessage));
                        // Rethrowing still runs the finally, so a cancelled loop also reports
                        // ConnectionLost.
                        throw;
                    }
                    catch (Exception e) when (e is RpcException || e is InvalidOperationException)
                    {
                        _log?.LogError(e, "The write operation for event '{TEventMessage}' was not possible because of a connection issue.",
                            typeof(TEventMessage));
                        throw;
                    }
                    catch (Exception e)
                    {
                        // Any other write error is logged and ends the loop; the message that
                        // failed is lost.
                        _log?.LogError(e, "The write operation for event '{TEventMessage}' failed.", typeof(TEventMessage));
                        break;
                    }

                    if (linkedTokenSource.Token.IsCancellationRequested)
                    {
                        break;
                    }

                    // Returns false only when the channel writer is completed, which ends the
                    // loop.
                    if (!await _messageChannel.Reader.WaitToReadAsync(linkedTokenSource.Token).ConfigureAwait(false))
                    {
                        break;
                    }
                }
            }
            finally
            {
                // Stop ends the waiting handler and clears the writer, so the loop runs only once;
                // a new loop needs another Start.
                Stop();
                ConnectionLost?.Invoke(this);
                _log?.LogTrace("The writer loop has completed, no more messages will be sent to the {SendStream}", _streamWriterComposite);
            }
        }

        /// <inheritdoc />
        public override void Stop()
        {
            if (_streamWritingCancellationTokenSource == null)
            {
                return;
            }

            _log?.LogInformation("Stopping gRPC sending stream for {TEventMessage}.", typeof(TEventMessage));
            _streamWritingCancellationTokenSource.Cancel();
            _streamWritingCancellationTokenSource.Dispose();
            _streamWritingCancellationTokenSource = null;

            StopStreamWriters();
        }

        private void StopStreamWriters()
        {
            _log?.LogDebug("Stopping the stream and thereby ending the stream connection to the remote device.");

            // Without a handler waiting on the completion source there is nothing to release.
            if (!_streamWriterComposite.IsAvailable || _writerTaskCompletionSource == null)
            {
                return;
            }

            _streamWriterComposite.ClearStreamWriter();
            // Completes the pending HandleClientEventStreamRequestAsync, which ends the server
            // call for that client.
            _writerTaskCompletionSource.TrySetResult(true);
            _log?.LogTrace("The stream has been closed.");
        }

        /// <summary>
        /// Queues a message to be sent to the remote device as an event.
        /// </summary>
        /// <remarks> This method has been renamed to SendEventAsync. To use it, change the name of the method to SendEventAsync or InvokeAsync.
        /// In the future the method InvokeAsync will be removed.
        /// </remarks>
        /// <param name="message"> The overriding type of the event message. </param>
        /// <param name="token"> An optional token to cancel the current send operation. </param>
        [Obsolete("This method has been renamed to SendEventAsync")]
        public async ValueTask InvokeAsync(TEventMessage message, CancellationToken token = default)
        {
            await SendEventAsync(message, token);
        }

        /// <summary>
        /// Queues a message to be sent to the remote device as an event.
        /// </summary>
        /// <param name="message"> The overriding type of the event message. </param>
        /// <param name="token"> An optional token to cancel the current send operation. </param>
        public async ValueTask SendEventAsync(TEventMessage message, CancellationToken token = default)
        {
            try
            {
                // Stop sets this source to null, so the message is dropped after Stop as well.
                if (_streamWritingCancellationTokenSource?.IsCancellationRequested != false)
                {
                    return;
                }

                // Waits while 64 messages are queued; cancelling the token drops the message
                // without error.
                await _messageChannel.Writer
                    .WriteAsync(message, token)
                    .ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // ignored
            }
        }

        private void HandleStreamWriterLoopException(Task task)
        {
            _log?.LogError(task.Exception, "There was a problem with the writer task for '{TEventMessage}'.", typeof(TEventMessage));
            // Stop and ConnectionLost here repeat those in the loop's finally block, which has
            // already run before this handler sees the fault.
            Stop();
            ConnectionLost?.Invoke(this);
        }

        /// <summary>
        /// Appends the stream request to the stream.
        /// </summary>
        /// <remarks> This method has been renamed to HandleClientEventStreamRequestAsync. To use it, change the name of the method to HandleClientEventStreamRequestAsync.
        /// In the future the method HandleConnectionAsync will be removed.
        /// </remarks>
        /// <param name="responseStream"> The server stream writer to respond to and handle the client event stream request with. </param>
        /// <param name="context"> An optional context instance. </param>
        [Obsolete("This method has been renamed to HandleClientEventStreamRequestAsync")]
        public async Task HandleConnectionAsync(IServerStreamWriter<TEventMessage> responseStream, ServerCallContext context)
        {
            await HandleClientEventStreamRequestAsync(responseStream, context);
        }

        /// <summary>
        /// Appends the stream request to the stream.
        /// </summary>
        /// <param name="responseStream"> The server stream writer to respond to and handle the client event stream request with. </param>
        /// <param name="context"> An optional context instance. </param>
        public async Task HandleClientEventStreamRequestAsync(IServerStreamWriter<TEventMessage> responseStream, ServerCallContext context)
        {
            _log?.LogInformation(
                "Incoming stream request from '{remoteEndPoint}' has requested to start listening to this {TEventMessage} stream.",
                context.Host, typeof(TEventMessage));

            // Only one client is served at a time; a new request completes the previous request's
            // call before it takes over.
            if (_streamWriterComposite.IsAvailable)
            {
                _log?.LogDebug("There was still a stream running for this remote endpoint. Shutting down the old stream before starting a new one.");
                StopStreamWriters();
            }

            _writerTaskCompletionSource = new TaskCompletionSource<bool>();
            _streamWriterComposite.SetStreamWriter(responseStream, context);
            _log?.LogTrace("Message writers and context has been set. The gRPC event stream is now ready to start sending messages.");

            // Wait until completed
            await _writerTaskCompletionSource.Task;
        }
    }
}
