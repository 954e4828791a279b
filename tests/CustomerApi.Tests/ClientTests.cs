using Fentania.Shared.Protos.V1;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Interfaces;
using Fentania.Supervisor.CustomerApi.Protos.V3;
using Xunit;

namespace CustomerApi.Tests
{
	public class ClientTests : StandInTest
	{
		[Fact]
		public async Task Alerts_are_created_updated_and_listed_with_their_events()
		{
			var api = await ConnectAsync();
			var created = NextEvent(api.Alerts.EventStream);
			var alert = await api.Alerts.CreateAlertAsync(new CreateAlertRequest { Message = "Battery low" });
			// The created event carries the alert exactly as it was saved and returned.
			Assert.Equal(alert, (await created).Alert);

			alert.State = ObjectStateProto.Confirmed;
			// The update is published with the alert's own state, now Confirmed. The filter
			// therefore picks the update event and not the earlier creation event.
			var updated = NextEvent(api.Alerts.EventStream, e => e.State == ObjectStateProto.Confirmed);
			await api.Alerts.UpdateAlertAsync(new UpdateAlertRequest { Alert = alert });

			Assert.Equal(alert, (await updated).Alert);
			// After the update, the stored list holds just the one alert in its Confirmed state.
			Assert.Equal([alert], (await api.Alerts.GetAlertsAsync(new GetAlertsRequest())).Alerts);
		}

		[Fact]
		public async Task Assignments_are_created_listed_updated_and_unlinked()
		{
			var api = await ConnectAsync();
			var created = NextEvent(api.Assignments.EventStream);
			var assignment = await api.Assignments.CreateAssignmentAsync(new CreateAssignmentRequest { TargetEntityId = "dock_1" });
			Assert.Equal(ObjectStateProto.Active, (await created).State);

			assignment.FentaniaId = "lowpad-1";
			await api.Assignments.UpdateAssignmentAsync(new UpdateAssignmentRequest { Assignment = assignment });
			// Called without a filter, which matches every assignment, so only the updated one
			// comes back.
			Assert.Equal([assignment], (await api.Assignments.GetAssignmentsAsync()).Assignments);

			var unlinked = await api.Assignments.UnlinkFentaniaFromAssignmentAsync(new UnlinkFentaniaRequest { AssignmentId = assignment.Id });
			// Unlinking clears the vehicle id to the empty string.
			Assert.Equal("", unlinked.FentaniaId);
		}

		[Fact]
		public async Task Entity_instances_are_listed_and_updated()
		{
			var api = await ConnectAsync();
			var instance = (await api.EntityInstances.GetEntityInstancesAsync()).EntityInstances.Single(e => e.Id == "dock_1");
			instance.Name = "Dock one";
			var updated = NextEvent(api.EntityInstances.EventStream);

			await api.EntityInstances.UpdateEntityInstanceAsync(new UpdateEntityInstanceRequest { EntityInstance = instance });

			Assert.Equal(instance, (await updated).EntityInstance);
		}

		[Fact]
		public async Task Vehicles_are_listed_updated_released_and_stopped()
		{
			var api = await ConnectAsync();
			var lowpad = (await api.Lowpads.GetLowpadsAsync()).Lowpads.Single(l => l.Id == "lowpad-1");
			lowpad.Name = "Lowpad one";
			Assert.Equal("Lowpad one", (await api.Lowpads.UpdateFentaniaAsync(new UpdateFentaniaRequest { Fentania = lowpad })).Name);

			Assert.False((await api.Lowpads.CancelWaitingAsync(new CancelWaitingRequest { FentaniaId = "lowpad-1" })).IsWaiting);
			// Updating the vehicle and cancelling its wait also publish vehicle events, so the
			// filter waits for the one marked as stopped.
			var stopped = NextEvent(api.Lowpads.EventStream, e => e.Fentania.IsEmergencyStopped);
			await api.Lowpads.EmergencyStopAsync(new EmergencyStopRequest { FentaniaId = "lowpad-1" });

			var @event = await stopped;
			// The name set by the earlier update is still there. This shows the stop was applied
			// to the stored, updated record.
			Assert.Equal("Lowpad one", @event.Fentania.Name);
		}

		[Fact]
		public async Task Payloads_are_created_listed_updated_and_deleted()
		{
			var api = await ConnectAsync();
			var payload = await api.Payloads.CreatePayloadAsync(new CreatePayloadRequest { Name = "Pallet 7", PayloadTypeId = "pallet" });
			Assert.Equal([payload], (await api.Payloads.GetPayloadsAsync()).Payloads);

			payload.Name = "Pallet 8";
			await api.Payloads.UpdatePayloadAsync(new UpdatePayloadRequest { Payload = payload });
			// A deletion is published with state Canceled, while the payload's earlier events say
			// Active.
			var deleted = NextEvent(api.Payloads.EventStream, e => e.State == ObjectStateProto.Canceled);
			await api.Payloads.DeletePayloadAsync(new DeletePayloadRequest { Id = payload.Id });

			// The deletion event carries the payload as last saved, with the name "Pallet 8".
			Assert.Equal(new PayloadEvent { Payload = payload, State = ObjectStateProto.Canceled }, await deleted);
			Assert.Empty((await api.Payloads.GetPayloadsAsync()).Payloads);
		}

		[Fact]
		public async Task Types_and_waypoint_connections_are_listed()
		{
			var api = await ConnectAsync();

			Assert.Equal("lowpad-xl", (await api.FentaniaTypes.GetFentaniaTypesAsync(new GetFentaniaTypesRequest())).FentaniaTypes.Single().Id);
			Assert.Equal(["pallet", "rack"], (await api.PayloadTypes.GetPayloadTypesAsync(new GetPayloadTypesRequest())).PayloadTypes.Select(t => t.Id));
			Assert.Equal("wp-2", (await api.WaypointConnections.GetWaypointConnectionsAsync(new GetWaypointConnectionsRequest())).WaypointConnections[0].ToWaypointId);
		}

		[Fact]
		public async Task The_world_stream_starts_with_the_current_world()
		{
			Task<WorldEvent> world = null;
			// The world stream sends the current world as soon as it opens, and streams start
			// right after OnConnected. Subscribing in that handler, on the sender's new client, is
			// what keeps the first event from being missed.
			await ConnectAsync((sender, _) => world = NextEvent(((ISupervisorCustomerApi)sender).Worlds.EventStream));

			Assert.Equal("warehouse", (await world).World.Id);
		}
	}
}
