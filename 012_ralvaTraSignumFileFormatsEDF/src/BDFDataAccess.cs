/*
 * Reads a recording split over several BDF files as one exam. _Open finds the files sharing the
 * opened file's name prefix, and _ReadFiles opens them, drops corrupt ones and ones with a
 * differing exam id, collects their Trackit and annotation events, and orders the files by exam
 * start to build one segment list. _Read maps a time to a segment, switches _edfFile to that file
 * and fills a StoragePacket with one int serie per non-annotation signal. _ReadEvents adds
 * impedance events, found by scanning the events for impedance-check areas and reading their
 * samples back through Read. Close clears this shared state.
 */
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.FileFormats.EDF.Trackit;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Toolbox.PellaNix;

namespace ralvaTra.Signum.FileFormats.EDF
{
    public class BDFDataAccess : EdfDataAccess
    {
        /// <summary>
        /// Constant inputs to the ImpedanceCalculator built in _CreateImpedanceCalculator. Only the
        /// output resistance depends on the amplifier: it is 5000.0 normally and 9400.0 when
        /// RecordingAmplifier contains T4A.
        /// </summary>
        private double _impedanceTestSignalFrequency { get { return 7.8; } }
        private double _impedanceTestOutputResistance { get{ return 5000.0; } }
        private double _t4AImpedanceTestOutputResistance { get { return 9400.0; } }

        // Current is in µApp (microamps peak)
        private double _impedanceTestSignalCurrentµApp = 0.048;

        /// <summary>
        /// Set by _ReadFiles from the earliest file's header. It is null when no file was accepted,
        /// and _ReadEvents then skips impedance extraction.
        /// </summary>
        public string RecordingAmplifier { get; set; }

        /// <summary>
        /// All files matched by _Open, kept so that _ReadSegments can read the whole set again.
        /// </summary>
        private string[] _bdfFileNames;
        private Segments _segments;
        private EventCollection _events;
        
        /// <summary>
        /// Accepted files in exam-start order. _Read indexes this list with the segment index
        /// returned by _segments.
        /// </summary>
        private List<BDFFile> _bdfFiles = new List<BDFFile>();

        public BDFDataAccess() : base()
        {

        }

        protected override string _GetFileExtension()
        {
            return ".bdf";
        }

        /// <summary>
        /// Builds the search pattern from the opened path. The name is cut at its first underscore,
        /// unless that underscore is the first character, and then to at most five characters. For
        /// example, rec\ABCDE_00002.bdf gives ABCDE*.bdf, so every sibling segment file in rec is
        /// read, including the opened one. The method succeeds only if the files yield at least one
        /// segment.
        /// </summary>
        protected override bool _Open(Guid examId, string path, bool readOnly, FileOptions? fileOptions = null)
        {
            string filename = Path.GetFileNameWithoutExtension(path);
            int index = filename.IndexOf("_");
            if (index > 0)
            {
                filename = filename.Substring(0, index);
            }
            //this will find the other 0000n based segment files
            string f_prefix = filename.Substring(0, Math.Min(filename.Length, 5));

            // Nothing relies on directory order here, because _ReadFiles sorts the files by exam
            // start.
            _bdfFileNames = Directory.GetFiles(Path.GetDirectoryName(path), f_prefix + "*"+ BDFFile.BdfFileExtension);

            _ReadFiles(_bdfFileNames);

            return _segments.Count > 0;
        }

        /// <summary>
        /// Rebuilds _segments and _events from scratch on every call, so a repeated call replaces
        /// rather than appends. A file is logged and skipped if it fails to open or if its exam id
        /// differs from the last accepted non-empty id. Its events and segments are not added.
        /// </summary>
        private void _ReadFiles(string[] bdffiles)
        {
            // We're caching bdf files
            var bdfFiles = new List<BDFFile>();

            _segments = new Segments();
            _events = new EventCollection();
            string lastExamId = "";
            foreach (string bdffile in bdffiles)
            {
                var bdf = new BDFFile();
                var fs = new FileStream(bdffile, FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite);
                if (!bdf.Open(fs, Config))
                {
                    _logger.Warn("Ignoring corrupt bdf file: " + bdffile);
                    continue;
                }
                // The first accepted file sets the reference id. An empty id leaves lastExamId
                // empty, so the next file is not compared.
                string currentId = bdf.Exam.Id;
                //Since bdf 6.0.1 it includes the exam id in the 81 character PID field.
                if (!string.IsNullOrEmpty(lastExamId) && lastExamId != currentId)
                {
                    _logger.Warn($"Ignoring bdf file with incorrect identifier in the bdf header: {bdffile}");
                    continue;
                }
                lastExamId = currentId;
                bdf.LoadInfo();

                // Tev events
                IEnumerable<EventMarker> trackitEvents = _GetTrackitEvents(bdffile, null, bdf.Header.RecordingStart);
                // Events are appended file by file as the files are found, so _events is in
                // discovery order, not time order.
                _events.AddRange(trackitEvents);

                // Annotations events
                _events.AddRange(bdf.GetEvents());
                bdfFiles.Add(bdf);
            }

            // Sort list and join with other segments
            _bdfFiles = bdfFiles.OrderBy(f => f.Segments.ExamStartTime).ToList();
            // Segments are appended in the sorted file order.
            foreach (BDFFile f in _bdfFiles)
            {
                _segments.AddRange(f.Segments.ToArray());
            }

            // The earliest file becomes the current file and the source of RecordingAmplifier.
            // With no accepted file, both are null.
            _edfFile = _bdfFiles.FirstOrDefault();
            RecordingAmplifier = _edfFile?.Header.Amplifier;
        }

        /// <summary>
        /// Impedance extraction runs over a copy of the events, because its results are appended to
        /// _events itself. Any exception there is logged, and the events are still returned without
        /// impedance markers.
        /// </summary>
        protected override IInfoBase _ReadEvents()
        {
            if (RecordingAmplifier != null)
            {
                try
                {
                    _events.AddRange(_ExtractImpedanceData(_events.ToList()));
                }
                catch (Exception e)
                {
                    _logger.Error("Error generating impedance data.", e);
                }
            }

            return _events;
        }


        /// <summary>
        /// Adds nothing to the base lookup.
        /// </summary>
        public override IInfoBase ReadInfo(Guid infoType, Guid uniqueId)
        {
            return base.ReadInfo(infoType, uniqueId);
        }

        protected override Segments _GetSegments()
        {
            return _segments;
        }
        /// <summary>
        /// Rereads every file found by _Open, which gives fresh _segments and _events. Before _Open
        /// it returns an empty list.
        /// </summary>
        protected override Segments _ReadSegments()
        {
            if (_segments == null)
            {
                _segments = new Segments();
            }
            if (_bdfFileNames != null)
            {
                _ReadFiles(_bdfFileNames);
            }
            return _segments;
        }

        /// <summary>
        /// Closes every accepted file and drops the segments, the events and the current file.
        /// _bdfFileNames is kept, so _ReadSegments can rebuild the state.
        /// </summary>
        public override void Close()
        {
            foreach (var f in _bdfFiles)
            {
                f.Close();
            }
            _bdfFiles.Clear();
            _segments = null;
            _events = null;
            _edfFile = null;
        }

        /// <summary>
        /// Reads from the single file that holds dateTime and leaves _edfFile pointing at it, so
        /// later header lookups use that file. Any failure, including no matching segment, is
        /// logged and rethrown.
        /// </summary>
        protected override void _Read(DateTime dateTime, double duration, Label[] labels, out IPacket storagePacket)
        {
            try
            {
                // Find the correct segment idx
                int segmentIdx;
                bool success;
                _segments.GetLastSegment(dateTime, out segmentIdx, out success);
                if (!success)
                {
                    storagePacket = null;
                    throw new System.IO.IOException("No segments found");
                }

                // The segment index is used directly as a position in _bdfFiles.
                _edfFile = _bdfFiles[segmentIdx];

                var edfsp = new StoragePacket();

                storagePacket = edfsp;

                // StartTime should be within block boundaries (e.g. each 5 second between 16:05:05 and 16:05:09, startTime is reset to 16:05:05)
                int dataRecord = _edfFile.TimeToBlock(dateTime);
                edfsp.Timestamp = _edfFile.BlockToTime(dataRecord);

                // seconds from dataRecord start to datetime end
                var secondsToRead = (dateTime + TimeSpan.FromSeconds(duration)) - edfsp.Timestamp;
                // Whole data records are read to cover the request. Example: with 5 s records,
                // dateTime 16:05:07 and duration 4 s give Timestamp 16:05:05, 6 s to read, and
                // Ceiling(1.2) = 2 records.
                int dataRecords = (int)Math.Ceiling(secondsToRead.TotalSeconds / _edfFile.Header.DurationOfDataRecord);

                // There is one slot per signal except the annotation signal. Slots are filled in
                // order through edfsp.Count, and ReadBdf mirrors this by shifting signals after
                // the annotation index down by one.
                int[][] data = new int[_edfFile.Header.NumberOfSignalsInDataRecordExcludingAnnotations][];
                int idxOfAnnotations = _edfFile.GetIndexOfAnnotations();

                for (int i = 0; i < _edfFile.Header.NumberOfSignalsInDataRecord; i++)
                {
                    if (i == idxOfAnnotations) continue;

                    // Every active signal must have a known label, and one unknown name fails the
                    // whole read.
                    Label label = Labels.GetLabel(_edfFile.Header.ActiveLabelNames[i]);
                    if (label == null)
                    {
                        throw new InvalidDataException("Label not found in collection: " + _edfFile.Header.ActiveLabelNames[i]);
                    }

                    // Create and add signal data block to packet
                    var signal = new StorageSerieInt() { SeriesDescriptionId = label.SeriesDescriptionId };

                    // ReadBdf writes dataRecords × SampleCount[i] values into signal.Samples, so
                    // the serie is initialized before its Samples array is taken.
                    _InitializeSerie(dataRecords, i, signal);

                    data[edfsp.Count] = signal.Samples;
                    edfsp.Add(signal);
                }

                // Near the end of a file fewer records may be read, so both the requested count
                // and the actual count are passed to _TruncatePacket.
                int recordsRead = _edfFile.ReadBdf(ref data, dataRecord, dataRecords);

                _TruncatePacket(dateTime, duration, edfsp, dataRecords, recordsRead);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                throw;
            }
        }

        protected override void _CreateHeader(IDataAccess target, ExamInfo examInfo, PatientInfo patientInfo, VisitInfo visitInfo)
        {
            throw new NotImplementedException();
        }

        protected override void _PostReadPreWrite(IDataAccess target, Label[] labels, DateTime currentTime, double secondsToRead, StoragePacket packet)
        {
            throw new NotImplementedException();
        }

        protected override string _Create(Guid examId, string createByUser, string path, FileOptions? fileOptions, bool overwrite)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Finds impedance-check areas by walking the events in list order. An ImpedanceCheckMode
        /// event opens an area if none is open, and the next NormalMode event closes it, recording
        /// its end time and length. An area still open at the end of the list is ignored. For each
        /// closed area of at least 5 seconds, the method reads the last samples before the end,
        /// feeds them to an ImpedanceCalculator, and returns one Impedance event at the area end
        /// holding the per-channel results.
        /// </summary>
        private EventMarker[] _ExtractImpedanceData(List<EventMarker> events)
        {
            // Impedance events indicate when an impedance measurement is performed
            List<EventMarker> impedanceChecks = new List<EventMarker>();

            // State machine for finding impedance tests
            bool inImpedanceArea = false;

            // Note! Can there be gaps in FENVEZA file for impedance areas?
            List<DateTime> impedanceAreaEnds = new List<DateTime>();
            List<TimeSpan> impedanceAreaLengths = new List<TimeSpan>();
            int impedanceStartIdx = 0;
            for (int i = 0; i < events.Count; i++)
            {
                // Example: a check event at 10:00:00 and a normal event at 10:00:30 give end
                // 10:00:30 and length 30 s.
                if (inImpedanceArea && events[i].EventTypeId == EventTypes.NormalMode)
                {
                    // found end of impedance area
                    inImpedanceArea = false;
                    impedanceAreaEnds.Add(events[i].StartTime);
                    impedanceAreaLengths.Add(events[i].StartTime - events[impedanceStartIdx].StartTime);
                }

                if (events[i].EventTypeId == EventTypes.ImpedanceCheckMode && !inImpedanceArea)
                {
                    inImpedanceArea = true;
                    impedanceStartIdx = i;
                }
            }

            // j indexes impedanceAreaLengths in step with endTime. Every path through the loop
            // body, including skips and caught errors, increments it exactly once.
            int j = 0;
            foreach (var endTime in impedanceAreaEnds)
            {
                try
                {
                    if (impedanceAreaLengths[j] < TimeSpan.FromSeconds(5))
                    {
                        _logger.Error("Impedance interval shorter than 5 seconds, skipping event");
                        ++j;
                        continue;
                    }

                    IPacket packet;
                    ImpedanceResults results = new ImpedanceResults();

                    // Find the expected output amount of FENVEZA samples per impedance value
                    ImpedanceCalculator calc = _CreateImpedanceCalculator();

                    // A scratch header that mirrors the current file's channel count. Channels
                    // with a positive SampleCount use that count, and the others fall back to
                    // MaxSamplingRate. It only feeds the calculator configuration and the smallest
                    // positive SampleCount.
                    EDFInfo impedanceFENVEZAInfo = new EDFInfo();
                    impedanceFENVEZAInfo.Initialize(false);
                    impedanceFENVEZAInfo.ConfigureHeader(_edfFile.ChannelCount, "", "", "0", ""); // Dont care
                    int minSamplingRate = int.MaxValue;
                    for (int i = 0; i < impedanceFENVEZAInfo.ChannelCount; i++)
                    {
                        if (_edfFile.Header.SampleCount != null && _edfFile.Header.SampleCount[i] > 0) // Impedance check seems to write a strange signal
                        {
                            impedanceFENVEZAInfo.ConfigureChannel(i, "", "", _edfFile.Header.SampleCount[i], true, "AgAgCl", "uV", -5000, 5000, -32768, 32767, "HP:0Hz LP:0Hz N:0Hz");
                            if (_edfFile.Header.SampleCount[i] < minSamplingRate)
                            {
                                minSamplingRate = _edfFile.Header.SampleCount[i];
                            }
                        }
                        else
                        {
                            impedanceFENVEZAInfo.ConfigureChannel(i, "", "", (int)_edfFile.Header.MaxSamplingRate, true, "AgAgCl", "uV", -5000, 5000, -32768, 32767, "HP:0Hz LP:0Hz N:0Hz");
                        }
                    }

                    calc.Configure(impedanceFENVEZAInfo.ChannelCount, impedanceFENVEZAInfo.MaxSamplingRate);

                    // Converts the calculator's samples per impedance value into seconds, using
                    // the smallest positive SampleCount, or MaxSamplingRate if there is none.
                    // Example: 512 samples at 256 give 2 s.
                    int fenvezaSampleCount = calc.FENVEZASampleCountPerImpedanceValue();
                    double fenvezaSampleCountTime = 1;
                    if (minSamplingRate != int.MaxValue)
                    {
                        fenvezaSampleCountTime = (double)fenvezaSampleCount / (double)minSamplingRate;
                    }
                    else
                    {
                        fenvezaSampleCountTime = ((double)fenvezaSampleCount / _edfFile.Header.MaxSamplingRate);
                    }
                    // The window starts that duration plus 2 s before the area end, cut down to a
                    // whole second. Example: end 10:00:30.700 and a 2 s duration give
                    // 10:00:26.700, then 10:00:26.000, and 2 s are read from there.
                    DateTime impedanceAreaStart = endTime - TimeSpan.FromSeconds(fenvezaSampleCountTime + 2);
                    impedanceAreaStart -= TimeSpan.FromMilliseconds(impedanceAreaStart.Millisecond);
                    // A window that starts before the current file's recording start is skipped.
                    if (impedanceAreaStart < _edfFile.Header.RecordingStart)
                    {
                        _logger.Error("Reading impedance test outside of file, skipping event");
                        ++j;
                        continue;
                    }

                    // Reads all labels for the window through the inherited Read.
                    Read(impedanceAreaStart, fenvezaSampleCountTime, Labels.ToArray(), out packet);
                    StoragePacket data = packet as StoragePacket;
                    if (data.Count == 0)
                    {
                        _logger.Error("No data was found in impedance test area");
                        ++j;
                        continue;
                    }

                    // Extract impedance data
                    List<double[]> impData = new List<double[]>();
                    List<StorageSerieInt> impSignals = new List<StorageSerieInt>();
                    foreach (StorageSerieInt signal in data)
                    {
                        // Since the impedance measurement is done by the FENVEZA amplifier, only add
                        // impedance data that sampling rate matches all signals.
                        // Some signals are sampled only twice, making calculations impossible.
                        if (signal.SamplingRate == data.BaseSamplingRate)
                        {
                            // Ints are turned into doubles by Convert_32s, which receives the
                            // serie's Resolution and Offset.
                            double[] data2 = new double[signal.Count];

                            data2.Convert_32s(signal.Samples, signal.Resolution, signal.Offset);

                            impData.Add(data2);
                            impSignals.Add(signal);
                        }
                    }

                    // The calculator takes only the channels kept above.
                    calc.Configure(impData.Count, impedanceFENVEZAInfo.MaxSamplingRate);

                    double[] sampleSet = new double[impData.Count];
                    // Feeds the calculator one sample index at a time across all kept channels.
                    // Whenever it reports a finished set, each value is raised to at least 0.01
                    // and stored under its serie's name. With no kept channel the loop does not
                    // run, and the event carries empty results.
                    for (int i = 0; impData.Count > 0 && i < impData[0].Length; i++)
                    {
                        for (int impIdx = 0; impIdx < impData.Count; impIdx++)
                        {
                            sampleSet[impIdx] = impData[impIdx][i];
                        }

                        bool valuesReady = calc.Add(sampleSet);
                        if (valuesReady)
                        {
                            ImpedanceData result = calc.GetResults();
                            for (int impIdx = 0; impIdx < impData.Count; impIdx++)
                            {
                                result.Values[impIdx] = Math.Max(0.01, result.Values[impIdx]);

                                results.AddorUpdate(impSignals[impIdx].Name, result.Values[impIdx]);
                            }
                        }
                    }

                    // The event sits at the area end with zero duration.
                    EventMarker impEvent = new EventMarker(endTime, TimeSpan.Zero, EventTypes.Impedance, "", null, false);
                    impEvent.Impedance = results;

                    impedanceChecks.Add(impEvent);
                }
                catch (Exception ex)
                {
                    // An error affects only this area, and the remaining areas are still
                    // processed.
                    _logger.Error("Error reading data in Impedance test point:", ex);
                }

                ++j;
            }

            return impedanceChecks.ToArray();
        }

        private ImpedanceCalculator _CreateImpedanceCalculator()
        {
            return new ImpedanceCalculator(_impedanceTestSignalCurrentµApp, _IsT4A(RecordingAmplifier) ? _t4AImpedanceTestOutputResistance : _impedanceTestOutputResistance, _impedanceTestSignalFrequency, false, false);
        }

        /// <summary>
        /// A case-sensitive substring test. Null or empty amplifier text counts as not T4A.
        /// </summary>
        private bool _IsT4A(string reserverd)
        {
            return !string.IsNullOrEmpty(reserverd) && reserverd.Contains("T4A");
        }
    }
}
