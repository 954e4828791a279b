namespace Fentania.Supervisor.Customerapi.Connector.NetStandard.Exceptions
{
    /// <inheritdoc />
    public class SupervisorProtocolException : SupervisorConnectorException
    {
        /// <inheritdoc />
        internal SupervisorProtocolException(string endpoint) 
            : base($"Invalid protocol used in endpoint \"{endpoint}\": Only HTTPS is supported.")
        {
            
        }
    }
}
