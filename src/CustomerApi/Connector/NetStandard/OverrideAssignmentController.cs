/*
 * Wraps an AssignmentControllerClient so that a trailing "_r" is removed from the target ids of
 * incoming assignment events before subscribers see them. EventStreams holds the inner client's
 * stream, while the EventStream exposed here is a separate GrpcReceiveStream fed by
 * OnAssignmentUpdate. The four unary calls are forwarded unchanged to the inner client, so its
 * suffix tagging on creation and its null handling for queries still apply.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Grpc.Core;
using Grpc.Net.Client;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Interfaces;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Streams;
using Fentania.Supervisor.CustomerApi.Protos.V3;

namespace Fentania.Supervisor.CustomerApi.Connector.NetStandard
{
	public class OverrideAssignmentController : IAssignmentControllerClient
	{
		private readonly IAssignmentControllerClient _originalAssignmentController;

		public OverrideAssignmentController(GrpcChannel channel)
		{
			_originalAssignmentController = new AssignmentControllerClient(channel);
			// EventStreams is the inner client's list and holds the inner stream, not the
			// EventStream created on the next line.
			EventStreams = _originalAssignmentController.EventStreams;
			EventStream = new GrpcReceiveStream<AssignmentEvent>();
			// Each event on the inner stream goes to OnAssignmentUpdate, which raises it again on
			// the outer EventStream.
			_originalAssignmentController.EventStream.EventReceived +=
				OnAssignmentUpdate;
		}

		private Task OnAssignmentUpdate(object sender, AssignmentEvent assignmentEvent)
		{
			// Any id ending in "_r" loses its last two characters, whether or not
			// CreateAssignmentAsync added them, so "stor_exc_4_r" becomes "stor_exc_4" and
			// "dock_r" becomes "dock".
			if(assignmentEvent.Assignment.TargetEntityId.EndsWith("_r"))
			{
				var targetEntityId = assignmentEvent.Assignment.TargetEntityId;
				// The assignment is edited in place rather than copied, so other handlers of the
				// inner stream that run after this one see the shortened id.
				assignmentEvent.Assignment.TargetEntityId = targetEntityId.Substring(0, targetEntityId.Length - 2);
			}

			EventStream.Invoke(assignmentEvent);
			return Task.CompletedTask;
		}

		public List<GrpcStreamBase> EventStreams { get; }
		public GrpcReceiveStream<AssignmentEvent> EventStream { get; }

		public AsyncUnaryCall<AssignmentProto> CreateAssignmentAsync(CreateAssignmentRequest request)
		{
			return _originalAssignmentController.CreateAssignmentAsync(request);
		}

		public AsyncUnaryCall<GetAssignmentsResponse> GetAssignmentsAsync(GetAssignmentsRequest request = null)
		{
			return _originalAssignmentController.GetAssignmentsAsync(request);
		}

		public AsyncUnaryCall<AssignmentProto> UpdateAssignmentAsync(UpdateAssignmentRequest request)
		{
			return _originalAssignmentController.UpdateAssignmentAsync(request);
		}

		public AsyncUnaryCall<AssignmentProto> UnlinkFentaniaFromAssignmentAsync(UnlinkFentaniaRequest request)
		{
			return _originalAssignmentController.UnlinkFentaniaFromAssignmentAsync(request);
		}
	}
}
