/*
 * Gives one-argument forms of the lowpad query and of the update, cancel-waiting and
 * emergency-stop calls of the Fentania gRPC service, plus a Fentania event stream, all on the
 * channel passed in. Every wrapper forwards to the generated overload with no headers, no deadline
 * and no cancellation token.
 */
using System.Collections.Generic;
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Clients;
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Interfaces;
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Streams;
using Fentania.Supervisor.CustomerApi.Protos.V3;
using Grpc.Net.Client;

namespace Fentania.Supervisor.Customerapi.Connector.NetStandard
{
    internal sealed class FentaniaControllerClient : FentaniaController.FentaniaControllerClient, IFentaniaControllerClient, IControllerClient
    {
        public FentaniaControllerClient(GrpcChannel grpcChannel) 
            : base(grpcChannel)
        {
            // The event stream is created here but opens no server call until Start.
            EventStream = new GrpcReceiveStream<FentaniaEvent>(FentaniaEventStream);
            EventStreams = new List<GrpcStreamBase> { EventStream };
        } 

        public GrpcReceiveStream<FentaniaEvent> EventStream { get; }
        public List<GrpcStreamBase> EventStreams { get; }
        
        public Grpc.Core.AsyncUnaryCall<GetLowpadsResponse> GetLowpadsAsync(GetLowpadsRequest request = null)
        {
            // A missing request becomes an empty GetLowpadsRequest, so callers may fetch with no
            // argument.
            request ??= new GetLowpadsRequest();
            return GetLowpadsAsync(request, headers: null, deadline: null, cancellationToken: default);
        }
        public Grpc.Core.AsyncUnaryCall<FentaniaProto> UpdateFentaniaAsync(UpdateFentaniaRequest request)
        {
            return UpdateFentaniaAsync(request, headers: null, deadline: null, cancellationToken: default);
        }
        public Grpc.Core.AsyncUnaryCall<FentaniaProto> CancelWaitingAsync(CancelWaitingRequest request)
        {
            return CancelWaitingAsync(request, headers: null, deadline: null, cancellationToken: default);
        }
        public Grpc.Core.AsyncUnaryCall<FentaniaProto> EmergencyStopAsync(EmergencyStopRequest request)
        {
            // As in the other wrappers no deadline is set, so the emergency stop call waits for
            // the server's reply without a client-side time limit.
            return EmergencyStopAsync(request, headers: null, deadline: null, cancellationToken: default);
        }
    }
}
