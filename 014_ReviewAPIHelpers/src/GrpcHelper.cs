/*
 * Creates a gRPC channel whose requests pass through WinHttpHandler, a handler that restores the
 * URL's path prefix and, when requested, the gRPC-Web handler.
 */
using System;
using System.Net.Http;
using Grpc.Net.Client;
using Grpc.Net.Client.Web;

namespace ReviewAPI.Helpers
{
    public class GrpcHelper
    {
        /// <summary>
        /// The handler chain runs outermost first: GrpcWebHandler when enabled, then
        /// SubdirectoryHandler, then WinHttpHandler. SubdirectoryHandler puts the URL's path back
        /// in front of each call's path. DisposeHttpClient makes disposing the channel also dispose
        /// the client built over this chain.
        /// </summary>
        public static GrpcChannel GetGrpcChannel(string url, bool useGrpcWeb)
        {
            // substitud for diferent subdirectories
            HttpMessageHandler winHttpHandler;
            {
                var baseHandler = new WinHttpHandler();
                winHttpHandler = new SubdirectoryHandler(baseHandler, _GetSubdirectory(url));
            }

            HttpMessageHandler httpHandler;
            {
                httpHandler = useGrpcWeb ? new GrpcWebHandler(winHttpHandler) : winHttpHandler;
            }


            return GrpcChannel.ForAddress(url, new GrpcChannelOptions
            {
                HttpHandler          = httpHandler,
                MaxReceiveMessageSize = null, // Max 4 mb. As we are supporgin file upload now, we need to increase this
                DisposeHttpClient     = true
            });
        }
        private static string _GetSubdirectory(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return string.Empty;
            }

            Uri uri = new Uri(url);
            if (uri.AbsolutePath == "/")
            {
                return string.Empty;
            }

            return "/" + uri.AbsolutePath.Trim('/');
        }
    }
}
