/*
 * Describes the assignment client: a stream of assignment events plus unary gRPC calls to create,
 * list and update assignments and to unlink a Fentania from one.
 */
using Grpc.Core;
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Clients;
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Interfaces;
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Streams;
using Fentania.Supervisor.CustomerApi.Protos.V3;

namespace Fentania.Supervisor.Customerapi.Connector.NetStandard.Interfaces
{
    public interface IAssignmentControllerClient : IControllerClient
    {
        GrpcReceiveStream<AssignmentEvent> EventStream { get; }
        AsyncUnaryCall<AssignmentProto> CreateAssignmentAsync(CreateAssignmentRequest request);
        /// <summary>
        /// Omitting the request passes null, the default for a reference type; the implementation
        /// decides how null is handled.
        /// </summary>
        AsyncUnaryCall<GetAssignmentsResponse> GetAssignmentsAsync(GetAssignmentsRequest request = default);
        AsyncUnaryCall<AssignmentProto> UpdateAssignmentAsync(UpdateAssignmentRequest request);
        AsyncUnaryCall<AssignmentProto> UnlinkFentaniaFromAssignmentAsync(UnlinkFentaniaRequest request);
    }
}
