/*
 * Extends the generated payload type client with a one-argument GetPayloadTypesAsync on the
 * channel passed in, forwarding with no headers, deadline or cancellation token; it holds no event
 * stream.
 */
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Interfaces;
using Fentania.Supervisor.CustomerApi.Protos.V3;
using Grpc.Net.Client;

namespace Fentania.Supervisor.Customerapi.Connector.NetStandard
{
    internal class PayloadTypeControllerClient : PayloadTypeController.PayloadTypeControllerClient, IPayloadTypeControllerClient
    {
        public PayloadTypeControllerClient(GrpcChannel channel) : base(channel) { }
        
        public Grpc.Core.AsyncUnaryCall<GetPayloadTypesResponse> GetPayloadTypesAsync(GetPayloadTypesRequest request)
        {
            return GetPayloadTypesAsync(request, headers: null, deadline: null, cancellationToken: default);
        }
    }
}
