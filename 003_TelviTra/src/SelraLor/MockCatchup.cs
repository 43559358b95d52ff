/*
 * Stands in for the catchup connection. A catchupDataRequest with exactly one interval starts a
 * FENVEZA Generator at the interval's start sample for its sample_count samples, using the setup
 * read in the constructor; a dataSegmentRequest returns the segment info from file. Generated
 * packets collect in a concurrent queue that Flush drains, and responses join them unless a
 * timeout is given.
 */
using log4net;
using SelraLor.Packets;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;


namespace SelraLor
{
    public class MockCatchup : IStratusConnection
    {
        private static log4net.ILog _logger = LogManager.GetLogger(typeof(MockCatchup));

        bool _isConnected;
        /// <summary>
        /// Filled by generator callbacks and by SendPacket when no timeout is given; emptied by
        /// Flush.
        /// </summary>
        ConcurrentQueue<StratusPacket> _catchupQueue;
        State _state;
        /// <summary>
        /// Passed to the Generator as its speed argument; kept at 1 here.
        /// </summary>
        int _catchupSpeedFactor = 1;
        Generator _generator;

        public MockCatchup()
        {
            _logger.Debug("Mock CatchupConnection created.");
            _catchupQueue = new ConcurrentQueue<StratusPacket>();
            var programDataForMockAmp = ConfigurationManager.AppSettings["MockAmp"];
            _state = new State(programDataForMockAmp);
            _state.ReadAmplifierSetupFromFile();
            _state.ReadLatestSampleCounterFromFile();
        }
        public bool Connect()
        {
            _logger.Debug("Connected to Mock CatchupConnection.");
            _isConnected = true;
            return _isConnected;
        }
        public void Dispose()
        {
            _logger.Debug("Mock connection disposed.");
            _isConnected = false;
        }
        public List<IStratusPacket> Flush()
        {
            List<IStratusPacket> packetList = new List<IStratusPacket>();
            // Drains until the queue is found empty, so packets queued during the loop may be
            // included too.
            while (!_catchupQueue.IsEmpty)
            {
                StratusPacket packet;
                if (_catchupQueue.TryDequeue(out packet))
                {
                    packetList.Add(packet);
                }
            }
            return packetList;
        }
        public IStratusPacket SendPacket(IStratusPacket packet, int timeout = 0)
        {
            StratusPacket response = new StratusPacket();
            if (packet.GetPacketType() == PayloadType.catchupDataRequest)
            {
                _logger.Debug("Mock received data request and will start generating the catchup data");
                DataRequest dataRequest = (DataRequest)packet.GetPayload();
                // Only single-interval requests are handled; any other count throws.
                if (dataRequest.intervals.Count != 1)
                {
                    throw new Exception("Mock only currently only supports simple data requests");
                }

                DataRequestInterval interval = dataRequest.intervals[0];
                // The generator starts at the requested start sample, not at the stored latest
                // counter.
                _generator = new Generator(_state.AmplifierType, interval.start_sample, _state.AmplifierSetup.header.sampling_rate, _state.AmplifierSetup.header.input_count, DataType.fenveza, interval.sample_count, _catchupSpeedFactor);
                _generator.DataReady += _Generator_DataReady;

                Ack ack;
                ack.status = (byte)AckStatus.ok;
                response.SetPayload(ack);

            }
            else if (packet.GetPacketType() == PayloadType.dataSegmentRequest)
            {
                var dataSegmentInfo = _state.GetDataSegmentInfoFromFile();
                response.SetPayload(dataSegmentInfo);
            }
            else
            {
                // Any other packet type throws.
                throw new NotImplementedException();
            }

            // With a positive timeout the response is returned directly; otherwise it is queued
            // for Flush and null is returned.
            if (timeout > 0)
            {
                return response;
            }

            _catchupQueue.Enqueue(response);
            return null;
        }
        private void _Generator_DataReady(object sender, Generator.EventDataArgs e)
        {
            _catchupQueue.Enqueue(e.Data);
        }
    }
}
