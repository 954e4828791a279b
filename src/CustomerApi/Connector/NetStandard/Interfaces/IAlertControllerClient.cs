/*
 * Declares the alert client: a receive stream of AlertEvent messages plus three unary calls that
 * list, create and update alerts, where create and update each return an AlertProto.
 */
using Grpc.Core;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Clients;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Streams;
using Fentania.Supervisor.CustomerApi.Protos.V3;

namespace Fentania.Supervisor.CustomerApi.Connector.NetStandard.Interfaces
{
    public interface IAlertControllerClient : IControllerClient
    {
        GrpcReceiveStream<AlertEvent> EventStream { get; }

        AsyncUnaryCall<GetAlertsResponse> GetAlertsAsync(GetAlertsRequest request);
        AsyncUnaryCall<AlertProto> CreateAlertAsync(CreateAlertRequest request);
        AsyncUnaryCall<AlertProto> UpdateAlertAsync(UpdateAlertRequest request);
    }
}
