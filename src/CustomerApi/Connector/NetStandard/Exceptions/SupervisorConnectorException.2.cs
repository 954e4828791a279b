using System;

namespace Fentania.Supervisor.Customerapi.Connector.NetStandard.Exceptions
{
    /// <inheritdoc />
    public class SupervisorConnectorException : Exception
    {
        /// <inheritdoc />
        internal SupervisorConnectorException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
