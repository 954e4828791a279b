/*
 * Adapts the generated gRPC entity-instance client to IEntityInstanceControllerClient. Updates
 * pass straight through, and a null query becomes an empty GetEntityInstancesRequest. The
 * EntityInstanceEventStream method is handed to one GrpcReceiveStream, which is also the only
 * entry of EventStreams.
 */
using System.Collections.Generic;
using Grpc.Core;
using Grpc.Net.Client;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Interfaces;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Streams;
using Fentania.Supervisor.CustomerApi.Protos.V3;

namespace Fentania.Supervisor.CustomerApi.Connector.NetStandard
{
	sealed class EntityInstanceControllerClient : EntityInstanceController.EntityInstanceControllerClient, IEntityInstanceControllerClient
	{
		public GrpcReceiveStream<EntityInstanceEvent> EventStream { get; }
		public List<GrpcStreamBase> EventStreams { get; }

		public EntityInstanceControllerClient(GrpcChannel grpcChannel) : base(
			grpcChannel)
		{
			EventStream = new GrpcReceiveStream<EntityInstanceEvent>(EntityInstanceEventStream);
			EventStreams = new List<GrpcStreamBase> { EventStream };
		}

		public AsyncUnaryCall<GetEntityInstancesResponse> GetEntityInstancesAsync(
			GetEntityInstancesRequest request = null)
		{
			// The parameter defaults to null, so GetEntityInstancesAsync() with no argument
			// reaches here and sends a request with no fields set.
			request ??= new GetEntityInstancesRequest();

			return base.GetEntityInstancesAsync(request);
		}

		public AsyncUnaryCall<EntityInstanceProto> UpdateEntityInstanceAsync(UpdateEntityInstanceRequest request)
		{
			return base.UpdateEntityInstanceAsync(request);
		}
	}
}
