/*
 * Sends one GetEvents call over gRPC-Web to an HttpListener on loopback that answers once, then
 * checks what the server saw and what the client got. ServeOnce reads the request on a pool task
 * and parses it after the 5-byte frame header. It answers with a data frame and a trailer frame,
 * both built by Frame, and returns the path, session header and request. The client's handler
 * chain puts the subdirectory in front of the service path.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Google.Protobuf;
using Grpc.Core;
using Grpc.Net.Client;
using Grpc.Net.Client.Web;
using ReviewAPI.Helpers;
using ReviewAPI.Helpers.Convertes;
using Xunit;

namespace ReviewAPI.Tests
{
    /// <summary>
    /// Mono's HttpClientHandler speaks only HTTP/1.1 and WinHttpHandler needs Windows, so the call
    /// goes the gRPC-Web way GrpcHelper offers, with HttpClientHandler as the innermost handler,
    /// to a one-call gRPC-Web server on 127.0.0.1.
    /// </summary>
    public class LoopbackClientTests
    {
        /// <summary>
        /// A gRPC-Web frame is a flag byte, a 4-byte big-endian length and the payload. On a
        /// little-endian host, reversing BitConverter's bytes gives that order, so length 300
        /// becomes 00 00 01 2C.
        /// </summary>
        private static byte[] Frame(byte flag, byte[] data)
        {
            var len = BitConverter.GetBytes(data.Length);
            Array.Reverse(len);
            var framed = new byte[5 + data.Length];
            framed[0] = flag;
            Array.Copy(len, 0, framed, 1, 4);
            Array.Copy(data, 0, framed, 5, data.Length);
            return framed;
        }

        private static Task<(string Path, string SessionHeader, GetEventsRequest Request)> ServeOnce(HttpListener listener, IMessage response)
        {
            return Task.Run(() =>
            {
                var ctx = listener.GetContext();
                var body = new MemoryStream();
                ctx.Request.InputStream.CopyTo(body);
                var bytes = body.ToArray();
                // The body is taken as one frame whose first 5 bytes are the frame header.
                var request = GetEventsRequest.Parser.ParseFrom(bytes, 5, bytes.Length - 5);

                var output = new MemoryStream();
                var data = Frame(0, response.ToByteArray());
                // Flag 0x80 marks a trailer frame; the client reads the call status, 0 for OK,
                // from its text.
                var trailer = Frame(0x80, Encoding.ASCII.GetBytes("grpc-status:0\r\n"));
                output.Write(data, 0, data.Length);
                output.Write(trailer, 0, trailer.Length);
                ctx.Response.ContentType = "application/grpc-web+proto";
                ctx.Response.ContentLength64 = output.Length;
                ctx.Response.OutputStream.Write(output.ToArray(), 0, (int)output.Length);
                ctx.Response.Close();
                return (ctx.Request.Url.AbsolutePath, ctx.Request.Headers["x-sessionid"], request);
            });
        }

        [Fact]
        public async Task GetEvents_OverGrpcWebUnderSubdirectory_ReturnsConvertibleEvents()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            try
            {
                var marker = ConverterTests.SampleEvent();
                var response = new GetEventsResponse();
                response.Events.Add(EventConverter.SignumModelToGrpc(marker, new ralvaTra.Signum.Data.VideoSyncInfo()));
                // Started before the call, so the listener is already waiting when the client
                // connects.
                var served = ServeOnce(listener, response);

                var url = $"http://127.0.0.1:{port}/reviewapi";
                // GrpcWebHandler encodes the call, SubdirectoryHandler puts /reviewapi before the
                // path, and HttpClientHandler sends the request.
                var handler = new GrpcWebHandler(new SubdirectoryHandler(new HttpClientHandler(), "/reviewapi"));
                GetEventsResponse received;
                // DisposeHttpClient makes disposing the channel also dispose its HttpClient.
                using (var channel = GrpcChannel.ForAddress(url, new GrpcChannelOptions { HttpHandler = handler, DisposeHttpClient = true }))
                {
                    var client = new ReviewRPC.ReviewRPCClient(channel);
                    var request = new GetEventsRequest { AccessId = "access-1" };
                    request.AnalysisSessionIds.Add("session-1");
                    // The metadata entry travels as an HTTP header, which ServeOnce reads back as
                    // x-sessionid.
                    received = client.GetEvents(request, new Metadata { { "x-sessionid", "s-42" } });
                }

                var call = await served;
                Assert.Equal("/reviewapi/reviewapi.ReviewRPC/GetEvents", call.Path);
                Assert.Equal("s-42", call.SessionHeader);
                Assert.Equal("access-1", call.Request.AccessId);
                Assert.Equal("session-1", call.Request.AnalysisSessionIds[0]);
                var back = EventConverter.GrpcToSignumModel(received.Events[0]);
                Assert.Equal(marker.EventId, back.EventId);
                Assert.Equal(marker.StartTime, back.StartTime);
            }
            finally
            {
                listener.Close();
            }
        }
    }
}
