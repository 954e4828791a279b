/*
 * Holds one client per service of the supervisor customer API and fills them all from a single
 * gRPC channel in InitializeClients. Both Connect overloads build GrpcConnectionOptions from a URL
 * and credentials and hand them to the inherited Connect. Until InitializeClients runs, every
 * client property is null.
 */
using System;
using System.Threading.Tasks;
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Connectors;
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Interfaces;
using Microsoft.Extensions.Logging;

namespace Fentania.Supervisor.Customerapi.Connector.NetStandard
{
    internal sealed class SupervisorCustomerApi : GrpcConnectionBase, ISupervisorCustomerApi
    {
        public IAlertControllerClient Alerts { get; set; }

        public IAssignmentControllerClient Assignments { get; set; }

        public IEntityInstanceControllerClient EntityInstances { get; set; }

        public IFentaniaControllerClient Lowpads { get; set; }

        public IFentaniaTypeControllerClient FentaniaTypes { get; set; }

        public IPayloadControllerClient Payloads { get; set; }

        public IPayloadTypeControllerClient PayloadTypes { get; set; }

        public IWaypointConnectionControllerClient WaypointConnections { get; set; }

        public IWorldControllerClient Worlds { get; set; }

        /// <summary>
        /// Internal, so callers outside this assembly get instances from
        /// SupervisorCustomerApiFactory.Create; the logger may be null and is handed to the base.
        /// </summary>
        internal SupervisorCustomerApi(ILogger logger = null)
            :base(logger)
        {
        }

        public void Connect(string supervisorApiUrl, string username, string password)
        {
            // The same URL serves as both the authentication endpoint and the remote address; new
            // Uri throws on a null or malformed string before the inherited Connect is reached.
            Connect(new GrpcConnectionOptions {
                AuthenticationEndpoint = supervisorApiUrl,
                Username = username,
                Password = password,
                RemoteAddress = new Uri(supervisorApiUrl)
            });
        }

        public async Task ConnectAsync(string supervisorApiUrl, string username, string password)
        {
            // Runs the same synchronous Connect; with no await, the work finishes before the task
            // is returned, and an exception comes back as a faulted task.
            Connect(new GrpcConnectionOptions {
                AuthenticationEndpoint = supervisorApiUrl,
                Username = username,
                Password = password,
                RemoteAddress = new Uri(supervisorApiUrl)
            });
        }

        protected override void InitializeClients(Grpc.Net.Client.GrpcChannel channel)
        {
            // Every client shares the one channel passed in; the stream-carrying clients create
            // their streams here but open no call until started.
            Alerts = new AlertControllerClient(channel);
            Assignments = new AssignmentControllerClient(channel);
            Lowpads = new FentaniaControllerClient(channel);
            FentaniaTypes = new FentaniaTypeControllerClient(channel);
            Payloads = new PayloadControllerClient(channel);
            PayloadTypes = new PayloadTypeControllerClient(channel);
            EntityInstances = new EntityInstanceControllerClient(channel);
            WaypointConnections = new WaypointConnectionControllerClient(channel);
            Worlds = new WorldControllerClient(channel);
        }
    }
}
