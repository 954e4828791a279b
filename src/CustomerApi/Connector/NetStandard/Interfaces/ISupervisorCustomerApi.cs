/*
 * Declares the top-level API, which groups nine controller clients behind settable properties and
 * adds two connection events plus connect and disconnect methods; disposal is asynchronous through
 * IAsyncDisposable.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Connectors;

namespace Fentania.Supervisor.CustomerApi.Connector.NetStandard.Interfaces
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
        void Connect(GrpcConnectionOptions grpcConnectionOptions, CancellationToken token = default);
        /// <summary>
        /// The asynchronous overload taking a URL, username and password is marked obsolete without
        /// the error flag, so calls still build but raise a warning that points to Connect.
        /// </summary>
        [Obsolete("Replaced by Connect")]
        Task ConnectAsync(string supervisorUrl, string username, string password);
        /// <summary>
        /// Synchronous counterpart that takes the same URL, username and password; only the options
        /// overload above also accepts a cancellation token.
        /// </summary>
        void Connect(string supervisorUrl, string username, string password);
        Task DisconnectAsync();
    }
}
