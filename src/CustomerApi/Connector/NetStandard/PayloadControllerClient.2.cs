/*
 * Wraps the payload gRPC service with one-argument create, query, update and delete calls and a
 * payload event stream on the channel given at construction. The unary wrappers pass no headers,
 * deadline or cancellation token, and the stream stays closed until Start opens its
 * server-streaming call.
 */
using System.Collections.Generic;
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Clients;
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Interfaces;
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Streams;
using Fentania.Supervisor.CustomerApi.Protos.V3;
using Grpc.Net.Client;

namespace Fentania.Supervisor.Customerapi.Connector.NetStandard
{
    internal sealed class PayloadControllerClient : PayloadController.PayloadControllerClient, IPayloadControllerClient, IControllerClient
    {
        public PayloadControllerClient(GrpcChannel grpcChannel) 
            : base(grpcChannel)
        {
            EventStream = new GrpcReceiveStream<PayloadEvent>(PayloadEventStream);
            // EventStreams holds only EventStream, typed as GrpcStreamBase so the list carries no
            // event type.
            EventStreams = new List<GrpcStreamBase> { EventStream };
        }
        
        public GrpcReceiveStream<PayloadEvent> EventStream { get; }
        public List<GrpcStreamBase> EventStreams { get; }
        
        public Grpc.Core.AsyncUnaryCall<PayloadProto> CreatePayloadAsync(CreatePayloadRequest request)
        {
            return CreatePayloadAsync(request, headers: null, deadline: null, cancellationToken: default);
        }
        public Grpc.Core.AsyncUnaryCall<GetPayloadsResponse> GetPayloadsAsync(GetPayloadsRequest request = null)
        {
            // A null or omitted request is swapped for an empty GetPayloadsRequest before the
            // call.
            request ??= new GetPayloadsRequest();
            return GetPayloadsAsync(request, headers: null, deadline: null, cancellationToken: default);
        }
        public Grpc.Core.AsyncUnaryCall<PayloadProto> UpdatePayloadAsync(UpdatePayloadRequest request)
        {
            return UpdatePayloadAsync(request, headers: null, deadline: null, cancellationToken: default);
        }
        public Grpc.Core.AsyncUnaryCall<PayloadProto> DeletePayloadAsync(DeletePayloadRequest request)
        {
            // The request goes through as given; unlike GetPayloadsAsync, there is no null
            // replacement here.
            return DeletePayloadAsync(request, headers: null, deadline: null, cancellationToken: default);
        }
    }
}
