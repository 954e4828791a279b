/*
 * Exposes the assignment gRPC service through one-argument unary calls and a single assignment
 * event stream, all on the channel passed to the constructor. The event stream only wraps the
 * server-streaming method, and callers open it with Start and end it with Stop. The unary wrappers
 * send no headers, no deadline and no cancellation token.
 */
using System.Collections.Generic;
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Clients;
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Interfaces;
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Streams;
using Fentania.Supervisor.CustomerApi.Protos.V3;
using Grpc.Net.Client;

namespace Fentania.Supervisor.Customerapi.Connector.NetStandard
{
    internal sealed class AssignmentControllerClient : AssignmentController.AssignmentControllerClient, IAssignmentControllerClient, IControllerClient
    {
        public AssignmentControllerClient(GrpcChannel grpcChannel) 
            : base(grpcChannel)
        {
            EventStream = new GrpcReceiveStream<AssignmentEvent>(AssignmentEventStream);
            // EventStreams holds the same instance as EventStream, so starting or stopping through
            // the list acts on that one stream.
            EventStreams = new List<GrpcStreamBase> { EventStream };
        }
        
        public GrpcReceiveStream<AssignmentEvent> EventStream { get; }
        public List<GrpcStreamBase> EventStreams { get; }

        public Grpc.Core.AsyncUnaryCall<AssignmentProto> CreateAssignmentAsync(CreateAssignmentRequest request)
        {
            return CreateAssignmentAsync(request, headers: null, deadline: null, cancellationToken: default);
        }
        public Grpc.Core.AsyncUnaryCall<GetAssignmentsResponse> GetAssignmentsAsync(GetAssignmentsRequest request = null)
        {
            // A null or omitted request becomes an empty GetAssignmentsRequest, so
            // GetAssignmentsAsync() with no argument sends a message with every field at its
            // default.
            request ??= new GetAssignmentsRequest();
            return GetAssignmentsAsync(request, headers: null, deadline: null, cancellationToken: default);
        }

        public Grpc.Core.AsyncUnaryCall<AssignmentProto> UpdateAssignmentAsync(UpdateAssignmentRequest request)
        {
            return UpdateAssignmentAsync(request, headers: null, deadline: null, cancellationToken: default);
        }
        public Grpc.Core.AsyncUnaryCall<AssignmentProto> UnlinkFentaniaFromAssignmentAsync(UnlinkFentaniaRequest request)
        {
            return UnlinkFentaniaFromAssignmentAsync(request, headers: null, deadline: null, cancellationToken: default);
        }
    }
}
