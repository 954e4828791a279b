using System.Net;
using System.Net.Sockets;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Interfaces;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Streams;
using Google.Protobuf;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using SupervisorServer;
using Xunit;

namespace CustomerApi.Tests
{
	/// <summary>
	/// Each test gets its own stand-in Supervisor on a free localhost port, on the certificate that
	/// make-cert.sh made and trusted, and connects to it as a caller does.
	/// </summary>
	public abstract class StandInTest : IAsyncLifetime
	{
		protected const string Username = "operator";
		protected const string Password = "operator-password";
		private readonly List<WebApplication> _servers = new();
		private readonly List<ISupervisorCustomerApi> _apis = new();

		/// <summary>
		/// After a second StartServerAsync call, Server and Store refer to the new server, not the
		/// first.
		/// </summary>
		protected WebApplication Server => _servers[^1];
		protected Store Store => Server.Services.GetRequiredService<Store>();
		protected string Url { get; private set; }

		public Task InitializeAsync()
		{
			return StartServerAsync();
		}

		protected async Task StartServerAsync(string pathBase = "")
		{
			var stubFolder = AppContext.BaseDirectory;

			// Walks up from the test output folder to the first ancestor that holds a "stubs"
			// directory.
			while (!Directory.Exists(Path.Combine(stubFolder, "stubs")))
			{
				stubFolder = Path.GetDirectoryName(stubFolder);
			}

			// Binding to port 0 lets the OS pick a port, which is released at once so Kestrel can
			// take it.
			var port = FreePort();
			var server = Program.Build(["--contentRoot", Path.Combine(stubFolder, "stubs", "SupervisorServer"), "--Port", port.ToString(), "--PathBase", pathBase]);
			await server.StartAsync();
			_servers.Add(server);
			Url = $"https://localhost:{port}{pathBase}";
		}

		protected static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>
		/// Connects a new API and waits until the stand-in serves each of its event streams.
		/// </summary>
		protected async Task<ISupervisorCustomerApi> ConnectAsync(EventHandler onConnected = null)
		{
			var api = SupervisorCustomerApiFactory.Create();
			_apis.Add(api);
			api.OnConnected += onConnected;
			api.Connect(Url, Username, Password);
			// Each of the six tables must have exactly one listener, so this wait succeeds only
			// while this API is the sole client of the current server.
			await Until(() => new[] { Store.Alerts.Listeners, Store.Assignments.Listeners, Store.EntityInstances.Listeners, Store.Lowpads.Listeners, Store.Payloads.Listeners, Store.Worlds.Listeners }.All(count => count == 1));
			return api;
		}

		protected static async Task Until(Func<bool> condition)
		{
			// Polls every 20 ms, and the assert fails after 500 polls, about 10 s.
			for (var waited = 0; !condition(); waited += 20)
			{
				Assert.True(waited < 10000, "Timed out.");
				await Task.Delay(20);
			}
		}

		/// <summary>
		/// The next event that matches; events of earlier calls may still arrive after their reply.
		/// </summary>
		protected static Task<TEvent> NextEvent<TEvent>(GrpcReceiveStream<TEvent> stream, Func<TEvent, bool> match = null) where TEvent : IBufferMessage
		{
			// Continuations run asynchronously, so the awaiting test does not run inside the
			// stream's event handler; later matches are ignored by TrySetResult.
			var next = new TaskCompletionSource<TEvent>(TaskCreationOptions.RunContinuationsAsynchronously);
			stream.EventReceived += (_, @event) =>
			{
				if (match?.Invoke(@event) ?? true)
				{
					next.TrySetResult(@event);
				}

				return Task.CompletedTask;
			};
			return next.Task.WaitAsync(TimeSpan.FromSeconds(10));
		}

		public async Task DisposeAsync()
		{
			// APIs are disposed before the servers stop, so the clients close their streams first.
			foreach (var api in _apis)
			{
				await api.DisposeAsync();
			}

			foreach (var server in _servers)
			{
				// An already-canceled token makes StopAsync skip waiting for open calls to finish.
				await server.StopAsync(new CancellationToken(true));
				await server.DisposeAsync();
			}
		}
	}
}
