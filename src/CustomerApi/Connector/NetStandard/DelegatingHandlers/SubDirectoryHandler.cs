/*
 * Rewrites each outgoing request's URI by putting the path of a configured URI in front of the
 * request's own path, then passes the request down the handler chain. The request's scheme, host,
 * port and query are kept.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Fentania.Supervisor.CustomerApi.Connector.NetStandard.DelegatingHandlers
{
    /// <summary>
    /// A DelegatingHandler intercepting the calls and prepending the baseurl with a partial URL path.
    /// </summary>
    internal sealed class SubDirectoryHandler : DelegatingHandler
    {
        private readonly Uri _uri;

        public SubDirectoryHandler(Uri uri)
        {
            _uri = uri;
        }

        public SubDirectoryHandler(HttpMessageHandler innerHandler, Uri uri) : base(innerHandler)
        {
            _uri = uri;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (request.RequestUri == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            var uriBuilder = new UriBuilder();
            uriBuilder.Scheme = request.RequestUri.Scheme;
            uriBuilder.Host = request.RequestUri.Host;
            uriBuilder.Port = request.RequestUri.Port;
            // The trailing slash is trimmed so the paths do not join with a double slash, e.g.
            // "/api/" plus "/v1/items" gives "/api/v1/items".
            uriBuilder.Path = _uri.PathAndQuery.TrimEnd('/') + request.RequestUri.AbsolutePath;
            // The leading '?' is removed so that the builder, which adds its own separator, does
            // not produce "??".
            uriBuilder.Query = request.RequestUri.Query.TrimStart('?');

            request.RequestUri = uriBuilder.Uri;
            return base.SendAsync(request, cancellationToken);
        }
    }
}
