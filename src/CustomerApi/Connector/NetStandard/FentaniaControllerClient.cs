/*
 * Adapts the generated gRPC client for the Fentania controller to IFentaniaControllerClient.
 * GetLowpadsAsync fills in an empty request when given null. UpdateFentaniaAsync,
 * CancelWaitingAsync and EmergencyStopAsync pass their request unchanged to the base stub. Events
 * come through one GrpcReceiveStream built from FentaniaEventStream, and EventStreams lists that
 * same instance.
 */
using System.Collections.Generic;
using Grpc.Core;
using Grpc.Net.Client;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Interfaces;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Streams;
using Fentania.Supervisor.CustomerApi.Protos.V3;

namespace Fentania.Supervisor.CustomerApi.Connector.NetStandard
{
	sealed class FentaniaControllerClient : FentaniaController.FentaniaControllerClient, IFentaniaControllerClient
	{
		public GrpcReceiveStream<FentaniaEvent> EventStream { get; }
		public List<GrpcStreamBase> EventStreams { get; }

		public FentaniaControllerClient(GrpcChannel grpcChannel) : base(grpcChannel)
		{
			EventStream = new GrpcReceiveStream<FentaniaEvent>(FentaniaEventStream);
			EventStreams = new List<GrpcStreamBase> { EventStream };
		}

		public AsyncUnaryCall<GetLowpadsResponse> GetLowpadsAsync(GetLowpadsRequest request = null)
		{
			// Calling with no argument sends an empty GetLowpadsRequest instead of handing null to
			// the stub.
			request ??= new GetLowpadsRequest();

			return base.GetLowpadsAsync(request);
		}

		public AsyncUnaryCall<FentaniaProto> UpdateFentaniaAsync(UpdateFentaniaRequest request)
		{
			return base.UpdateFentaniaAsync(request);
		}

		public AsyncUnaryCall<FentaniaProto> CancelWaitingAsync(CancelWaitingRequest request)
		{
			return base.CancelWaitingAsync(request);
		}

		public AsyncUnaryCall<FentaniaProto> EmergencyStopAsync(EmergencyStopRequest request)
		{
			return base.EmergencyStopAsync(request);
		}
	}
}
