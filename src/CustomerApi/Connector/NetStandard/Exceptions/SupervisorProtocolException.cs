/*
 * Defines the connector's base exception and a subclass for endpoints that do not use HTTPS; both
 * constructors are internal, so only this assembly creates them.
 */
using System;

namespace Fentania.Supervisor.CustomerApi.Connector.NetStandard.Exceptions
{
    public class SupervisorConnectorException : Exception
    {
        internal SupervisorConnectorException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }

    public class SupervisorProtocolException : SupervisorConnectorException
    {
        /// <summary>
        /// The endpoint text is put into the message unchanged, between quotes.
        /// </summary>
        internal SupervisorProtocolException(string endpoint)
            : base($"Invalid protocol used in endpoint \"{endpoint}\": Only HTTPS is supported.")
        {
        }
    }
}
