using Fentania.Supervisor.CustomerApi.Connector.NetStandard;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Exceptions;
using Fentania.Supervisor.CustomerApi.Protos.V3;
using Xunit;

namespace CustomerApi.Tests
{
	public class ConnectionTests : StandInTest
	{
		[Fact]
		public async Task Connects_and_disconnects_without_reporting_a_loss()
		{
			var connected = 0;
			var api = await ConnectAsync((_, _) => connected++);
			var lost = 0;
			api.OnConnectionLost += (_, _) => lost++;

			Assert.Equal(1, connected);
			Assert.Equal(2, (await api.Lowpads.GetLowpadsAsync()).Lowpads.Count);

			await api.DisconnectAsync();
			// Waits until the server has dropped the stream, so a late loss report would have
			// arrived before lost is checked.
			await Until(() => Store.Lowpads.Listeners == 0);
			Assert.Equal(0, lost);
		}

		[Fact]
		public async Task Reports_the_connection_lost_once_when_the_server_goes_away()
		{
			var api = await ConnectAsync();
			var lost = 0;
			api.OnConnectionLost += (_, _) => Interlocked.Increment(ref lost);

			// The already-cancelled token makes the stop immediate. Every stream breaks, but only
			// the first report should count.
			await Server.StopAsync(new CancellationToken(true));
			await Until(() => lost > 0);
			// Extra time for any second report to show up as a count above one.
			await Task.Delay(500);
			Assert.Equal(1, lost);
		}

		[Fact]
		public async Task Connecting_again_ends_the_current_connection_first()
		{
			var api = await ConnectAsync();
			var lost = 0;
			api.OnConnectionLost += (_, _) => lost++;

			api.Connect(Url, Username, Password);
			// One listener means the old stream is gone and the new one is registered.
			await Until(() => Store.Alerts.Listeners == 1);
			var events = 0;
			api.Alerts.EventStream.EventReceived += (_, _) => Task.FromResult(events++);
			var created = NextEvent(api.Alerts.EventStream);
			await api.Alerts.CreateAlertAsync(new CreateAlertRequest { Message = "Door open" });
			await created;
			await Task.Delay(300);

			// One event per created alert, and no loss raised by the reconnect.
			Assert.Equal(1, events);
			Assert.Equal(0, lost);
		}

		[Fact]
		public void Connect_reports_each_failure_by_its_own_exception()
		{
			var api = SupervisorCustomerApiFactory.Create();

			Assert.Throws<SupervisorProtocolException>(() => api.Connect(Url.Replace("https:", "http:"), Username, Password));
			// Nothing listens on a free port, so the sign-in fails with HttpRequestException,
			// which is wrapped.
			Assert.IsType<HttpRequestException>(Assert.Throws<SupervisorUnavailableException>(() => api.Connect($"https://localhost:{FreePort()}", Username, Password)).InnerException);
			Assert.Contains("401", Assert.Throws<SupervisorConnectorException>(() => api.Connect(Url, Username, "wrong")).Message);
		}

		[Fact]
		public async Task Connects_to_a_supervisor_under_a_sub_directory_on_its_own_port()
		{
			await StartServerAsync("/supervisor");
			var api = await ConnectAsync();
			var stopped = NextEvent(api.Lowpads.EventStream);

			await api.Lowpads.EmergencyStopAsync(new EmergencyStopRequest { FentaniaId = "lowpad-1" });

			Assert.NotEqual(443, new Uri(Url).Port);
			Assert.True((await stopped).Fentania.IsEmergencyStopped);

			// The sub-directory may be given with a trailing slash as well.
			await using var slashed = SupervisorCustomerApiFactory.Create();
			// With a trailing slash, the address still has a path other than "/", so the
			// sub-directory handler is used.
			slashed.Connect(Url + "/", Username, Password);
			Assert.Equal(2, (await slashed.Lowpads.GetLowpadsAsync()).Lowpads.Count);
		}
	}
}
