// Stand-in for the BSN gRPC client generated from the BSN service's .proto (not in the repo):
// the messages and calls that BSNProcessorBase/BSNProcessor/BSNSDProcessor (013) use. The BSN service
// itself (https://localhost:<BSNServicePort>) is not here: its calls fail as an unreachable service does.
using System;
using System.Collections.Generic;
using Grpc.Net.Client;

namespace ralvaTra.Signum.Server.Processors
{
    public class DataPacketHeader
    {
        public long TimeStamp { get; set; }
        public double Duration { get; set; }
        public double BaseSamplingRate { get; set; }
    }

    public class DataSerieHeader
    {
        public string Name { get; set; }
        public string SeriesDescriptionId { get; set; }
        public int Index { get; set; }
        public double SamplingRate { get; set; }
    }

    public class DataSerieFloat
    {
        public DataSerieHeader Header { get; set; }
        public List<float> Samples { get; } = new List<float>();
    }

    public class DataPacketFloat
    {
        public DataPacketHeader Header { get; set; }
        public List<DataSerieFloat> Series { get; } = new List<DataSerieFloat>();
    }

    public class BsnOut
    {
        public float Value { get; set; }
        public float Upper { get; set; }
        public float Lower { get; set; }
    }

    public class Results
    {
        public BsnOut BsnOut { get; set; }
    }

    public class Seizure
    {
        public float Probability { get; set; }
    }

    public enum Mode
    {
        Global = 0,
    }

    public static class DataPacketFloatSTE
    {
        public static Seizure Detect(DataPacketFloat packet, Mode mode)
        {
            throw new InvalidOperationException("BSN service is not available");
        }
    }

    public static class BSNGrpc
    {
        public class BSNGrpcClient
        {
            private readonly GrpcChannel _channel;

            public BSNGrpcClient(GrpcChannel channel)
            {
                _channel = channel;
            }

            public Results Calculate(DataPacketFloat packet)
            {
                // Throws InvalidOperationException at once, as Detect does; a failed call on a
                // generated gRPC client raises RpcException.
                throw new InvalidOperationException("BSN service at " + _channel.Target + " is not available");
            }
        }
    }
}
