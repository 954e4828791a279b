using System;

namespace Fentania.Supervisor.CustomerApi.Connector.NetStandard.Connectors
{
    /// <summary>
    /// Where to sign in, as whom, and which gRPC address to call with the token.
    /// </summary>
    public class GrpcConnectionOptions
    {
        public string AuthenticationEndpoint { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public Uri RemoteAddress { get; set; }
    }
}
