/*
 * Records missing-data notices as pairs of start sample counter and sample count, keeping at most
 * one entry per exact pair. AddItem inserts only pairs not yet present, IsMissing asks whether an
 * exact pair is recorded, and RemoveAllLessThan drops entries that start below a counter. A single
 * lock object serialises all access, and each public method logs and swallows exceptions.
 */
using log4net;
using SelraLor.Packets;
using System;
using System.Collections.Generic;

namespace ralvaTra.Signum.Amplifiers
{
    public class MissingDataCollection
    {
        protected List<MissingDataItem> _missingData = new List<MissingDataItem>();
        protected static log4net.ILog _logger = LogManager.GetLogger(typeof(MissingDataCollection));
        protected readonly object _lock = new object();

        public void AddItem(MissingData md_packet)
        {
            try
            {
                lock (_lock)
                {
                    // Duplicates are matched on both start and count, so the same start with a
                    // different count is stored as a separate entry.
                    if (false == _IsMissing(md_packet.sample_counter, md_packet.number_of_samples))
                    {
                        MissingDataItem md = new MissingDataItem
                        {
                            number_of_samples = (UInt16)md_packet.number_of_samples,
                            sample_counter = md_packet.sample_counter
                        };

                        _missingData.Add(md);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error("AddItem failed. Error: ", e);
            }
        }

        public bool IsMissing(UInt64 sc, UInt64 num_samples)
        {
            try
            {
                lock (_lock)
                {
                    return _IsMissing(sc, num_samples);
                }
            }
            catch (Exception e)
            {
                _logger.Error("IsMissing failed. Error: ", e);
            }
            // Reached only when the check threw, so an error reads as not missing.
            return false;
        }

        public void RemoveAllLessThan(UInt64 sc)
        {
            try
            {
                lock (_lock)
                {
                    // Only the start is compared, so for sc = 100 an entry starting at 90 with 20
                    // samples is dropped even though it reaches past 100.
                    _missingData.RemoveAll(md => md.sample_counter < sc);
                }
            }
            catch (Exception e)
            {
                _logger.Error("RemoveAllLessThan failed. Error: ", e);
            }
        }

        protected bool _IsMissing(UInt64 sc, UInt64 num_samples)
        {
            foreach (var md in _missingData)
            {
                if (md.number_of_samples == num_samples
                    && md.sample_counter == sc)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
