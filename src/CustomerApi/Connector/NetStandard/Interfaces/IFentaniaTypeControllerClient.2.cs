/*
 * Offers a single unary gRPC call that lists Fentania types, with no event stream.
 */
using Grpc.Core;
using Fentania.Supervisor.CustomerApi.Protos.V3;

namespace Fentania.Supervisor.Customerapi.Connector.NetStandard.Interfaces
{
    public interface IFentaniaTypeControllerClient
    {
        AsyncUnaryCall<GetFentaniaTypesResponse> GetFentaniaTypesAsync(GetFentaniaTypesRequest request);
    }
}
