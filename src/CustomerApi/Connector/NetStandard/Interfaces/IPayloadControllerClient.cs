/*
 * Declares the payload client: a receive stream of PayloadEvent messages and four unary calls that
 * create, query, update and delete payloads.
 */
using Grpc.Core;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Clients;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Streams;
using Fentania.Supervisor.CustomerApi.Protos.V3;

namespace Fentania.Supervisor.CustomerApi.Connector.NetStandard.Interfaces
{
    public interface IPayloadControllerClient : IControllerClient
    {
        GrpcReceiveStream<PayloadEvent> EventStream { get; }

        #region Simple Methods
        AsyncUnaryCall<PayloadProto> CreatePayloadAsync(CreatePayloadRequest request);
        AsyncUnaryCall<GetPayloadsResponse> GetPayloadsAsync(GetPayloadsRequest request = null);
        AsyncUnaryCall<PayloadProto> UpdatePayloadAsync(UpdatePayloadRequest request);
        /// <summary>
        /// Delete returns a PayloadProto, the same reply type as create and update.
        /// </summary>
        AsyncUnaryCall<PayloadProto> DeletePayloadAsync(DeletePayloadRequest request);
        #endregion
    }
}
