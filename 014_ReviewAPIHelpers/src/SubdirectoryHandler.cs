/*
 * Delegating HTTP handler that inserts a fixed subdirectory in front of each request's path before
 * passing the request to the inner handler.
 */
namespace ReviewAPI.Helpers
{
    using System;
    using System.Net.Http;
    using System.Threading.Tasks;
    using System.Threading;

    public class SubdirectoryHandler : DelegatingHandler
    {
        private readonly string _subdirectory;
        public SubdirectoryHandler(HttpMessageHandler innerHandler, string subdirectory) : base(innerHandler)
        {
            _subdirectory = subdirectory;
        }

        protected override
            Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Uri uri = request.RequestUri;
            string baseUri = $"{uri.Scheme}://{uri.Host}:{uri.Port}";
            baseUri = baseUri + _subdirectory + request.RequestUri.AbsolutePath;
            request.RequestUri = new Uri(baseUri, UriKind.Absolute);

            return base.SendAsync(request, cancellationToken);
        }
    }
}
