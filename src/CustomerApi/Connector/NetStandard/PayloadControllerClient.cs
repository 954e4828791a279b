/*
 * Adapts the generated gRPC payload client to IPayloadControllerClient. Create, update and delete
 * send their request to the base stub unchanged, and GetPayloadsAsync turns a null request into an
 * empty one. Payload events arrive through one GrpcReceiveStream built from PayloadEventStream.
 * SupervisorCustomerApi also invokes that stream to replay the current payloads after connecting.
 */
using System.Collections.Generic;
using Grpc.Core;
using Grpc.Net.Client;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Interfaces;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Streams;
using Fentania.Supervisor.CustomerApi.Protos.V3;

namespace Fentania.Supervisor.CustomerApi.Connector.NetStandard
{
	sealed class PayloadControllerClient : PayloadController.PayloadControllerClient, IPayloadControllerClient
	{
		public GrpcReceiveStream<PayloadEvent> EventStream { get; }
		public List<GrpcStreamBase> EventStreams { get; }

		public PayloadControllerClient(GrpcChannel grpcChannel) : base(grpcChannel)
		{
			EventStream = new GrpcReceiveStream<PayloadEvent>(PayloadEventStream);
			EventStreams = new List<GrpcStreamBase> { EventStream };
		}

		public AsyncUnaryCall<PayloadProto> CreatePayloadAsync(CreatePayloadRequest request)
		{
			return base.CreatePayloadAsync(request);
		}

		public AsyncUnaryCall<GetPayloadsResponse> GetPayloadsAsync(GetPayloadsRequest request = null)
		{
			// A null request, including the default when no argument is given, becomes an empty
			// GetPayloadsRequest before the call.
			request ??= new GetPayloadsRequest();
			return base.GetPayloadsAsync(request);
		}

		public AsyncUnaryCall<PayloadProto> UpdatePayloadAsync(UpdatePayloadRequest request)
		{
			return base.UpdatePayloadAsync(request);
		}

		public AsyncUnaryCall<PayloadProto> DeletePayloadAsync(DeletePayloadRequest request)
		{
			return base.DeletePayloadAsync(request);
		}
	}
}
