using System;
using System.Threading;
using System.Threading.Tasks;
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Interfaces;
using Grpc.Core;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Microsoft.Extensions.Logging;

namespace Fentania.Supervisor.Customerapi.Connector.NetStandard.Streams
{
    /// <summary>
    /// Reads a server stream on a long-running task and passes each message to EventReceived; a
    /// read failure raises ConnectionLost.
    /// </summary>
    public class GrpcReceiveStream<TEventMessage> : GrpcStreamBase
        where TEventMessage : IBufferMessage
    {
        private readonly ILogger _log;
        private readonly GrpcEventStreamRequestAsync<TEventMessage> _grpcStreamRequest;
        private AsyncServerStreamingCall<TEventMessage> _asyncServerStreamingCall;
        private CancellationTokenSource _readingStreamStoppingTokenSource;

        public event Func<object, TEventMessage, Task> EventReceived;

        public GrpcReceiveStream(Func<Empty, Metadata, DateTime?, CancellationToken, AsyncServerStreamingCall<TEventMessage>> grpcStreamRequest,
            ILogger logger = null)
        {
            _log = logger;
            _grpcStreamRequest = new GrpcEventStreamRequestAsync<TEventMessage>(grpcStreamRequest);
        }

        public override void Start(CancellationToken token = default)
        {
            token.ThrowIfCancellationRequested();

            // A live token source means the stream is already running, so a second Start does
            // nothing instead of opening another call.
            if (_readingStreamStoppingTokenSource is { IsCancellationRequested: false })
            {
                return;
            }

            _readingStreamStoppingTokenSource = new CancellationTokenSource();
            // DateTime.MaxValue as the deadline keeps the server stream open with no time limit;
            // only the token source ends it.
            _asyncServerStreamingCall = _grpcStreamRequest(
                new Empty(), 
                null,
                DateTime.MaxValue,
                _readingStreamStoppingTokenSource.Token
            );

            // Only faulted tasks reach the handler; the reading itself reports the end of the
            // call.
            Task
                .Factory
                .StartNew(StartStreamReadingAsync, token, TaskCreationOptions.LongRunning, TaskScheduler.Default)
                .Unwrap()
                .ContinueWith(HandleStreamReadingException, CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Default);
        }

        private async Task StartStreamReadingAsync()
        {
            _log?.LogInformation("Starting gRPC receiving stream for '{TEventMessage}'.", typeof(TEventMessage));

            // The call is read once: a call that the server ended or that failed cannot be read
            // again.
            if (_readingStreamStoppingTokenSource?.IsCancellationRequested == false)
            {
                try
                {
                    await StreamReadingLoopAsync().ConfigureAwait(false);
                }
                catch (RpcException rpcException)
                {
                    // Stop cancels the call, which is an ordinary end and no lost connection.
                    if (_readingStreamStoppingTokenSource?.IsCancellationRequested != false)
                    {
                        return;
                    }

                    _log?.LogError(rpcException, "Reading the receive stream for event '{TEventMessage}' was not possible because of a connection issue.", typeof(TEventMessage));
                }

                // Raised once, whether the server ended the call or it failed.
                ConnectionLost?.Invoke(this);
            }
        }

        private async Task StreamReadingLoopAsync()
        {
            // MoveNext returns false when the server closes the stream, which ends the reading.
            // The call and token are taken once, so a Stop or a new Start meanwhile leaves this
            // loop on its own call and ends it.
            var call = _asyncServerStreamingCall;
            var stoppingToken = _readingStreamStoppingTokenSource.Token;

            while (await call.ResponseStream.MoveNext(stoppingToken).ConfigureAwait(false))
            {
                var response = call.ResponseStream.Current;

                // When no handlers are subscribed, messages are still read but dropped.
                if (EventReceived != null && response != null)
                {
                    try
                    {
                        // Handlers run one after another on the reading task, so a slow handler
                        // holds up the messages that follow it.
                        await EventReceived.Invoke(this, response).ConfigureAwait(false);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private void HandleStreamReadingException(Task task)
        {
            _log?.LogError(task.Exception, "There was an exception while reading a gRPC stream for event '{TEventMessage}'", typeof(TEventMessage));
            ConnectionLost?.Invoke(this);
        }

        public override void Stop()
        {
            StopReceivingMessages();
        }

        private void StopReceivingMessages()
        {
            _log?.LogInformation("Stopping gRPC receiving stream for '{TEventMessage}'.", typeof(TEventMessage));

            // Cancelling the token stops MoveNext and the outer loop. Setting the field to null
            // lets a later Start create a new call.
            _readingStreamStoppingTokenSource?.Cancel();
            _readingStreamStoppingTokenSource?.Dispose();
            _readingStreamStoppingTokenSource = null;
        }
    }
}
