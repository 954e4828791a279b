/*
 * Exposes the generated gRPC payload-type client through IPayloadTypeControllerClient. It has no
 * event stream, and GetPayloadTypesAsync passes the caller's request to the base stub unchanged.
 */
using Grpc.Core;
using Grpc.Net.Client;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Interfaces;
using Fentania.Supervisor.CustomerApi.Protos.V3;

namespace Fentania.Supervisor.CustomerApi.Connector.NetStandard
{
	class PayloadTypeControllerClient : PayloadTypeController.PayloadTypeControllerClient, IPayloadTypeControllerClient
	{
		public PayloadTypeControllerClient(GrpcChannel channel) : base(channel)
		{

		}

		public AsyncUnaryCall<GetPayloadTypesResponse> GetPayloadTypesAsync(GetPayloadTypesRequest request)
		{
			return base.GetPayloadTypesAsync(request);
		}
	}
}
