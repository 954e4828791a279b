/*
 * Describes the top-level connector: it connects to the supervisor, raises connection events,
 * exposes one client per resource area and is disposed asynchronously.
 */
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Connectors;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Fentania.Supervisor.Customerapi.Connector.NetStandard.Interfaces
{
	public interface ISupervisorCustomerApi : IAsyncDisposable
	{
		EventHandler OnConnectionLost { get; set; }

		EventHandler OnConnected { get; set; }

		IAlertControllerClient Alerts { get; set; }
		IAssignmentControllerClient Assignments { get; set; }
		IFentaniaControllerClient Lowpads { get; set; }
		IFentaniaTypeControllerClient FentaniaTypes { get; set; }
		IPayloadControllerClient Payloads { get; set; }
		IPayloadTypeControllerClient PayloadTypes { get; set; }
		IEntityInstanceControllerClient EntityInstances { get; set; }
		IWaypointConnectionControllerClient WaypointConnections { get; set; }
		IWorldControllerClient Worlds { get; set; }

		/// <summary>
		/// Synchronous connect that takes an options object; the token can cancel the attempt.
		/// </summary>
		void Connect(GrpcConnectionOptions grpcConnectionOptions, CancellationToken token = default);

		/// <summary>
		/// Marked obsolete, so callers are steered to the synchronous Connect overloads.
		/// </summary>
		[Obsolete("Replaced by Connect")]
		Task ConnectAsync(string supervisorUrl, string username, string password);
		void Connect(string supervisorUrl, string username, string password);
		/// <summary>
		/// Counterpart to connecting; asynchronous, unlike Connect.
		/// </summary>
		Task DisconnectAsync();
	}
}
