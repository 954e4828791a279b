/*
 * Callback signature for a lost stream; it receives only the sender object.
 */
namespace Fentania.Supervisor.CustomerApi.Connector.NetStandard.Streams
{
    public delegate void StreamConnectionLostCallback(object sender);
}
