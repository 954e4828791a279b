// Stand-in for the Supervisor server, which is not part of this project: its records, and one
// service per controller of the connector's schema doing the work on them.
using Fentania.Shared.Protos.V1;
using Fentania.Supervisor.CustomerApi.Protos.V3;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;

namespace SupervisorServer
{
	/// <summary>
	/// Vehicles, types, entity instances, waypoint connections and the world come from the data
	/// folder, as the API has no call that creates them; alerts, assignments and payloads start empty.
	/// </summary>
	public sealed class Store
	{
		public Table<AlertProto, AlertEvent> Alerts { get; } = new(alert => alert.Id, (alert, state) => new AlertEvent { Alert = alert, State = state }, alert => alert.State);
		public Table<AssignmentProto, AssignmentEvent> Assignments { get; } = new(assignment => assignment.Id, (assignment, state) => new AssignmentEvent { Assignment = assignment, State = state }, assignment => assignment.State);
		public Table<PayloadProto, PayloadEvent> Payloads { get; } = new(payload => payload.Id, (payload, state) => new PayloadEvent { Payload = payload, State = state });
		public Table<EntityInstanceProto, EntityInstanceEvent> EntityInstances { get; }
		public Table<FentaniaProto, FentaniaEvent> Lowpads { get; }
		public Table<WorldProto, WorldEvent> Worlds { get; }
		public GetFentaniaTypesResponse FentaniaTypes { get; }
		public GetPayloadTypesResponse PayloadTypes { get; }
		public GetWaypointConnectionsResponse WaypointConnections { get; }

		public Store(string dataFolder)
		{
			T Load<T>(string file) where T : IMessage<T>, new() => JsonParser.Default.Parse<T>(File.ReadAllText(Path.Combine(dataFolder, file)));

			EntityInstances = new(instance => instance.Id, (instance, state) => new EntityInstanceEvent { EntityInstance = instance, State = state }, records: Load<GetEntityInstancesResponse>("entity_instances.json").EntityInstances);
			Lowpads = new(fentania => fentania.Id, (fentania, state) => new FentaniaEvent { Fentania = fentania, State = state }, records: Load<GetLowpadsResponse>("lowpads.json").Lowpads);
			Worlds = new(world => world.Id, (world, state) => new WorldEvent { World = world, State = state }, records: [Load<WorldProto>("world.json")]);
			FentaniaTypes = Load<GetFentaniaTypesResponse>("fentania_types.json");
			PayloadTypes = Load<GetPayloadTypesResponse>("payload_types.json");
			WaypointConnections = Load<GetWaypointConnectionsResponse>("waypoint_connections.json");
		}

		public static string NewId()
		{
			return Guid.NewGuid().ToString();
		}
	}

	sealed class AlertService(Store store) : AlertController.AlertControllerBase
	{
		public override Task<GetAlertsResponse> GetAlerts(GetAlertsRequest request, ServerCallContext context)
		{
			return Task.FromResult(new GetAlertsResponse { Alerts = { store.Alerts.All() } });
		}

		public override Task<AlertProto> CreateAlert(CreateAlertRequest request, ServerCallContext context)
		{
			return store.Alerts.Save(new AlertProto { Id = Store.NewId(), Message = request.Message });
		}

		public override Task<AlertProto> UpdateAlert(UpdateAlertRequest request, ServerCallContext context)
		{
			return store.Alerts.Replace(request.Alert);
		}

		public override Task AlertEventStream(Empty request, IServerStreamWriter<AlertEvent> responseStream, ServerCallContext context)
		{
			return store.Alerts.Listen(responseStream, context);
		}
	}

	sealed class AssignmentService(Store store) : AssignmentController.AssignmentControllerBase
	{
		public override Task<AssignmentProto> CreateAssignment(CreateAssignmentRequest request, ServerCallContext context)
		{
			return store.Assignments.Save(new AssignmentProto { Id = Store.NewId(), TargetEntityId = request.TargetEntityId, State = ObjectStateProto.Active });
		}

		public override Task<GetAssignmentsResponse> GetAssignments(GetAssignmentsRequest request, ServerCallContext context)
		{
			return Task.FromResult(new GetAssignmentsResponse { Assignments = { store.Assignments.All().Where(assignment => Matches(request, assignment)) } });
		}

		/// <summary>
		/// Bool values match any; enum values match any under Or and all under And; every time value
		/// must hold by its operator, and a missing time matches none. An empty filter matches all.
		/// </summary>
		private static bool Matches(GetAssignmentsRequest request, AssignmentProto assignment)
		{
			var fentaniaMatches = request.IsFentaniaDefined?.Values.Select(value => value.Value == (assignment.FentaniaId != "")).ToList() ?? [];
			var stateMatches = request.State?.Values.Select(value => value.Value == (int)assignment.State).ToList() ?? [];
			var completedTimes = request.CompletedTime?.Values.ToList() ?? [];

			return (fentaniaMatches.Count == 0 || fentaniaMatches.Contains(true))
				&& (stateMatches.Count == 0 || (request.State.Condition == ConditionOperator.Or ? stateMatches.Contains(true) : !stateMatches.Contains(false)))
				&& completedTimes.All(time => assignment.CompletedTime != null
					&& (time.Compare == TimestampCompareOperator.Equal ? assignment.CompletedTime == time.Value : assignment.CompletedTime >= time.Value));
		}

		public override Task<AssignmentProto> UpdateAssignment(UpdateAssignmentRequest request, ServerCallContext context)
		{
			return store.Assignments.Replace(request.Assignment);
		}

		public override Task<AssignmentProto> UnlinkFentaniaFromAssignment(UnlinkFentaniaRequest request, ServerCallContext context)
		{
			var assignment = store.Assignments.Find(request.AssignmentId);
			assignment.FentaniaId = "";
			return store.Assignments.Save(assignment);
		}

		public override Task AssignmentEventStream(Empty request, IServerStreamWriter<AssignmentEvent> responseStream, ServerCallContext context)
		{
			return store.Assignments.Listen(responseStream, context);
		}
	}

	sealed class EntityInstanceService(Store store) : EntityInstanceController.EntityInstanceControllerBase
	{
		public override Task<GetEntityInstancesResponse> GetEntityInstances(GetEntityInstancesRequest request, ServerCallContext context)
		{
			return Task.FromResult(new GetEntityInstancesResponse { EntityInstances = { store.EntityInstances.All() } });
		}

		public override Task<EntityInstanceProto> UpdateEntityInstance(UpdateEntityInstanceRequest request, ServerCallContext context)
		{
			return store.EntityInstances.Replace(request.EntityInstance);
		}

		public override Task EntityInstanceEventStream(Empty request, IServerStreamWriter<EntityInstanceEvent> responseStream, ServerCallContext context)
		{
			return store.EntityInstances.Listen(responseStream, context);
		}
	}

	sealed class FentaniaService(Store store) : FentaniaController.FentaniaControllerBase
	{
		public override Task<GetLowpadsResponse> GetLowpads(GetLowpadsRequest request, ServerCallContext context)
		{
			return Task.FromResult(new GetLowpadsResponse { Lowpads = { store.Lowpads.All() } });
		}

		public override Task<FentaniaProto> UpdateFentania(UpdateFentaniaRequest request, ServerCallContext context)
		{
			return store.Lowpads.Replace(request.Fentania);
		}

		public override Task<FentaniaProto> CancelWaiting(CancelWaitingRequest request, ServerCallContext context)
		{
			var fentania = store.Lowpads.Find(request.FentaniaId);
			fentania.IsWaiting = false;
			return store.Lowpads.Save(fentania);
		}

		public override Task<FentaniaProto> EmergencyStop(EmergencyStopRequest request, ServerCallContext context)
		{
			var fentania = store.Lowpads.Find(request.FentaniaId);
			fentania.IsEmergencyStopped = true;
			return store.Lowpads.Save(fentania);
		}

		public override Task FentaniaEventStream(Empty request, IServerStreamWriter<FentaniaEvent> responseStream, ServerCallContext context)
		{
			return store.Lowpads.Listen(responseStream, context);
		}
	}

	sealed class FentaniaTypeService(Store store) : FentaniaTypeController.FentaniaTypeControllerBase
	{
		public override Task<GetFentaniaTypesResponse> GetFentaniaTypes(GetFentaniaTypesRequest request, ServerCallContext context)
		{
			return Task.FromResult(store.FentaniaTypes);
		}
	}

	sealed class PayloadService(Store store) : PayloadController.PayloadControllerBase
	{
		public override Task<PayloadProto> CreatePayload(CreatePayloadRequest request, ServerCallContext context)
		{
			return store.Payloads.Save(new PayloadProto { Id = Store.NewId(), Name = request.Name, PayloadTypeId = request.PayloadTypeId });
		}

		public override Task<GetPayloadsResponse> GetPayloads(GetPayloadsRequest request, ServerCallContext context)
		{
			return Task.FromResult(new GetPayloadsResponse { Payloads = { store.Payloads.All() } });
		}

		public override Task<PayloadProto> UpdatePayload(UpdatePayloadRequest request, ServerCallContext context)
		{
			return store.Payloads.Replace(request.Payload);
		}

		public override Task<PayloadProto> DeletePayload(DeletePayloadRequest request, ServerCallContext context)
		{
			return store.Payloads.Remove(request.Id);
		}

		public override Task PayloadEventStream(Empty request, IServerStreamWriter<PayloadEvent> responseStream, ServerCallContext context)
		{
			return store.Payloads.Listen(responseStream, context);
		}
	}

	sealed class PayloadTypeService(Store store) : PayloadTypeController.PayloadTypeControllerBase
	{
		public override Task<GetPayloadTypesResponse> GetPayloadTypes(GetPayloadTypesRequest request, ServerCallContext context)
		{
			return Task.FromResult(store.PayloadTypes);
		}
	}

	sealed class WaypointConnectionService(Store store) : WaypointConnectionController.WaypointConnectionControllerBase
	{
		public override Task<GetWaypointConnectionsResponse> GetWaypointConnections(GetWaypointConnectionsRequest request, ServerCallContext context)
		{
			return Task.FromResult(store.WaypointConnections);
		}
	}

	sealed class WorldService(Store store) : WorldController.WorldControllerBase
	{
		/// <summary>
		/// A new listener first gets the current world.
		/// </summary>
		public override Task WorldEventStream(Empty request, IServerStreamWriter<WorldEvent> responseStream, ServerCallContext context)
		{
			return store.Worlds.Listen(responseStream, context, sendCurrent: true);
		}
	}
}
