/*
 * Lets callers outside the assembly obtain an ISupervisorCustomerApi, since SupervisorCustomerApi
 * and its constructor are internal. A null logger is passed on as is.
 */
using Fentania.Supervisor.CustomerApi.Connector.NetStandard.Interfaces;
using Microsoft.Extensions.Logging;

namespace Fentania.Supervisor.CustomerApi.Connector.NetStandard
{
    public static class SupervisorCustomerApiFactory
	{
		public static ISupervisorCustomerApi Create(ILogger logger = null)
		{
			return new SupervisorCustomerApi(logger);
		}
	}
}
