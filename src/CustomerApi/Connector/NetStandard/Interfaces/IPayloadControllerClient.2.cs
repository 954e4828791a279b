/*
 * Describes the payload client: a stream of payload events plus unary gRPC calls to create, list,
 * update and delete payloads.
 */
using Grpc.Core;
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Clients;
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Interfaces;
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Streams;
using Fentania.Supervisor.CustomerApi.Protos.V3;

namespace Fentania.Supervisor.Customerapi.Connector.NetStandard.Interfaces
{
    public interface IPayloadControllerClient : IControllerClient
    {
        GrpcReceiveStream<PayloadEvent> EventStream { get; }
        AsyncUnaryCall<PayloadProto> CreatePayloadAsync(CreatePayloadRequest request);
        /// <summary>
        /// Omitting the request passes null, the default for a reference type.
        /// </summary>
        AsyncUnaryCall<GetPayloadsResponse> GetPayloadsAsync(GetPayloadsRequest request = default);
        AsyncUnaryCall<PayloadProto> UpdatePayloadAsync(UpdatePayloadRequest request);
        /// <summary>
        /// Deletion also answers with a PayloadProto rather than an empty reply.
        /// </summary>
        AsyncUnaryCall<PayloadProto> DeletePayloadAsync(DeletePayloadRequest request);
    }
}
