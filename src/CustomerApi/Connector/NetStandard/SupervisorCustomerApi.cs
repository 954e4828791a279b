/*
 * Holds one client per controller of the Supervisor customer gRPC API and builds them all on the
 * channel passed to InitializeClients. Connect turns a URL and credentials into
 * GrpcConnectionOptions for the base class. A handler on OnConnected fetches recently finished
 * assignments and all payloads and replays each one as an Active event on the matching client's
 * EventStream. It retries every second until both fetches and both replays succeed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Google.Protobuf.WellKnownTypes;
using Grpc.Net.Client;
using Fentania.Shared.Protos.V1;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Connectors;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Interfaces;
using Fentania.Supervisor.CustomerApi.Protos.V3;
using Microsoft.Extensions.Logging;
using Assignment = Fentania.Supervisor.CustomerApi.Protos.V3.AssignmentProto;

namespace Fentania.Supervisor.CustomerApi.Connector.NetStandard
{
	sealed class SupervisorCustomerApi : GrpcConnectionBase, ISupervisorCustomerApi
	{
		/// <summary>
		/// Each client property stays null until InitializeClients assigns it; the setters are
		/// public.
		/// </summary>
		public IAlertControllerClient Alerts { get; set; }
		public IAssignmentControllerClient Assignments { get; set; }
		public IEntityInstanceControllerClient EntityInstances { get; set; }
		public IFentaniaControllerClient Lowpads { get; set; }
		public IFentaniaTypeControllerClient FentaniaTypes { get; set; }
		public IPayloadControllerClient Payloads { get; set; }
		public IPayloadTypeControllerClient PayloadTypes { get; set; }
		public IWaypointConnectionControllerClient WaypointConnections { get; set; }
		public IWorldControllerClient Worlds { get; set; }

		internal SupervisorCustomerApi(ILogger logger = null) : base(logger)
		{
			OnConnected += async (sender, _) =>
			{
				var success = false;

				// The loop has no attempt limit and exits only after a pass that throws nothing.
				while(!success)
				{
					try
					{

						// Selects assignments that have a Fentania defined, are in any one of
						// Completed, Confirmed, Failed, Canceled or Unknown (joined by Or), and
						// were completed within the last five minutes.
						var assignments = (await Assignments?.GetAssignmentsAsync(new GetAssignmentsRequest
						{
							IsFentaniaDefined = new BoolPropertyFilter { Values = { new BoolPropertyValue()
							{
								Value = true
							} } },
							State = new EnumPropertyFilter
							{
								Values =
								{
									new EnumPropertyValue()
									{   Value = (int)ObjectStateProto.Completed },
									new EnumPropertyValue()
									{   Value = (int)ObjectStateProto.Confirmed },
									new EnumPropertyValue()
									{   Value = (int)ObjectStateProto.Failed },
									new EnumPropertyValue()
									{   Value = (int)ObjectStateProto.Canceled },
									new EnumPropertyValue()
									{   Value = (int)ObjectStateProto.Unknown }
								},
								Condition = ConditionOperator.Or
							},
							CompletedTime = new TimestampPropertyFilter
							{
								Values =
								{
									new List<TimestampPropertyValue>
									{
										new ()
										{
											// The cutoff is recomputed on every pass. At a Unix
											// time of 1,000,000 seconds, the filter keeps
											// assignments completed at or after 999,700, which is
											// 5 * 60 = 300 seconds earlier.
											Value = new Timestamp()
											{
												Seconds = DateTimeOffset.Now.ToUnixTimeSeconds() - 5 * 60,
												Nanos = 0
											},
											Compare = TimestampCompareOperator.GreaterOrEqual
										}
									}
								}
							},
						})).Assignments;

						foreach(var assignment in assignments)
						{
							// Each result is raised as Active, whatever its stored state. Because
							// Assignments is an OverrideAssignmentController, these events go
							// directly to its outer EventStream and skip OnAssignmentUpdate.
							Assignments?.EventStream.Invoke(new AssignmentEvent { Assignment = assignment, State = ObjectStateProto.Active });
						}

						var payloads = (await Payloads?.GetPayloadsAsync(new GetPayloadsRequest())).Payloads;

						foreach(var payload in payloads)
						{
							Payloads?.EventStream.Invoke(new PayloadEvent { Payload = payload, State = ObjectStateProto.Active });
						}

						// Set after the payloads, so an exception during the replay or the payload
						// fetch re-enters the loop, which can deliver the same events again.
						success = true;
					}
					catch(Exception e)
					{
						logger?.LogError(e, "Replaying the current assignments and payloads failed; trying again in a second.");
						await Task.Delay(1000);
					}
				}
			};
		}

		public void Connect(string supervisorApiUrl, string username, string password)
		{
			// The same URL serves as the authentication endpoint and the remote address. new Uri
			// throws for a null or relative string before Connect is reached.
			Connect(new GrpcConnectionOptions
				{
					AuthenticationEndpoint = supervisorApiUrl,
					Username = username,
					Password = password,
					RemoteAddress = new Uri(supervisorApiUrl)
				}
			);
		}

		public async Task ConnectAsync(string supervisorApiUrl, string username, string password)
		{
			Connect(new GrpcConnectionOptions
				{
					AuthenticationEndpoint = supervisorApiUrl,
					Username = username,
					Password = password,
					RemoteAddress = new Uri(supervisorApiUrl)
				}
			);
		}

		protected override void InitializeClients(GrpcChannel channel)
		{
			// All clients share one channel. Assignments gets the OverrideAssignmentController
			// wrapper, so live assignment events have "_r" removed.
			Alerts = new AlertControllerClient(channel);
			Assignments = new OverrideAssignmentController(channel);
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
