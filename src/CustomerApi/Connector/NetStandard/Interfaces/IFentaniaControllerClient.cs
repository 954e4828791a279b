/*
 * Declares this controller client: a receive stream of FentaniaEvent messages, a query that
 * returns GetLowpadsResponse, and three unary calls (update, cancel waiting, emergency stop) that
 * each return a FentaniaProto.
 */
using Grpc.Core;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Clients;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Streams;
using Fentania.Supervisor.CustomerApi.Protos.V3;

namespace Fentania.Supervisor.CustomerApi.Connector.NetStandard.Interfaces
{
    public interface IFentaniaControllerClient : IControllerClient
    {
        GrpcReceiveStream<FentaniaEvent> EventStream { get; }

        #region Simple methods
        /// <summary>
        /// As with the other query methods, the request defaults to null and may be omitted.
        /// </summary>
        AsyncUnaryCall<GetLowpadsResponse> GetLowpadsAsync(GetLowpadsRequest request = null);
        AsyncUnaryCall<FentaniaProto> UpdateFentaniaAsync(UpdateFentaniaRequest request);
        AsyncUnaryCall<FentaniaProto> CancelWaitingAsync(CancelWaitingRequest request);
        AsyncUnaryCall<FentaniaProto> EmergencyStopAsync(EmergencyStopRequest request);
        #endregion
    }
}
