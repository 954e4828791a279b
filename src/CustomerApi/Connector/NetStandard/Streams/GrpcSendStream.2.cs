using System;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Grpc.Core;
using Google.Protobuf;
using Microsoft.Extensions.Logging;

namespace Fentania.Supervisor.Customerapi.Connector.NetStandard.Streams
{
    /// <summary>
    /// Models a stream where the server sends events to the clients over a gRPC connection.
    /// </summary>
    /// <typeparam name="TEventMessage">The event messages to send to the clients.</typeparam>
    public sealed class GrpcSendStream<TEventMessage> : GrpcStreamBase
        where TEventMessage : class, IBufferMessage
    {
        /// <summary>
        /// A logger to log any debug or tracing messages.
        /// </summary>
        private readonly ILogger _log;

        /// <summary>
        /// Channel for holding messages coming from the server.
        /// </summary>
        private readonly Channel<TEventMessage> _messageChannel;

        /// <summary>
        /// Holds references the the stream writers and context of calls made by connected clients.
        /// </summary>
        private readonly ServerStreamWriterComposite<TEventMessage> _streamWriterComposite;
        
        /// <summary>
        /// A cancellation token source for cancelling the writing of messages to the streaming channel.
        /// </summary>
        private CancellationTokenSource _streamWritingCancellationTokenSource;

        /// <summary>
        /// A completion source for completing the concluding tasks of this stream.
        /// </summary>
        private TaskCompletionSource<bool> _writerTaskCompletionSource;
        
        /// <summary>
        /// The capacity limit of the message queue channel.
        /// When the limit is reached, the oldest messages will be removed.
        /// </summary>
        private const int ChannelMessageCapacity = 64;


        public GrpcSendStream(ILogger logger = null)
        {
            _log = logger;

            // Sixty-four messages at most are held; when full, a new write drops the oldest
            // instead of waiting, so SendEventAsync never blocks on a slow or absent client. Many
            // producers may write, but only the loop below reads.
            _messageChannel = Channel.CreateBounded<TEventMessage>(new BoundedChannelOptions(capacity: ChannelMessageCapacity)
            {
                SingleWriter = false,
                SingleReader = true,
                AllowSynchronousContinuations = false,
                FullMode = BoundedChannelFullMode.DropOldest
            });

            _streamWriterComposite = new ServerStreamWriterComposite<TEventMessage>();

            // The sender loop starts with construction, so messages queued before any client
            // connects are kept (up to the capacity) and sent once one arrives.
            Start();
        }


        /// <summary>
        /// Starts a task for sending the queued messages to connected clients.
        /// </summary>
        /// <param name="token">A cancellation token to stop sending and cancel the stream.</param>
        public override void Start(CancellationToken token = default)
        {
            token.ThrowIfCancellationRequested();

            // A second Start while running does nothing; only Stop clears the source and allows a
            // restart.
            if (_streamWritingCancellationTokenSource != null)
            {
                return;
            }

            _log?.LogInformation("Starting gRPC stream sender for {TEventMessage}.", typeof(TEventMessage));

            _streamWritingCancellationTokenSource = new CancellationTokenSource();

            // LongRunning gives the loop its own thread, because WaitForStreamWriterAsync blocks
            // synchronously on a wait handle. The continuation runs only on a fault, so a
            // cancelled or normally ended loop never raises ConnectionLost.
            Task.Factory
                .StartNew(WriteMessagesToStreamWriterLoopAsync,
                    token,
                    TaskCreationOptions.LongRunning, TaskScheduler.Default)
                .Unwrap()
                .ContinueWith(HandleStreamWriterLoopException,
                    CancellationToken.None,
                    TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Default);
        }

        /// <summary>
        /// The stream sending method that will keep the writer alive until it is cancelled.
        /// </summary>
        private async Task WriteMessagesToStreamWriterLoopAsync()
        {
            // The token is taken once, so a Stop (which clears the source) ends this loop, and a
            // later Start's source is left to its own loop.
            var stoppingToken = _streamWritingCancellationTokenSource.Token;

            while (!stoppingToken.IsCancellationRequested)
            {
                // wait for a writer to be available.
                var isStreamWriterAvailable = await _streamWriterComposite
                    .WaitForStreamWriterAsync(stoppingToken)
                    .ConfigureAwait(false);
                
                // Cancellation of the wait, either by Stop or by the client's call ending, returns
                // false; the loop then checks its own token again and exits only if Stop cancelled
                // it.
                if(!isStreamWriterAvailable) continue;
                
                _log?.LogTrace("Awaiting next message...");
                
                // A writer is now available. 
                // Then wait for the next message from the gRPC channel.
                var message = await _messageChannel.Reader
                    .ReadAsync(stoppingToken)
                    .ConfigureAwait(false);

                // A message is taken from the queue before the write, so if the write throws, that
                // message is lost and the fault handler stops the stream.
                _log?.LogTrace("Sending the message over the gRPC connection...");

                // Then write the message over the stream, thus to the client.
                await _streamWriterComposite.StreamWriter
                    .WriteAsync(message)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Stops message sending.
        /// </summary>
        public override void Stop()
        {
            if (_streamWritingCancellationTokenSource == null)
            {
                return;
            }

            _log?.LogInformation("Stopping gRPC sending stream for {TEventMessage}.", typeof(TEventMessage));

            // Cancel comes before Dispose so the running loop sees the request; the field is set
            // to null last, and Start checks it to decide whether to run again.
            _streamWritingCancellationTokenSource.Cancel();
            _streamWritingCancellationTokenSource.Dispose();
            _streamWritingCancellationTokenSource = null;

            StopStreamWriters();
        }

        /// <summary>
        /// Stops the gRPC streams and completes the stream writer methods.
        /// </summary>
        private void StopStreamWriters()
        {
            _log?.LogDebug("Stopping the stream and thereby ending the stream connection to the remote device.");

            // With no connected client or no pending request task there is nothing to release.
            if (!_streamWriterComposite.IsAvailable || _writerTaskCompletionSource == null)
            {
                return;
            }

            _streamWriterComposite.ClearStreamWriter();

            // This completes the task awaited in HandleClientEventStreamRequestAsync, which lets
            // the old gRPC request return and closes its stream.
            _writerTaskCompletionSource.TrySetResult(true);

            _log?.LogTrace("The stream has been closed.");
        }

        /// <summary>
        /// Public facing method for sending outgoing messages to the connected clients.
        /// </summary>
        /// <param name="message">The message to send to the subscribed clients.</param>
        /// <param name="token">Optional cancellation token.</param>
        [Obsolete("This method has been renamed to SendEventAsync")]
        public async ValueTask InvokeAsync(TEventMessage message, CancellationToken token = default)
        {
            await SendEventAsync(message, token);
        }

        /// <summary>
        /// Public facing method for sending outgoing messages to the connected clients.
        /// </summary>
        /// <param name="message">The message to send to the subscribed clients.</param>
        /// <param name="token">Optional cancellation token.</param>
        public async ValueTask SendEventAsync(TEventMessage message, CancellationToken token = default)
        {
            try
            {
                // The source is null after Stop, so the message is dropped after Stop as well.
                if (_streamWritingCancellationTokenSource?.IsCancellationRequested != false) return;

                // Simply queue the message into the bounded channel.
                // When there are clients connected there will then be messages sent over the registered stream.
                // But when nobody is connected will the messages just keep being queued until there is a new connection.
                await _messageChannel.Writer
                    .WriteAsync(message, token)
                    .ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // ignored. just don't send this message... should not throw.
            }
        }

        /// <summary>
        /// Will complete the writer task and invoke the ConnectionLost event.
        /// </summary>
        /// <param name="task">Task to check for exceptions.</param>
        private void HandleStreamWriterLoopException(Task task)
        {
            _log?.LogError(task.Exception, "There was a problem with the writer task for '{TEventMessage}'.",
                typeof(TEventMessage));

            // Stop runs first so the writer and the waiting request are released before listeners
            // learn the connection was lost.
            Stop();

            ConnectionLost?.Invoke(this);
        }


        /// <summary>
        /// Sets up a gRPC connection for receiving streamed event messages from a Fentania Supervisor Server instance. 
        /// </summary>
        /// <param name="responseStream">The stream message writer object.</param>
        /// <param name="context">The call context object of the connecting device.</param>
        [Obsolete("This method has been renamed to HandleClientEventStreamRequestAsync")]
        public async Task HandleConnectionAsync(IServerStreamWriter<TEventMessage> responseStream,
            ServerCallContext context)
        {
            await HandleClientEventStreamRequestAsync(responseStream, context);
        }

        /// <summary>
        /// Sets up a gRPC connection for receiving streamed event messages from a Fentania Supervisor Server instance. 
        /// </summary>
        /// <param name="responseStream">The stream message writer object.</param>
        /// <param name="context">The call context object of the connecting device.</param>
        public async Task HandleClientEventStreamRequestAsync(IServerStreamWriter<TEventMessage> responseStream,
            ServerCallContext context)
        {
            _log?.LogInformation(
                "Incoming stream request from '{remoteEndPoint}' has requested to start listening to this {TEventMessage} stream.",
                context.Host,
                typeof(TEventMessage));

            // Only one client is served at a time: a new request ends the previous one's call
            // before taking over.
            if (_streamWriterComposite.IsAvailable)
            {
                _log?.LogDebug(
                    "There was still a stream running for this remote endpoint. Shutting down the old stream before starting a new one.");

                StopStreamWriters();
            }

            // The completion source is created before the writer is set, because setting the
            // writer wakes the loop and a later Stop must find this source to complete it.
            _writerTaskCompletionSource = new TaskCompletionSource<bool>();
            _streamWriterComposite.SetStreamWriter(responseStream, context);

            _log?.LogTrace(
                "Message writers and context has been set. The gRPC event stream is now ready to start sending messages.");

            // prevent the request to be terminated by ending the method.
            await _writerTaskCompletionSource.Task;
        }
    }
}
