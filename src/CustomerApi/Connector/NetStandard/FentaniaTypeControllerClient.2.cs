/*
 * Adds a one-argument GetFentaniaTypesAsync to the generated Fentania type client on the given
 * channel, sending no headers, deadline or cancellation token; unlike the clients with event
 * streams it has no stream to start.
 */
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Interfaces;
using Fentania.Supervisor.CustomerApi.Protos.V3;
using Grpc.Net.Client;

namespace Fentania.Supervisor.Customerapi.Connector.NetStandard
{
    internal class FentaniaTypeControllerClient : FentaniaTypeController.FentaniaTypeControllerClient, IFentaniaTypeControllerClient
    {
        public FentaniaTypeControllerClient(GrpcChannel channel) : base(channel) { }
        
        public Grpc.Core.AsyncUnaryCall<GetFentaniaTypesResponse> GetFentaniaTypesAsync(GetFentaniaTypesRequest request)
        {
            return GetFentaniaTypesAsync(request, headers: null, deadline: null, cancellationToken: default);
        }
    }
}
