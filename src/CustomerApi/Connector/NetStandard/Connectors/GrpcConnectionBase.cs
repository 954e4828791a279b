/*
 * Connect first checks that the sign-in endpoint and the gRPC address are both HTTPS, and ends any
 * connection already open. It then posts the user name and password as a form and uses the reply
 * body as the access token. It builds a channel that sends that token as a Bearer header on each
 * call, and has the subclass create its clients on that channel. The event streams of those
 * clients are gathered by reflection and kept as the current set, OnConnected is raised, and then
 * the streams are started. The first stream of the current set that reports a lost connection
 * stops the whole set and raises OnConnectionLost, while DisconnectAsync stops the streams without
 * raising it and shuts the channel down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using Grpc.Net.Client;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Clients;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Connectors.Interfaces;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.DelegatingHandlers;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Exceptions;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Streams;
using Microsoft.Extensions.Logging;

namespace Fentania.Supervisor.CustomerApi.Connector.NetStandard.Connectors
{
    /// <summary>
    /// Signs in over HTTPS, opens a gRPC channel whose calls carry the access token, and starts
    /// the event streams of every controller client that the subclass creates.
    /// </summary>
    public abstract class GrpcConnectionBase : IGrpcConnection
    {
        /// <summary>
        /// May be null, so every log call goes through ?.
        /// </summary>
        private readonly ILogger _log;
        /// <summary>
        /// Guards the swapping of _streams, which Connect, stream loss callbacks and
        /// DisconnectAsync can do from different threads.
        /// </summary>
        private readonly object _sync = new object();
        private GrpcChannel _channel;
        /// <summary>
        /// Each swap puts in a new list instead of clearing this one. A list taken out for stopping
        /// therefore stays whole, and an old stream reporting late is no longer found in it.
        /// </summary>
        private List<GrpcStreamBase> _streams = new List<GrpcStreamBase>();

        public EventHandler OnConnectionLost { get; set; }
        public EventHandler OnConnected { get; set; }

        protected GrpcConnectionBase(ILogger logger = null)
        {
            _log = logger;
        }

        /// <summary>
        /// Clients must be put in public properties of the subclass, because Connect finds them
        /// only through GetType().GetProperties(). A client kept in a field or a non-public
        /// property never has its streams started.
        /// </summary>
        protected abstract void InitializeClients(GrpcChannel channel);

        public void Connect(GrpcConnectionOptions grpcConnectionOptions, CancellationToken token = default)
        {
            if (!grpcConnectionOptions.AuthenticationEndpoint.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                throw new SupervisorProtocolException(grpcConnectionOptions.AuthenticationEndpoint);
            }

            if (grpcConnectionOptions.RemoteAddress.Scheme != Uri.UriSchemeHttps)
            {
                throw new SupervisorProtocolException(grpcConnectionOptions.RemoteAddress.ToString());
            }

            if (_channel != null)
            {
                // Called with no sender, so the old streams stop without OnConnectionLost being
                // raised.
                DisconnectAsync().GetAwaiter().GetResult();
            }

            // Blocks on the async sign-in. A refused or unreachable sign-in throws here, before
            // any channel or stream exists.
            var accessToken = SignInAsync(grpcConnectionOptions, token).GetAwaiter().GetResult();
            // The token is captured once, so every call on this channel sends the same value until
            // Connect runs again.
            var credentials = CallCredentials.FromInterceptor((context, metadata) =>
            {
                metadata.Add("authorization", $"Bearer {accessToken}");
                return Task.CompletedTask;
            });
            HttpMessageHandler handler = new HttpClientHandler();

            // A Supervisor served under a sub-directory needs that path in front of every call.
            if (grpcConnectionOptions.RemoteAddress.AbsolutePath != "/")
            {
                handler = new SubDirectoryHandler(handler, grpcConnectionOptions.RemoteAddress);
            }

            _channel = GrpcChannel.ForAddress(grpcConnectionOptions.RemoteAddress, new GrpcChannelOptions
            {
                HttpHandler = handler,
                Credentials = ChannelCredentials.Create(new SslCredentials(), credentials)
            });
            InitializeClients(_channel);

            // Collects the streams of every public property value that is an IControllerClient,
            // flattened into one list.
            var streams = GetType().GetProperties()
                .Select(property => property.GetValue(this))
                .OfType<IControllerClient>()
                .SelectMany(client => client.EventStreams)
                .ToList();

            lock (_sync)
            {
                _streams = streams;
            }

            // Raised after the clients exist but before any stream starts. Handlers can therefore
            // subscribe to the new clients' events without missing the first ones.
            OnConnected?.Invoke(this, EventArgs.Empty);

            foreach (var stream in streams)
            {
                // Set before Start, so a stream that fails at once can already report its loss.
                stream.ConnectionLost = HandleStreamConnectionLost;
                stream.Start(token);
            }

            _log?.LogInformation("Connected to the Supervisor at {RemoteAddress}.", grpcConnectionOptions.RemoteAddress);
        }

        /// <summary>
        /// An HttpRequestException, such as nothing listening, becomes
        /// SupervisorUnavailableException. A non-success reply becomes SupervisorConnectorException
        /// naming the code both ways, for example "401 Unauthorized".
        /// </summary>
        private static async Task<string> SignInAsync(GrpcConnectionOptions grpcConnectionOptions, CancellationToken token)
        {
            using var httpClient = new HttpClient();
            using var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "username", grpcConnectionOptions.Username },
                { "password", grpcConnectionOptions.Password }
            });
            HttpResponseMessage response;

            try
            {
                response = await httpClient.PostAsync(grpcConnectionOptions.AuthenticationEndpoint, form, token).ConfigureAwait(false);
            }
            catch (HttpRequestException e)
            {
                throw new SupervisorUnavailableException(e);
            }

            using (response)
            {
                if (!response.IsSuccessStatusCode)
                {
                    throw new SupervisorConnectorException($"The Supervisor refused the sign-in: {(int)response.StatusCode} {response.StatusCode}.");
                }

                return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
        }

        private void HandleStreamConnectionLost(object sender)
        {
            // Only the first loss of a stream of the current connection counts; the streams that
            // it stops are no longer among them.
            if (!StopStreams(sender))
            {
                return;
            }

            _log?.LogWarning("The connection to the Supervisor was lost.");
            OnConnectionLost?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// With no sender, the current set is always stopped. With a sender, the set is stopped
        /// only if that sender is still in it, and the result says whether it was stopped. The Stop
        /// calls run outside the lock.
        /// </summary>
        private bool StopStreams(object sender = null)
        {
            List<GrpcStreamBase> streams;

            lock (_sync)
            {
                if (sender != null && !_streams.Contains(sender))
                {
                    return false;
                }

                streams = _streams;
                _streams = new List<GrpcStreamBase>();
            }

            streams.ForEach(stream => stream.Stop());
            return true;
        }

        public async Task DisconnectAsync()
        {
            // Runs even when no channel is open; in that case the set is empty and nothing is
            // stopped.
            StopStreams();

            if (_channel != null)
            {
                await _channel.ShutdownAsync().ConfigureAwait(false);
                _channel.Dispose();
                _channel = null;
            }
        }

        public ValueTask DisposeAsync()
        {
            return new ValueTask(DisconnectAsync());
        }

        public void Dispose()
        {
            // Blocks the caller until the channel has shut down.
            DisconnectAsync().GetAwaiter().GetResult();
        }
    }
}
