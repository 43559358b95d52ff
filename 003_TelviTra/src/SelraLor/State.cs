/*
 * Holds one amplifier session's state in memory: exam info, amplifier setup, status, latest sample
 * counter and current data segment. Each part is mirrored to its own file through ReadWriteToFile,
 * under the names kept in the FN_ properties. Read methods replace the in-memory value with what
 * the file holds, and Write methods persist it. GetDataSegmentInfoFromFile combines the stored
 * segment list with the open segment using LatestSampleCounter, so the counter should be loaded
 * first. ProcessEndOfRecording zeroes the counter, deletes both segment files and resets exam,
 * setup, status and command to fresh instances.
 */
using log4net;
using SelraLor.Common;
using SelraLor.Packets;
using System;
using System.Collections.Generic;
using SelraLor;
using Toolbox.Utils;

namespace SelraLor
{
    public class State
    {
        private static ILog _logger = LogManager.GetLogger(typeof(State));

        /// <summary>
        /// These names are passed to ReadWriteToFile as given, so they can be changed before the
        /// first read or write to point the state at other files.
        /// </summary>
        public string FN_examID { get; set; } = "ExamID.bin";
        public string FN_amplifierSetup { get; set; } = "AmplifierSetup.bin";
        public string FN_latestSamplingRate { get; set; } = "LatestSamplingRate.txt";
        public string FN_latestSampleCounter { get; set; } = "LatestSampleCounter.txt";
        public string FN_currentDataSegment { get; set; } = "CurrentDataSegment.bin";
        public string FN_dataSegmentInfo { get; set; } = "DataSegmentInfo.bin";
        public string FN_currentAmplifierStatus { get; set; } = "CurrentAmplifierStatus.bin";

        public bool HasRecordingCommand = false;
        /// <summary>
        /// ExamInfo counts as present only while GetExamID returns a non-empty Guid.
        /// </summary>
        public bool HasExamInfo { get => ExamInfo.GetExamID() != Guid.Empty; }

        public ExamInfo ExamInfo { get; set; }
        public RecordingCommand RecordingCommand { get; set; }

        /// <summary>
        /// A null setup and a setup with zero inputs both count as absent.
        /// </summary>
        public bool HasAmplifierSetup { get => AmplifierSetup != null && AmplifierSetup.header.input_count > 0; }

        public AmplifierSetup AmplifierSetup { get; set; }

        /// <summary>
        /// Status starts as a fresh instance, so it is never null before the first
        /// ReadCurrentAmplifierStatusFromFile.
        /// </summary>
        public AmplifierStatus Status = new AmplifierStatus();

        protected Configuration _config;

        public ulong LatestSampleCounter { get; set; }

        public DataSegment CurrentDataSegment { get; set; }

        public State(string amplifier_type)
        {
            // The configuration built here supplies the amplifier flags, the version info and the
            // range and format values used in setup responses.
            _config = new Configuration(amplifier_type);

            _Initialize();
        }

        public State(SDKAmplifiers amplifier_type)
        {
            // Same as the string constructor, except the configuration is built from the enum
            // value.
            _config = new Configuration(amplifier_type);

            _Initialize();
        }


        protected void _Initialize()
        {
            

        }


        public SDKAmplifiers AmplifierType => _config.MockAmp;

        public bool IsAnt()
        {
            return _config.IsAnt();
        }
        public bool IsCatchup()
        {
            return _config.IsCatchup();
        }

        public void ReadAmplifierSetupFromFile()
        {
            // A fresh AmplifierSetup is passed to ReadPacket as its fallback argument.
            AmplifierSetup =
                ReadWriteToFile.ReadPacket(FN_amplifierSetup, new AmplifierSetup());
        }

        public bool SetAmplifierSetup(AmplifierSetup setup)
        {
            // The setup is kept in memory even when it is rejected. Only an accepted setup is
            // written to disk, as the sampling-rate text file and as the setup packet, and the
            // method then returns true.
            AmplifierSetup = setup;

            if (_Verify_DC_EqualForAll(AmplifierSetup))
            {
                ReadWriteToFile.WriteToFile(FN_latestSamplingRate, AmplifierSetup.header.sampling_rate.ToString());
                ReadWriteToFile.WritePacket<AmplifierSetup>(AmplifierSetup, FN_amplifierSetup);
                return true;
            }

            return false;
        }


        public AmplifierSetupResponse GetAmplifierSetupResponse()
        {
            // AmplifierSetup must be non-null here. The header and the per-input identity, filter,
            // rate and gain fields come from the stored setup. Range, unit, bit width and
            // interpretation come from the configuration and are the same for every input.
            var response = new AmplifierSetupResponse();

            response.header.input_count = AmplifierSetup.header.input_count;
            response.header.sampling_rate = AmplifierSetup.header.sampling_rate;

            // Make sure fields here are identical on both
            // hardware and on servers. We want to control
            // the content of such packets and they should
            // have the same order of things in both appliances.
            var inputs = new List<InputResponseDescription>();

            foreach (var input in AmplifierSetup.inputs)
            {
                InputResponseDescription device = new();

                // Data returned by the reference hardware:
                device.hardware_input_id = input.hardware_input_id;
                device.label = input.label;
                device.dc_filter_type_id = input.dc_filter_type_id;
                device.channel_sampling_rate = input.channel_sampling_rate;
                device.gain = input.gain;
                device.gain_after_dc_filter = input.gain_after_dc_filter;

                device.physical_min = _config.PhysicalMin;
                device.physical_max = _config.PhysicalMax;

                // This is a fixed constant, identical for every input, and is not taken from the
                // setup.
                device.physical_units = 3;

                device.digital_min = _config.DigitalMin;
                device.digital_max = _config.DigitalMax;

                // The configuration holds bytes per sample, so 4 bytes becomes a bit width of 32.
                device.bits_data = (byte)(_config.BytesData * 8);
                device.data_interpretation = (byte)_config.DataInterpretation;

                inputs.Add(device);
            }

            response.inputs = inputs;

            return response;
        }

        protected static bool _Verify_DC_EqualForAll(AmplifierSetup setup)
        {
            // The first input's filter type becomes the reference, and every later input must
            // match it. For example, types 2, 2, 3 fail at the third input. An empty input list
            // returns true because the loop never runs.
            byte prevFilterType = 0;
            int ind = 0;

            foreach (var channel in setup.inputs)
            {
                if (ind == 0)
                {
                    prevFilterType = channel.dc_filter_type_id;
                }
                else
                {
                    if (prevFilterType != channel.dc_filter_type_id)
                    {
                        _logger.Debug("Currently it is not supported to have different channels with different filter.");
                        return false;
                    }
                }

                ++ind;
            }

            return true;
        }



        public AmplifierVersionInfo GetVersionInfo()
        {
            return _config.GetVersionInfo();
        }

      

        public void SetExamInfo(ExamInfo exam_info)
        {
            // This only updates memory; call WriteExamIdToFile to persist the change.
            ExamInfo = exam_info;

        }

        public void ReadExamIdFromFile()
        {
           ExamInfo=  ReadWriteToFile.ReadPacket<ExamInfo>(FN_examID, new ExamInfo());
        }

        public void WriteExamIdToFile()
        {
            ReadWriteToFile.WritePacket<ExamInfo>(ExamInfo, FN_examID);

        }


        public void ProcessEndOfRecording()
        {

            // The zeroed counter is written along with the current local time before the segment
            // files are deleted. The freshly reset status is also written, so a later
            // ReadCurrentAmplifierStatusFromFile sees the reset rather than the old status.
            LatestSampleCounter = 0;

            ReadWriteToFile.WriteLatestSampleCounterToFile(LatestSampleCounter, FN_latestSampleCounter, System.DateTime.Now);
            ReadWriteToFile.Remove(FN_currentDataSegment);
            ReadWriteToFile.Remove(FN_dataSegmentInfo);

            ExamInfo = new();
            AmplifierSetup = new AmplifierSetup();

            Status = new();
            ReadWriteToFile.WritePacket<AmplifierStatus>(Status, FN_currentAmplifierStatus);

            RecordingCommand = new();
            HasRecordingCommand = false;
        }

        public void ReadCurrentAmplifierStatusFromFile()
        {
            Status = ReadWriteToFile.ReadPacket<AmplifierStatus>(FN_currentAmplifierStatus, new AmplifierStatus());
        }

        public void WriteCurrentAmplifierStatusToFile()
        {
            ReadWriteToFile.WritePacket<AmplifierStatus>(Status, FN_currentAmplifierStatus);
        }

        public DataSegmentInfo GetDataSegmentInfoFromFile()
        {
            // The null check below covers a null result from ReadPacket. After that, segmentInfo
            // is always usable.
            var segmentInfo = ReadWriteToFile.ReadPacket<DataSegmentInfo>(FN_dataSegmentInfo, new DataSegmentInfo());

            if (segmentInfo == null)
                segmentInfo = new DataSegmentInfo();

            // The current-segment file holds at most one segment, and a count of exactly 1 marks
            // an open segment or the not-started marker. An open segment's length becomes
            // LatestSampleCounter minus its start: a start of 1000 and a latest of 6000 give 5000.
            var lastSegment = ReadWriteToFile.ReadPacket<DataSegmentInfo>(FN_currentDataSegment, new DataSegmentInfo());

            // The not-started marker means the last segment was closed and is already in the list.
            if (lastSegment.header.segment_count == 1 && lastSegment.segments[0].sample_counter == UInt64.MaxValue - 1)
            {
                return segmentInfo;
            }

            // Without exactly one segment in the current file, a new DataSegment is created and
            // its length is measured from that new segment's own sample_counter.
            DataSegment newSegment;
            if(lastSegment.header.segment_count == 1)
            {
                newSegment = lastSegment.segments[0];
            }
            else
            {
                newSegment = new DataSegment();
            }

            newSegment.segment_length = LatestSampleCounter - newSegment.sample_counter;
            // The header count and the list grow together. The list is created if the file gave
            // none, so the appended segment always has somewhere to go.
            segmentInfo.header.segment_count += 1;

            if(segmentInfo.segments == null)
            {
                segmentInfo.segments = new List<DataSegment>();
            }

            segmentInfo.segments.Add(newSegment);

            return segmentInfo;
        }

        public ulong ReadLatestSampleCounterFromFile()
        {
            // The sampling rate is read from the text file, with 250 passed as the fallback
            // argument. The second element of the returned tuple is discarded.
            var (sampleCounter, _) = ReadWriteToFile.GetSampleCounterFromFile(ReadWriteToFile.ReadFromFile<int>("LatestSamplingRate.txt", 250), FN_latestSampleCounter, true);
            LatestSampleCounter = sampleCounter;

            return LatestSampleCounter;
        }


        public void WriteLatestSampleCounterToFile()
        {
            ReadWriteToFile.WriteLatestSampleCounterToFile(LatestSampleCounter, FN_latestSampleCounter, System.DateTime.Now);
        }

        public void ReadCurrentDataSegmentfromFile()
        {
            var dataSegmentInfo = ReadWriteToFile.ReadPacket<DataSegmentInfo>(FN_currentDataSegment,
                new DataSegmentInfo());

            // Only a file with exactly one segment supplies CurrentDataSegment. A null result or
            // any other count yields a new segment instead.
            if(dataSegmentInfo != null && dataSegmentInfo.header.segment_count == 1)
            {
                CurrentDataSegment = dataSegmentInfo.segments[0];
            }
            else
            {
                CurrentDataSegment = new ();
            }
        }
        public void WriteCurrentDataSegmentToFile()
        {
            // The segment is wrapped as a one-entry DataSegmentInfo with a count of 1. That is the
            // shape both ReadCurrentDataSegmentfromFile and GetDataSegmentInfoFromFile look for.
            var segmentInfo = new DataSegmentInfo();
            segmentInfo.header.segment_count = 1;
            segmentInfo.segments = new List<DataSegment>() { CurrentDataSegment };

            ReadWriteToFile.WritePacket<DataSegmentInfo>(segmentInfo, FN_currentDataSegment);
        }

        public DataSegmentInfo ReadDataSegmentInfoFromFile()
        {
            return ReadWriteToFile.ReadPacket<DataSegmentInfo>(FN_dataSegmentInfo, new DataSegmentInfo());
        }

        public void WriteDataSegmentInfoToFile(DataSegmentInfo segmentInfo)
        {
            // The list is written as given, replacing the file's previous contents.
            ReadWriteToFile.WritePacket<DataSegmentInfo>(segmentInfo, FN_dataSegmentInfo);
        }

     }   

}
