/*
 * Exposes the generated gRPC Fentania-type client through IFentaniaTypeControllerClient. It has no
 * event stream, and GetFentaniaTypesAsync sends the caller's request to the base stub as given,
 * without replacing null.
 */
using Grpc.Core;
using Grpc.Net.Client;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Interfaces;
using Fentania.Supervisor.CustomerApi.Protos.V3;

namespace Fentania.Supervisor.CustomerApi.Connector.NetStandard
{
	class FentaniaTypeControllerClient : FentaniaTypeController.FentaniaTypeControllerClient, IFentaniaTypeControllerClient
	{
		public FentaniaTypeControllerClient(GrpcChannel channel) : base(channel)
		{
		}

		public AsyncUnaryCall<GetFentaniaTypesResponse> GetFentaniaTypesAsync(GetFentaniaTypesRequest request)
		{
			return base.GetFentaniaTypesAsync(request);
		}
	}
}
