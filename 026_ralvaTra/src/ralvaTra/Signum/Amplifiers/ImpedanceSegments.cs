/*
 * Builds a record of where impedance data occurred in a stream of sample packets, which Add
 * receives one at a time. Two lists are kept: _all_segments holds strictly contiguous runs, while
 * _impedance_segments holds runs merged across gaps shorter than three seconds at an unchanged
 * rate. The lookups IsFound and GetOverlappingSegment search only the merged list. The last
 * packet's end, type and rate are remembered so Add can detect and log switches into and out of
 * impedance mode and rate changes. Each public method catches exceptions, logs them and falls back
 * to no result.
 */
using log4net;
using SelraLor.Packets;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ralvaTra.Signum.Amplifiers
{
    public class ImpedanceSegments
    {
        protected static log4net.ILog _logger = LogManager.GetLogger(typeof(ImpedanceSegments));

        /// <summary>
        /// Exact contiguous runs; used only to decide whether the next packet continues the
        /// previous run.
        /// </summary>
        protected List<ImpedanceSegNfo> _all_segments = new List<ImpedanceSegNfo>();

        /// <summary>
        /// Merged runs that the lookups search; its entries are separate objects from those in
        /// _all_segments.
        /// </summary>
        protected List<ImpedanceSegNfo> _impedance_segments = new List<ImpedanceSegNfo>();

        protected UInt64 _lastReceivedSampleCounter = 0;

        protected DataType _lastDataType;

        protected int _lastSamplingRate = 0;

        /// <summary>
        /// Non-impedance packets only update the remembered last state. An impedance packet that
        /// continues the last exact run extends it and stretches the last merged run to match.
        /// Otherwise it opens a new exact run, which either stretches the last merged run when
        /// CanExtend allows or is copied in as a new merged run.
        /// </summary>
        public void Add(int sampling_rate, DataType data_type, UInt64 sample_counter, short length)
        {
            try
            {
                // data types of impedance (3) or pre-impedance (2) are impedance
                bool isImpedanceData = data_type == DataType.DataTypeImpedance 
                    || data_type == DataType.DataTypePreImpedance;
                bool wasImpedanceData = _lastDataType == DataType.DataTypeImpedance
                    || _lastDataType == DataType.DataTypePreImpedance;
                bool startOrEndOfImpedance = (isImpedanceData != wasImpedanceData);
                if (_lastSamplingRate != 0 && _lastSamplingRate != sampling_rate)
                {
                    _logger.Debug("Sampling Rate change detected: " + sampling_rate
                        + $" (was {_lastSamplingRate})");
                }
                if (startOrEndOfImpedance && isImpedanceData)
                {
                    _logger.Debug($"Start of Impedance mode detected. sample_counter={sample_counter}" +
                        $" _lastReceivedSampleCounter={_lastReceivedSampleCounter}");
                }
                else if (startOrEndOfImpedance && wasImpedanceData)
                {
                    _logger.Debug("End of Impedance mode detected. "
                        + _impedance_segments.Last()?.ToString());
                }
                if (isImpedanceData)
                {
                    //
                    // first try to extend the last impedance segment
                    //
                    if (_all_segments.Count > 0 && _all_segments.Last().IsNextSampleCounter(sample_counter))
                    {
                        _all_segments.Last().Extend(length);
                        _impedance_segments.Last().ForceExtend(sample_counter, length);
                    }
                    else
                    {
                        //
                        // start a new one
                        //
                        var seg_info = new ImpedanceSegNfo
                        {
                            DataType = data_type,
                            SamplingRate = sampling_rate,
                            SampleCounterStart = sample_counter,
                            Length = (ulong)length
                        };
                        _all_segments.Add(seg_info);
                        //
                        // Check if could we previous segment with new one (with possible gap)
                        //
                        if (_impedance_segments.Count > 0 && _impedance_segments.Last().CanExtend(seg_info))
                        {
                            _impedance_segments.Last().ForceExtend(sample_counter, length);
                        }
                        else
                        {
                            // A copy is stored so later Extend calls on the exact run do not also
                            // lengthen this merged run, whose length ForceExtend sets on its own.
                            _impedance_segments.Add(new ImpedanceSegNfo(seg_info));
                        }
                    }
                }
                // Stored as the inclusive last sample of this packet, e.g. counter 1000 with
                // length 32 gives 1031.
                _lastReceivedSampleCounter = sample_counter + (UInt64)(length > 0 ? length - 1 : 0);
                _lastDataType = data_type;
                _lastSamplingRate = sampling_rate;
            }
            catch (Exception e)
            {
                _logger.Error("Add failed. Error: ", e);
            }
        }

        public bool IsFound(UInt64 sample_counter)
        {
            try
            {
                var seg = _impedance_segments.Find(s => s.IsFound(sample_counter));
                return seg != null;
            }
            catch (Exception e)
            {
                _logger.Error("IsFound failed. Error: ", e);
                return false;
            }
        }

        /// <summary>
        /// Returns the first merged run, in insertion order, that overlaps the span, or null. The
        /// object returned is the list entry itself, not a copy.
        /// </summary>
        public ImpedanceSegNfo GetOverlappingSegment(UInt64 sample_counter_start, UInt64 length)
        {
            try
            {
                foreach (var item in _impedance_segments)
                {
                    if (item.IsOverlappingSegment(sample_counter_start, length))
                    {
                        return item;
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error("IsContainingSegmentFound failed. Error: ", e);
            }
            return null;
        }
    }
}
