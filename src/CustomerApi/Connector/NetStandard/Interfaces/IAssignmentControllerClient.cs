/*
 * Declares the assignment client, which exposes a receive stream of AssignmentEvent messages and
 * four unary calls that each return a Grpc.Core AsyncUnaryCall, so callers await its response
 * task.
 */
using Grpc.Core;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Clients;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Streams;
using Fentania.Supervisor.CustomerApi.Protos.V3;

namespace Fentania.Supervisor.CustomerApi.Connector.NetStandard.Interfaces
{
    public interface IAssignmentControllerClient : IControllerClient
    {
        GrpcReceiveStream<AssignmentEvent> EventStream { get; }

        #region Simple Methods
        AsyncUnaryCall<AssignmentProto> CreateAssignmentAsync(CreateAssignmentRequest request);
        /// <summary>
        /// The request defaults to null, so callers may omit it; how a null request is sent is left
        /// to the implementation.
        /// </summary>
        AsyncUnaryCall<GetAssignmentsResponse> GetAssignmentsAsync(GetAssignmentsRequest request = null);
        AsyncUnaryCall<AssignmentProto> UpdateAssignmentAsync(UpdateAssignmentRequest request);
        AsyncUnaryCall<AssignmentProto> UnlinkFentaniaFromAssignmentAsync(UnlinkFentaniaRequest request);

        #endregion
    }
}
