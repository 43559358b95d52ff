/*
 * Serves as a shared base for processors that use a BSN gRPC service on the local machine. The
 * constructor opens a channel and a BSNGrpc client, and the protected fields hold them until
 * Dispose shuts them down. Static helpers prepare data for that service. MakeZeroPacket builds a
 * packet of equal-length series, Resample downsamples each series through a Chebyshev II
 * Resampler, and ConvertPacket maps a DataPacket onto the protobuf DataPacketFloat. _Process
 * throws here, so derived processors supply the processing and call the service through _client.
 */
using Google.Protobuf.WellKnownTypes;

using Grpc.Net.Client;

using log4net;

using Unity;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Data.Processors;

using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using Grpc.Net.Client.Web;

namespace ralvaTra.Signum.Server.Processors
{
    /// <summary>
    /// Helper processor
    /// </summary>
    public class BSNProcessorBase : AProcessor
    {
        #region Private members

        /// <summary>
        /// Created lazily by _CreateBSNClient on top of _helsinkChannel and set to null by
        /// _DisposeBSNClient, so derived classes can rebuild it after a dispose.
        /// </summary>
        protected BSNGrpc.BSNGrpcClient _client = null;
        protected GrpcChannel _helsinkChannel = null;

        protected double _defaultTimeoutSeconds = 60.0; // 1 minute at the moment for grpc comm timeout

        private static log4net.ILog _logger = LogManager.GetLogger(typeof(BSNProcessorBase));

       

        #endregion

        public BSNProcessorBase() : base()
        {
            // Type name of the processor that runs before this one unless something else is
            // configured.
            _preProcessDefault = "ralvaTra.Signum.Server.Processors.DerivationProcessor";

            // The channel and client exist from construction on, so a derived _Process can use
            // _client without any setup call.
            _CreateBSNClient();
        }

        #region Public methods

        /// <summary>
        /// Every series is cloned from one template allocated with numSamples at samplingRate, so
        /// all of them share that length and rate. Only the timestamp is taken from packetIn. The
        /// template is disposed once the clones exist.
        /// </summary>
        public static DataPacket MakeZeroPacket(DataPacket packetIn, SamplingRate samplingRate, int numSamples, int series)
        {
            DataSerie seriesTemplate = new DataSerie() { SamplingRate = samplingRate };
            seriesTemplate.Alloc(numSamples);

            //Build Output packet

            DataPacket outPut = new DataPacket()
            {
                Timestamp = packetIn.Timestamp,
            };
                       
            for (int i = 0; i < series; i++)
            {
                outPut.Add(seriesTemplate.Clone() as DataSerie);
            }

            seriesTemplate.Dispose();

            return outPut;
        }

        /// <summary>
        /// Resample signal with anti alias filter
        /// </summary>
        /// <param name="packetIn"></param>
        /// <param name="outSamplingRate"></param>
        /// <param name="blockSize"></param>
        /// <returns></returns>
        public static DataPacket Resample(DataPacket packetIn, SamplingRate outSamplingRate, int blockSize)
        {
            DataPacket packetOut = new DataPacket();
            packetOut.BaseSamplingRate = outSamplingRate;



            // The Resampler is created once per call and shared by all series, which assumes they
            // all start at packetIn.BaseSamplingRate.
            using (Resampler resampling = new Resampler())
            {
                resampling.Initialize(packetIn.BaseSamplingRate, outSamplingRate, FilterType.ChebyshevII);


                foreach (var p in packetIn)
                {
                    // Output length is sized from the input length before the length check, so the
                    // buffer matches what SampleDown writes.
                    int numberOfOutputSamples = resampling.GetSamplesOut(p.Samples.Length);

                    DataSerie seriesOut = new DataSerie()
                    {
                        Name = p.Name,
                        Index = p.Index,
                        SamplingRate = outSamplingRate,
                        Duration = p.Duration
                    };
                    seriesOut.Alloc(numberOfOutputSamples);

                    // Only series holding exactly blockSize seconds of samples are resampled and
                    // added. For example, blockSize 2 at 250 Hz needs 500 samples. Any other
                    // series is left out of packetOut, which can then have fewer series than
                    // packetIn.
                    if (p.Samples.Length == blockSize * p.SamplingRate)
                    {
                        resampling.SampleDown(p.Samples, seriesOut.Samples);
                        packetOut.Add(seriesOut);
                    }
                }
            }

            return packetOut;
        }

        /// <summary>
        /// Convert ralvaTra packet to packet of the grpc type
        /// </summary>
        /// <param name="packetIn"></param>
        /// <returns></returns>
        public static DataPacketFloat ConvertPacket(DataPacket packetIn)
        {

            // Timestamp is sent as DateTime ticks and duration as seconds, so the receiver must
            // read them in those units.
            DataPacketFloat outPacket = new DataPacketFloat
            {
                Header = new DataPacketHeader
                {
                    TimeStamp = packetIn.Timestamp.Ticks,
                    Duration = packetIn.Duration.TotalSeconds,
                    BaseSamplingRate = packetIn.BaseSamplingRate
                }
            };

            foreach (var p in packetIn)
            {
                var series = new DataSerieFloat
                {
                    Header = new DataSerieHeader
                    {
                        Name = p.Name,
                        SeriesDescriptionId = p.SeriesDescriptionId.ToString(),
                        Index = p.Index,
                        SamplingRate = p.SamplingRate
                    }
                };

                // Each sample is cast to float to fill the float repeated field.
                series.Samples.AddRange(p.Samples.Select(x => (float)x));
                outPacket.Series.Add(series);
            }

            return outPacket;
        }




        /// <summary>
        /// Create Grpc Channel to the BSNService running on the local machine
        /// </summary>
        /// <returns></returns>
        public static GrpcChannel CreateBSNChannel()
        {
            _logger.Info("Creating BSN grpc Channel");
            // The port comes from the BSNServicePort app setting, and the host is always localhost
            // over https.
            string bsnServicePort = System.Configuration.ConfigurationManager.AppSettings["BSNServicePort"];

            string hostAddress = "https://localhost:" + bsnServicePort; // Use the 'http://localhost:PortNumber' to enable insecure Channel

            GrpcChannel helsinkChannel;

            // Windows builds that pass the check get a WinHttpHandler with native HTTP/2. Every
            // other platform falls back to gRPC-Web over HttpClientHandler.
            if (_isWinHttpHandlerSupported())
            {
                _logger.Info("WinHttpHandler supported");
                helsinkChannel = GrpcChannel.ForAddress(hostAddress,
                    new GrpcChannelOptions
                    {
                        HttpHandler = new WinHttpHandler
                        {
                            ServerCertificateValidationCallback =
                                (HttpRequestMessage sender, X509Certificate2 cert, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) =>
                                {
                                    return true;
                                }

                        },
                        DisposeHttpClient = true,
                        HttpVersion = new Version(2, 0),
                        MaxReceiveMessageSize = null
                    });
            }
            else
            {
                _logger.Info("WinHttpHandler not supported, using GrpcWebHandler");
                helsinkChannel = GrpcChannel.ForAddress(hostAddress,
                    new GrpcChannelOptions
                    {
                        HttpHandler = new GrpcWebHandler(
                            new HttpClientHandler
                            {
                                ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator
                            }),
                        DisposeHttpClient = true,
                        HttpVersion = new Version(2, 0),
                        MaxReceiveMessageSize = null
                    });
            }


            return helsinkChannel;
        }



        /// <summary>
        /// Returns true only on Windows at build 10.0.20348 or later. An exception from the version
        /// lookup is logged and gives false, which selects the gRPC-Web path.
        /// </summary>
        private static bool _isWinHttpHandlerSupported()
        {
            try
            {
                Version minVersionWindowsServer2022 = new Version(10, 0, 20348);

                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    return Toolbox.Utils.Tools.GetWindowsVersion() >= minVersionWindowsServer2022;
                }

            }
            catch (Exception e)
            {
                _logger.Error(e);
                
            }

            return false;
        }

        #endregion

        #region Overrides        
        public override void Reset()
        {
           
        }

        protected override log4net.ILog _GetLogger()
        {
            return _logger;
        }

        protected override void _InfoChanged(object sender, InfoChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Derived processors must override this. Calling the base version throws.
        /// </summary>
        protected override bool _Process(IPacket packetIn, out IPacket[] packetsOut)
        {
            throw new NotSupportedException("This should be overidden");
        }
        #endregion

        #region Internal methods

        /// <summary>
        /// Create BSN grpc service client and Grpc Channel to the BSNService
        /// </summary>
        protected void _CreateBSNClient() 
        {
            // Both checks make the method idempotent. The channel is built first because the
            // client wraps it.
            if (_helsinkChannel == null)
            {
                _helsinkChannel = CreateBSNChannel();
            }

            if (_client == null)
            {
                _client = new BSNGrpc.BSNGrpcClient(_helsinkChannel); 
            }
        }

        protected void _DisposeBSNClient()
        {
            // Shuts down and disposes the channel, then nulls it so _CreateBSNClient will build a
            // fresh one. The client is dropped as well, since it depends on the disposed channel.
            if(_helsinkChannel != null)
            {
                _logger.Info("Disposing BSN grpc Channel");
                _helsinkChannel.ShutdownAsync();
                _helsinkChannel.Dispose();
                _helsinkChannel = null;
            }

            if(_client != null)
            {
                _client = null;
            }
        }

        /// <summary>
        /// Releases the grpc channel and client
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Any exception is logged and swallowed. If _DisposeBSNClient throws, base.Dispose is
            // not reached.
            try
            {
                _DisposeBSNClient();

                base.Dispose(disposing);               

            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        #endregion
    }
}
