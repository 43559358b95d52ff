/*
 * Turns each data packet of at least one minute into one trend packet holding three single-sample
 * series, in the order actual, upper and lower. The packet is cloned, converted to float and
 * passed to _client.Calculate on a worker task. The Value, Upper and Lower results each feed their
 * own five-entry moving average, so the output is smoothed over consecutive packets. A NaN result,
 * a score outside 0 to 100, or a failing calculation gives zeros or no output instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using log4net;

using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;

using ralvaTra.Signum.Server.Calc;

using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;


namespace ralvaTra.Signum.Server.Processors
{
    /// <summary>
    /// BSNProcessor reads a datapacket with One input and returns SampleRate dataserie with 3 output containing the NeuroPlus Powerscores. The serie 1 is the actual score the 2 and the 3 are the actual score + and - the actual statistical error. https://www.statistikhaandbogen.dk/
    /// </summary>
    public class BSNProcessor : BSNProcessorBase
    {


        /// <summary>
        /// How many Segments will be MovingAveraged
        /// </summary>
        const int _windowSize = 5;


        /// <summary>
        /// The runningaverage object calculated the running average value of the bsNeuro Power value
        /// </summary>
        readonly MovingAverage MA = new MovingAverage(_windowSize);

        /// <summary>
        /// Calculate the moving average from the upper part of the confidence interval. 
        /// </summary>
        readonly MovingAverage MAH = new MovingAverage(_windowSize);
        /// <summary>
        /// Calculate the moving average from the lower part of the confidence interval. 
        /// </summary>
        readonly MovingAverage MAL = new MovingAverage(_windowSize);

        /// <summary>
        /// Packets shorter than this get a zero packet at the trend rate instead of a calculation,
        /// so a 45-second packet yields zeros.
        /// </summary>
        private TimeSpan _blockDuration = TimeSpan.FromMinutes(1);

        // There is a value every minute
        SamplingRate _trendSamplingRate = new SamplingRate(1, 60);
        #region Constructors
        public BSNProcessor() { }
        #endregion

        #region Overriding functions

        private static ILog _logger = LogManager.GetLogger(typeof(BSNProcessor));

        /// <summary>
        /// Returns false with no packets for non-data input or any exception; other paths return
        /// true with exactly one packet.
        /// </summary>
        protected override bool _Process(IPacket packetIn, out IPacket[] packetsOut)
        {
            DataPacket dataIn = null;

            try
            {
                if (packetIn.PacketType != PacketTypes.DataPacket)
                {
                    packetsOut = new IPacket[] { };
                    return false;
                }

                // The clone is the only copy this method disposes, in the finally block, so the
                // caller's packet is left untouched.
                dataIn = (packetIn as ICloneable).Clone() as DataPacket;

                if (dataIn.Duration < _blockDuration || dataIn.Count == 0)
                {
                    packetsOut = new IPacket[] { MakeZeroPacket(dataIn, _trendSamplingRate, 1, 3) };
                    return true;
                }

                DataPacketFloat dataPacket = ConvertPacket(dataIn);

                Results results;
                try
                {
                    var timeout = TimeSpan.FromSeconds(_defaultTimeoutSeconds);
                    // Blocks until the task ends; GetAwaiter().GetResult() rethrows the original
                    // exception rather than an AggregateException, and the inner catch logs it and
                    // returns no packets.
                    results = _CalculateBSN( dataPacket,timeout).GetAwaiter().GetResult();
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                    packetsOut = new IPacket[] { };
                    return false;
                }

                float actual = 0.0f;
                float upper = 0.0f;
                float lower = 0.0f;
                // A NaN value skips all three Add calls, so the averages keep their previous state
                // and the output stays at zero.
                if (!float.IsNaN(results.BsnOut.Value))
                {
                    actual = (float)MA.Add(results.BsnOut.Value);
                    upper = (float)MAH.Add(results.BsnOut.Upper);
                    lower = (float)MAL.Add(results.BsnOut.Lower);
                }
                // The zeroing happens after Add, so an out-of-range result stays in the averages;
                // a later in-range average is still reported.
                if (float.IsNaN(actual) || actual < 0 || actual > 100)
                {
                    _logger.Warn($"value {results.BsnOut.Value} not in range 0, 100. Returning 0 ");
                    actual = 0.0f;
                    upper = 0.0f;
                    lower = 0.0f;
                }

                var values = new List<double> { actual, upper, lower };

                var dataOut = new DataPacket();
                dataOut.Timestamp = dataIn.Timestamp;
                var serie = new DataSerie();
                serie.SamplingRate = _trendSamplingRate;
                serie.Alloc(1);
                // One serie is reused and cloned per value, so each output serie holds its own
                // single sample; the working serie is then disposed.
                foreach (var value in values)
                {
                    serie.Samples[0] = value;


                    dataOut.Add(serie.Clone() as DataSerie);

                }
                serie.Dispose();
                packetsOut = new IPacket[] { dataOut };
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                packetsOut = new IPacket[] { };
                return false;
            }
            finally
            {
                if (dataIn != null)
                {
                    dataIn.Dispose();
                    dataIn = null;
                }
            }
        }
        #endregion
        /// <summary>
        /// The token is handed to Task.Run together with the timeout; any exception is logged here
        /// and rethrown to _Process.
        /// </summary>
        private async Task<Results> _CalculateBSN(DataPacketFloat dataPacket, TimeSpan timeout)
        {
            CancellationTokenSource cts = new CancellationTokenSource();
            cts.CancelAfter(timeout);
            try
            {

            Results results = await Task.Run(() =>
            {
                return _client.Calculate(dataPacket);
            }
                , cts.Token);
                return results;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw;
            }
        }
    }
}
