using System;
using System.Threading;
using System.Threading.Tasks;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Microsoft.Extensions.Logging;

namespace Fentania.Supervisor.CustomerApi.Connector.NetStandard.Streams
{
    /// <summary>
    /// Class that handles all the major responsibilities of a client's receive stream of a certain <see cref="TEventMessage"/> type.
    /// </summary>
    /// <typeparam name="TEventMessage"> The type of event the stream handles. </typeparam>
    public class GrpcReceiveStream<TEventMessage> : GrpcStreamBase
        where TEventMessage : IBufferMessage
    {
        private readonly ILogger _log;
        public readonly GrpcEventStreamRequestAsync<TEventMessage> GrpcStreamRequest;
        private AsyncServerStreamingCall<TEventMessage> _asyncServerStreamingCall;
        private CancellationTokenSource _readingStreamStoppingTokenSource;

        public event Func<object, TEventMessage, Task> EventReceived;

        public GrpcReceiveStream(Func<Empty, Metadata, DateTime?, CancellationToken, AsyncServerStreamingCall<TEventMessage>> grpcStreamRequest,
            ILogger logger = null)
        {
            _log = logger;
            GrpcStreamRequest = new GrpcEventStreamRequestAsync<TEventMessage>(grpcStreamRequest.Invoke);
        }

        public GrpcReceiveStream()
        {
        }

        /// <inheritdoc />
        public override void Start(CancellationToken token = default)
        {
            token.ThrowIfCancellationRequested();

            // This stream is already running
            if (_readingStreamStoppingTokenSource != null && !_readingStreamStoppingTokenSource.IsCancellationRequested)
            {
                return;
            }

            _readingStreamStoppingTokenSource = new CancellationTokenSource();
            // The call is given the stop token, so cancelling that token both ends reading and
            // cancels the server call; MaxValue as deadline means the call never times out.
            _asyncServerStreamingCall = GrpcStreamRequest(new Empty(), null, DateTime.MaxValue, _readingStreamStoppingTokenSource.Token);

#pragma warning disable 4014
            // The read loop runs detached; only a fault reaches the continuation, which logs it
            // and raises ConnectionLost.
            Task.Factory.StartNew(StartStreamReadingAsync, token, TaskCreationOptions.LongRunning, TaskScheduler.Default)
                .Unwrap()
                .ContinueWith(HandleStreamReadingException, CancellationToken.None,
                    TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Default);
#pragma warning restore 4014
        }

        private async Task StartStreamReadingAsync()
        {
            _log?.LogInformation("Starting gRPC receiving stream for '{TEventMessage}'.", typeof(TEventMessage));

            // The call is read once, unless Stop has already cancelled the token or cleared it to
            // null: a call that the server ended or that failed cannot be read again.
            if (_readingStreamStoppingTokenSource?.IsCancellationRequested == false)
            {
                try
                {
                    await StreamReadingLoopAsync().ConfigureAwait(false);
                }
                catch (RpcException e)
                {
                    // Stop cancels the call, which is an ordinary end and no lost connection.
                    if (_readingStreamStoppingTokenSource?.IsCancellationRequested != false)
                    {
                        return;
                    }

                    _log?.LogError(e, "Reading the receive stream for event '{TEventMessage}' was not possible because of a connection issue.", typeof(TEventMessage));
                }

                // Raised once, whether the server ended the call or it failed.
                ConnectionLost?.Invoke(this);
            }
        }

        private async Task StreamReadingLoopAsync()
        {
            // Despite being cancellable because of the token passed into the MoveNext function. When this while loop is terminated whilst reading a message
            // There might still be a published message on the response streams queue to still be read. If that is the case and there is some caller that is
            // on the other side of the StartListeningTask method's while loop then it will receive a canceled message instead.
            // The call and token are taken once, so a Stop or a new Start during a subscriber's
            // turn leaves this loop on its own call and ends it.
            var call = _asyncServerStreamingCall;
            var stoppingToken = _readingStreamStoppingTokenSource.Token;

            while (await call.ResponseStream.MoveNext(stoppingToken).ConfigureAwait(false))
            {
                var @event = call.ResponseStream.Current;

                // Messages that arrive with no subscriber are dropped, not buffered.
                if (EventReceived == null || @event == null)
                {
                    continue;
                }

                // A failing subscriber is swallowed so it cannot end the read loop for later
                // events.
                try
                {
                    await EventReceived(this, @event).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // ignored
                }
            }
        }

        private void HandleStreamReadingException(Task task)
        {
            _log?.LogError(task.Exception, "There was an exception while reading a gRPC stream for event '{TEventMessage}'", typeof(TEventMessage));
            ConnectionLost?.Invoke(this);
        }

        /// <inheritdoc />
        public override void Stop()
        {
            StopReceivingMessages();
        }

        /// <summary>
        /// Raises EventReceived locally without the server; a null message or one whose runtime
        /// type differs exactly from TEventMessage, including a subclass, is ignored.
        /// </summary>
        public void Invoke(object message = default)
        {
            if (message?.GetType() != typeof(TEventMessage))
            {
                return;
            }

            // The returned task is not awaited, so subscriber failures here go unobserved.
            EventReceived?.Invoke(this, (TEventMessage)message);
        }

        private void StopReceivingMessages()
        {
            _log?.LogInformation("Stopping gRPC receiving stream for '{TEventMessage}'.", typeof(TEventMessage));

            // Cancelling ends MoveNext and the server call; setting null lets a later Start open a
            // fresh call.
            _readingStreamStoppingTokenSource?.Cancel();
            _readingStreamStoppingTokenSource?.Dispose();
            _readingStreamStoppingTokenSource = null;
        }
    }
}
