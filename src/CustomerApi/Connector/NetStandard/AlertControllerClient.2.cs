/*
 * Wraps the generated alert gRPC client so callers get one-argument fetch, create and update calls
 * and a receive stream for alert events, all bound to the channel given at construction. The
 * constructor wraps the server-streaming alert event method in a GrpcReceiveStream, which opens no
 * call until its Start runs, and lists it in EventStreams.
 */
using System.Collections.Generic;
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Clients;
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Interfaces;
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Streams;
using Fentania.Supervisor.CustomerApi.Protos.V3;
using Grpc.Net.Client;

namespace Fentania.Supervisor.Customerapi.Connector.NetStandard
{
    internal sealed class AlertControllerClient : AlertController.AlertControllerClient, IAlertControllerClient, IControllerClient
    {
        public AlertControllerClient(GrpcChannel grpcChannel) 
            : base(grpcChannel)
        {
            // Passes the method group rather than a call, so each Start that finds the stream idle
            // invokes it anew with its own cancellation token.
            EventStream = new GrpcReceiveStream<AlertEvent>(AlertEventStream);
            EventStreams = new List<GrpcStreamBase> { EventStream };
        }
        
        public GrpcReceiveStream<AlertEvent> EventStream { get; }
        public List<GrpcStreamBase> EventStreams { get; }

        public Grpc.Core.AsyncUnaryCall<GetAlertsResponse> GetAlertsAsync(GetAlertsRequest request)
        {
            return GetAlertsAsync(request, headers: null, deadline: null, cancellationToken: default);
        }
        public Grpc.Core.AsyncUnaryCall<AlertProto> CreateAlertAsync(CreateAlertRequest request)
        {
            return CreateAlertAsync(request, headers: null, deadline: null, cancellationToken: default);
        }
        public Grpc.Core.AsyncUnaryCall<AlertProto> UpdateAlertAsync(UpdateAlertRequest request)
        {
            return UpdateAlertAsync(request, headers: null, deadline: null, cancellationToken: default);
        }
    }
}
