/*
 * Wraps the generated gRPC assignment client for IAssignmentControllerClient and exposes its
 * AssignmentEventStream through one GrpcReceiveStream, which is also the sole entry of
 * EventStreams. Most calls go straight to the base stub. GetAssignmentsAsync replaces a null
 * request with an empty one, and CreateAssignmentAsync appends "_r" to some target ids before
 * sending. OverrideAssignmentController wraps this class and strips that suffix again from
 * incoming assignment events.
 */
using System.Collections.Generic;
using Grpc.Core;
using Grpc.Net.Client;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Interfaces;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Streams;
using Fentania.Supervisor.CustomerApi.Protos.V3;

namespace Fentania.Supervisor.CustomerApi.Connector.NetStandard
{
	sealed class AssignmentControllerClient : AssignmentController.AssignmentControllerClient, IAssignmentControllerClient
	{
		public GrpcReceiveStream<AssignmentEvent> EventStream { get; }
		public List<GrpcStreamBase> EventStreams { get; }

		public AssignmentControllerClient(GrpcChannel grpcChannel) : base(
			grpcChannel)
		{
			EventStream = new GrpcReceiveStream<AssignmentEvent>(AssignmentEventStream);
			EventStreams = new List<GrpcStreamBase> { EventStream };
		}

		public AsyncUnaryCall<AssignmentProto> CreateAssignmentAsync(CreateAssignmentRequest request)
		{
			// Only requests whose ActionType is UnknownActionType are tagged; with any other
			// action type, "stor_exc_4" is sent unchanged.
			if(request.ActionType == CreateAssignmentActionTypeProto.UnknownActionType)
			{
				// Tags ids that start with "stor" and contain "_exc_", e.g. "stor_exc_4" becomes
				// "stor_exc_4_r", on a copy, so the caller's request can be sent again unchanged.
				if(request.TargetEntityId.StartsWith("stor") && request.TargetEntityId.Contains("_exc_"))
				{
					request = request.Clone();
					request.TargetEntityId += "_r";
				}
			}

			return base.CreateAssignmentAsync(request);
		}

		public AsyncUnaryCall<GetAssignmentsResponse> GetAssignmentsAsync(GetAssignmentsRequest request = null)
		{
			// The default parameter value is null, so calling GetAssignmentsAsync() with no
			// argument sends an empty GetAssignmentsRequest rather than passing null to the stub.
			request ??= new GetAssignmentsRequest();
			return base.GetAssignmentsAsync(request);
		}

		public  AsyncUnaryCall<AssignmentProto> UpdateAssignmentAsync(UpdateAssignmentRequest request)
		{
			return base.UpdateAssignmentAsync(request);
		}

		public AsyncUnaryCall<AssignmentProto> UnlinkFentaniaFromAssignmentAsync(UnlinkFentaniaRequest request)
		{
			return base.UnlinkFentaniaFromAssignmentAsync(request);
		}
	}
}
