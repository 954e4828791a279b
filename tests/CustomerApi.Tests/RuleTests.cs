/*
 * Checks rules of the customer API connector over a live connection. The first test covers how
 * storage exchange targets are renamed when an assignment is created. The other two cover which
 * finished assignments and payloads are sent again on reconnect, and the retry of that replay
 * after a subscriber throws. Replay tests seed data, disconnect, then reconnect with handlers
 * attached in the connect callback.
 */
using System.Collections.Concurrent;
using Fentania.Shared.Protos.V1;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Interfaces;
using Fentania.Supervisor.CustomerApi.Protos.V3;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Xunit;

namespace CustomerApi.Tests
{
	public class RuleTests : StandInTest
	{
		[Fact]
		public async Task Storage_exchange_targets_get_the_suffix_only_under_the_unknown_action_type_and_lose_it_in_events()
		{
			var api = await ConnectAsync();
			var created = NextEvent(api.Assignments.EventStream);

			// With no action type set, target stor_exc_4 comes back as stor_exc_4_r, yet the
			// created event still carries stor_exc_4.
			Assert.Equal("stor_exc_4_r", (await api.Assignments.CreateAssignmentAsync(new CreateAssignmentRequest { TargetEntityId = "stor_exc_4" })).TargetEntityId);
			Assert.Equal("stor_exc_4", (await created).Assignment.TargetEntityId);
			// Action type 1, a storage target without exc, or a dock exc target all come back
			// unchanged.
			Assert.Equal("stor_exc_4", (await api.Assignments.CreateAssignmentAsync(new CreateAssignmentRequest { ActionType = (CreateAssignmentActionTypeProto)1, TargetEntityId = "stor_exc_4" })).TargetEntityId);
			Assert.Equal("stor_4", (await api.Assignments.CreateAssignmentAsync(new CreateAssignmentRequest { TargetEntityId = "stor_4" })).TargetEntityId);
			Assert.Equal("dock_exc_4", (await api.Assignments.CreateAssignmentAsync(new CreateAssignmentRequest { TargetEntityId = "dock_exc_4" })).TargetEntityId);
		}

		[Fact]
		public async Task Connecting_replays_recent_finished_assignments_with_a_vehicle_as_active_then_all_payloads()
		{
			var setup = await ConnectAsync();

			// Creates an assignment, then overwrites its vehicle id, state and completion time and
			// saves the update.
			async Task<AssignmentProto> Seed(string fentaniaId, ObjectStateProto state, int minutesAgo)
			{
				var assignment = await setup.Assignments.CreateAssignmentAsync(new CreateAssignmentRequest { TargetEntityId = "dock_1" });
				assignment.FentaniaId = fentaniaId;
				assignment.State = state;
				assignment.CompletedTime = Timestamp.FromDateTime(DateTime.UtcNow.AddMinutes(-minutesAgo));
				return await setup.Assignments.UpdateAssignmentAsync(new UpdateAssignmentRequest { Assignment = assignment });
			}

			// Only this seed is expected back; the others are still active, have an empty vehicle
			// id, or failed ten minutes ago.
			var recent = await Seed("lowpad-1", ObjectStateProto.Completed, 1);
			await Seed("lowpad-1", ObjectStateProto.Active, 1);
			await Seed("", ObjectStateProto.Completed, 1);
			await Seed("lowpad-2", ObjectStateProto.Failed, 10);
			var payload = await setup.Payloads.CreatePayloadAsync(new CreatePayloadRequest { Name = "Pallet 1", PayloadTypeId = "pallet" });
			await setup.DisconnectAsync();

			var replayed = new ConcurrentQueue<IMessage>();
			// Handlers are attached inside the connect callback so events replayed during
			// connecting land in the queue.
			await ConnectAsync((sender, _) =>
			{
				var api = (ISupervisorCustomerApi)sender;
				api.Assignments.EventStream.EventReceived += (_, e) =>
				{
					replayed.Enqueue(e);
					return Task.CompletedTask;
				};
				api.Payloads.EventStream.EventReceived += (_, e) =>
				{
					replayed.Enqueue(e);
					return Task.CompletedTask;
				};
			});
			// The payload event is awaited last because payloads are expected after assignments,
			// so the queue is complete here.
			await Until(() => replayed.Any(e => e is PayloadEvent));

			// The completed assignment is replayed with state Active, not Completed, followed by
			// the payload.
			Assert.Equal<IMessage>([new AssignmentEvent { Assignment = recent, State = ObjectStateProto.Active }, new PayloadEvent { Payload = payload, State = ObjectStateProto.Active }], replayed);
		}

		[Fact]
		public async Task A_replay_that_fails_is_tried_again_until_the_payloads_are_replayed()
		{
			var setup = await ConnectAsync();
			var payload = await setup.Payloads.CreatePayloadAsync(new CreatePayloadRequest { Name = "Pallet 1", PayloadTypeId = "pallet" });
			await setup.DisconnectAsync();

			Task<PayloadEvent> replayed = null;
			var failures = 0;
			await ConnectAsync((sender, _) =>
			{
				var stream = ((ISupervisorCustomerApi)sender).Payloads.EventStream;
				// failures++ == 0 makes only the first delivery throw; the test passes only if the
				// payload is delivered again after that.
				stream.EventReceived += (_, _) => failures++ == 0 ? throw new InvalidOperationException("The subscriber fails once.") : Task.CompletedTask;
				replayed = NextEvent(stream);
			});

			Assert.Equal(payload, (await replayed).Payload);
		}
	}
}
