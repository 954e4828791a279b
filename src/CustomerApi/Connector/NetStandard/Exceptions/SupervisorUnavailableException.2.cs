using System;

namespace Fentania.Supervisor.Customerapi.Connector.NetStandard.Exceptions
{
    /// <inheritdoc />
    public class SupervisorUnavailableException : SupervisorConnectorException
    {
        /// <inheritdoc />
        internal SupervisorUnavailableException(Exception innerException = null) 
            : base("The Supervisor API is not available.", innerException)
        {
        }
    }
}
