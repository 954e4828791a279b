// Stand-in for the Supervisor server, which is not part of this project: the records of one kind,
// kept in memory, and the event streams of the clients that listen to their changes.
using Fentania.Shared.Protos.V1;
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Streams;
using Google.Protobuf;
using Grpc.Core;

namespace SupervisorServer
{
	public sealed class Table<TRecord, TEvent>
		where TRecord : class, IMessage<TRecord>
		where TEvent : class, IBufferMessage
	{
		private readonly Dictionary<string, TRecord> _records = new();
		private readonly List<GrpcSendStream<TEvent>> _streams = new();
		private readonly Func<TRecord, string> _id;
		private readonly Func<TRecord, ObjectStateProto, TEvent> _event;
		private readonly Func<TRecord, ObjectStateProto> _state;

		/// <param name="state">The record's own state, where it has one; else its events say Active.</param>
		public Table(Func<TRecord, string> id, Func<TRecord, ObjectStateProto, TEvent> @event, Func<TRecord, ObjectStateProto> state = null, IEnumerable<TRecord> records = null)
		{
			_id = id;
			_event = @event;
			_state = state ?? (_ => ObjectStateProto.Active);

			foreach (var record in records ?? [])
			{
				_records[id(record)] = record;
			}
		}

		public int Listeners
		{
			get { lock (_streams) return _streams.Count; }
		}

		public List<TRecord> All()
		{
			lock (_records) return _records.Values.Select(record => record.Clone()).ToList();
		}

		public TRecord Find(string id)
		{
			lock (_records)
			{
				return _records.TryGetValue(id, out var record) ? record.Clone() : throw new RpcException(new Status(StatusCode.NotFound, $"No record with id '{id}'."));
			}
		}

		/// <summary>
		/// Adds the record, or replaces the one with its id, and publishes the change.
		/// </summary>
		public async Task<TRecord> Save(TRecord record)
		{
			lock (_records) _records[_id(record)] = record.Clone();
			await Publish(record, _state(record));
			return record;
		}

		public Task<TRecord> Replace(TRecord record)
		{
			Find(_id(record));
			return Save(record);
		}

		public async Task<TRecord> Remove(string id)
		{
			TRecord record;

			lock (_records)
			{
				record = Find(id);
				_records.Remove(id);
			}

			await Publish(record, ObjectStateProto.Canceled);
			return record;
		}

		/// <summary>
		/// Serves one open stream call until its client leaves; with sendCurrent, the stored records
		/// go out first.
		/// </summary>
		public async Task Listen(IServerStreamWriter<TEvent> writer, ServerCallContext context, bool sendCurrent = false)
		{
			var stream = new GrpcSendStream<TEvent>();

			foreach (var record in sendCurrent ? All() : [])
			{
				await stream.SendEventAsync(_event(record, _state(record)));
			}

			lock (_streams) _streams.Add(stream);

			try
			{
				await stream.HandleClientEventStreamRequestAsync(writer, context);
			}
			finally
			{
				lock (_streams) _streams.Remove(stream);
				stream.Stop();
			}
		}

		private async Task Publish(TRecord record, ObjectStateProto state)
		{
			GrpcSendStream<TEvent>[] streams;
			lock (_streams) streams = _streams.ToArray();

			foreach (var stream in streams)
			{
				await stream.SendEventAsync(_event(record.Clone(), state));
			}
		}
	}
}
