/*
 * Declares a single unary query for payload types; unlike the payload client, it does not extend
 * IControllerClient.
 */
using Grpc.Core;
using Fentania.Supervisor.CustomerApi.Protos.V3;

namespace Fentania.Supervisor.CustomerApi.Connector.NetStandard.Interfaces
{
    public interface IPayloadTypeControllerClient
    {
        AsyncUnaryCall<GetPayloadTypesResponse> GetPayloadTypesAsync(GetPayloadTypesRequest request);
    }
}
