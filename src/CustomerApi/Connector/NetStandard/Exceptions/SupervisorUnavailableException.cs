/*
 * Signals that the Supervisor API cannot be reached, with a fixed message and an optional inner
 * exception holding the cause.
 */
using System;

namespace Fentania.Supervisor.CustomerApi.Connector.NetStandard.Exceptions
{
    public class SupervisorUnavailableException : SupervisorConnectorException
    {
        internal SupervisorUnavailableException(Exception innerException = null)
            : base("The Supervisor API is not available.", innerException)
        {
        }
    }
}
