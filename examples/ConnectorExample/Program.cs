// Connects to a Supervisor, lists its vehicles, creates a payload, emergency-stops the first
// vehicle and prints each vehicle and payload event seen meanwhile.
// Usage: dotnet run --project examples/ConnectorExample -- <url> <username> <password>
using Fentania.Supervisor.CustomerApi.Connector.NetStandard;
using Fentania.Supervisor.CustomerApi.Protos.V3;

var api = SupervisorCustomerApiFactory.Create();

// The clients are made anew on each connection, so subscribe once it is up.
api.OnConnected += (_, _) =>
{
	api.Lowpads.EventStream.EventReceived += (_, e) =>
	{
		Console.WriteLine($"Vehicle event ({e.State}): {e.Fentania}");
		return Task.CompletedTask;
	};
	api.Payloads.EventStream.EventReceived += (_, e) =>
	{
		Console.WriteLine($"Payload event ({e.State}): {e.Payload}");
		return Task.CompletedTask;
	};
};

api.Connect(args[0], args[1], args[2]);

var lowpads = (await api.Lowpads.GetLowpadsAsync()).Lowpads;

foreach (var lowpad in lowpads)
{
	Console.WriteLine($"Vehicle: {lowpad}");
}

var payload = await api.Payloads.CreatePayloadAsync(new CreatePayloadRequest { Name = "Pallet 42", PayloadTypeId = "pallet" });
Console.WriteLine($"Created payload: {payload}");

var stopped = await api.Lowpads.EmergencyStopAsync(new EmergencyStopRequest { FentaniaId = lowpads[0].Id });
Console.WriteLine($"Emergency-stopped: {stopped}");

// Give the last events time to arrive before leaving.
await Task.Delay(1000);
await api.DisconnectAsync();
