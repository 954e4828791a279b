/*
 * Builds a new SupervisorCustomerApi on each call and returns it as ISupervisorCustomerApi,
 * passing the optional, possibly null, logger to its constructor.
 */
using Fentania.Supervisor.Customerapi.Connector.NetStandard.Interfaces;
using Microsoft.Extensions.Logging;

namespace Fentania.Supervisor.Customerapi.Connector.NetStandard
{
    public static class SupervisorCustomerApiFactory
    {
        public static ISupervisorCustomerApi Create(ILogger logger = null)
        {
            return new SupervisorCustomerApi(logger);
        }
    }
}
