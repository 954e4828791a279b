/*
 * Describes the Fentania client: a stream of Fentania events, a Lowpads listing call, and unary
 * calls that update a Fentania, cancel its waiting or emergency-stop it, each answering with a
 * FentaniaProto.
 */
using Grpc.Core;
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Clients;
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Interfaces;
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Streams;
using Fentania.Supervisor.CustomerApi.Protos.V3;

namespace Fentania.Supervisor.Customerapi.Connector.NetStandard.Interfaces
{
    public interface IFentaniaControllerClient : IControllerClient
    {
        GrpcReceiveStream<FentaniaEvent> EventStream { get; }
        /// <summary>
        /// Omitting the request passes null.
        /// </summary>
        AsyncUnaryCall<GetLowpadsResponse> GetLowpadsAsync(GetLowpadsRequest request = default);
        AsyncUnaryCall<FentaniaProto> UpdateFentaniaAsync(UpdateFentaniaRequest request);
        AsyncUnaryCall<FentaniaProto> CancelWaitingAsync(CancelWaitingRequest request);
        AsyncUnaryCall<FentaniaProto> EmergencyStopAsync(EmergencyStopRequest request);
    }
}
