/*
 * Describes the alert client: a pushed stream of alert events alongside unary gRPC calls that
 * list, create and update alerts.
 */
using Grpc.Core;
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Clients;
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Interfaces;
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Streams;
using Fentania.Supervisor.CustomerApi.Protos.V3;

namespace Fentania.Supervisor.Customerapi.Connector.NetStandard.Interfaces
{
    public interface IAlertControllerClient : IControllerClient
    {
        GrpcReceiveStream<AlertEvent> EventStream { get; }
        /// <summary>
        /// Returns the gRPC call object, which callers can await directly or use to read headers
        /// and status.
        /// </summary>
        AsyncUnaryCall<GetAlertsResponse> GetAlertsAsync(GetAlertsRequest request);
        AsyncUnaryCall<AlertProto> CreateAlertAsync(CreateAlertRequest request);
        AsyncUnaryCall<AlertProto> UpdateAlertAsync(UpdateAlertRequest request);
    }
}
