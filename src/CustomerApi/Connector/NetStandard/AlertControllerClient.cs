/*
 * Wraps the generated gRPC alert client so that it implements IAlertControllerClient. The three
 * unary calls hand their request straight to the base stub. Alert events are read from one
 * GrpcReceiveStream, which is built around the stub's AlertEventStream method.
 */
using System.Collections.Generic;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Grpc.Net.Client;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Interfaces;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Streams;
using Fentania.Supervisor.CustomerApi.Protos.V3;
using Microsoft.Extensions.Logging;

namespace Fentania.Supervisor.CustomerApi.Connector.NetStandard
{
	sealed class AlertControllerClient : AlertController.AlertControllerClient, IAlertControllerClient
	{
		public GrpcReceiveStream<AlertEvent> EventStream { get; }
		/// <summary>
		/// Holds the same instance as EventStream, as its single entry.
		/// </summary>
		public List<GrpcStreamBase> EventStreams { get; }

		public AlertControllerClient(GrpcChannel grpcChannel) : base(
			grpcChannel)
		{
			// AlertEventStream is passed as a method group, so it is not called here and no server
			// call starts in the constructor.
			EventStream = new GrpcReceiveStream<AlertEvent>(AlertEventStream);
			EventStreams = new List<GrpcStreamBase> {EventStream};
		}

		public AsyncUnaryCall<GetAlertsResponse> GetAlertsAsync(GetAlertsRequest request)
		{
			return base.GetAlertsAsync(request);
		}

		public AsyncUnaryCall<AlertProto> CreateAlertAsync(CreateAlertRequest request)
		{
			return base.CreateAlertAsync(request);
		}

		public AsyncUnaryCall<AlertProto> UpdateAlertAsync(UpdateAlertRequest request)
		{
			return base.UpdateAlertAsync(request);
		}
	}
}
