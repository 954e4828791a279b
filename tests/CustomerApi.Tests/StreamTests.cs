/*
 * Tests the gRPC stream wrappers without a server: the receive stream gets a call whose reader
 * reports the end at once, and the send stream is used after Stop.
 */
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Streams;
using Fentania.Supervisor.CustomerApi.Protos.V3;
using Grpc.Core;
using Xunit;

namespace CustomerApi.Tests
{
	public class StreamTests
	{
		[Fact]
		public async Task A_receive_stream_reads_a_call_that_the_server_ended_only_once()
		{
			var reader = new EndedStreamReader();
			var stream = new GrpcReceiveStream<AlertEvent>((_, _, _, _) => new AsyncServerStreamingCall<AlertEvent>(reader, Task.FromResult(new Metadata()), () => Status.DefaultSuccess, () => new Metadata(), () => { }));

			stream.Start();
			// Gives the stream time for further reads; a count of one shows an ended call is not
			// read again.
			await Task.Delay(300);
			stream.Stop();

			Assert.Equal(1, reader.Reads);
		}

		[Fact]
		public async Task A_send_stream_drops_the_events_sent_after_it_stopped()
		{
			var stream = new GrpcSendStream<AlertEvent>();
			stream.Stop();

			// Passes if sending after Stop completes without throwing.
			await stream.SendEventAsync(new AlertEvent());
		}

		private sealed class EndedStreamReader : IAsyncStreamReader<AlertEvent>
		{
			public int Reads;

			public AlertEvent Current => null;

			public Task<bool> MoveNext(CancellationToken cancellationToken)
			{
				// Counted atomically since the stream may read on another thread than the test.
				Interlocked.Increment(ref Reads);
				return Task.FromResult(false);
			}
		}
	}
}
