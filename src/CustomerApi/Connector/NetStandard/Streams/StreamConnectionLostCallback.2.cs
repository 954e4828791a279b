/*
 * Callback signature notified with the sender when a stream loses its connection.
 */
namespace Fentania.Supervisor.Customerapi.Connector.NetStandard.Streams
{
    public delegate void StreamConnectionLostCallback(object sender);
}
