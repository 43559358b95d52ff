using System;
using System.Runtime.Serialization;
using ralvaTra.Patient.Extensions;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// What the recorder is told to do: where to record (RecordingMode flags: PC, amplifier,
    /// ambulatory), the amplifier mode, and optionally to switch the headbox on or off.
    /// </summary>
    [DataContract]
    public class RecordingCommand
    {
        public RecordingCommand() : this(RecordingModes.None, AmplifierModes.None) { }

        /// <param name="headboxOn">null leaves the headbox as it is</param>
        public RecordingCommand(RecordingModes recordingMode, AmplifierModes amplifierMode, bool? headboxOn = null, bool calibrationMode = false)
        {
            RecordingMode = recordingMode;
            AmplifierMode = amplifierMode;
            ChangeHeadbox = headboxOn.HasValue;
            HeadboxOn = headboxOn ?? false;
            CalibrationMode = calibrationMode;
        }

        [DataMember] public RecordingModes RecordingMode { get; set; }
        [DataMember] public AmplifierModes AmplifierMode { get; set; }
        [DataMember] public bool HeadboxOn { get; set; }
        [DataMember] public bool ChangeHeadbox { get; set; }
        [DataMember] public bool CalibrationMode { get; set; }

        public bool Record
        {
            get { return RecordingMode != RecordingModes.None; }
        }

        public bool RecordToPC
        {
            get { return (RecordingMode & RecordingModes.PC) == RecordingModes.PC; }
        }

        public bool RecordToAmplifier
        {
            get { return (RecordingMode & RecordingModes.Amplifier) == RecordingModes.Amplifier; }
        }

        public bool AmbulatoryRecord
        {
            get { return (RecordingMode & RecordingModes.Ambulatory) == RecordingModes.Ambulatory; }
        }

        public override string ToString()
        {
            return string.Format("RecordingMode: {0}, AmplifierMode: {1}, HeadboxOn: {2}, ChangeHeadbox: {3}, CalibrationMode: {4}",
                RecordingMode, AmplifierMode, HeadboxOn, ChangeHeadbox, CalibrationMode);
        }
    }

    /// <summary>
    /// A recording command sent as info to the recorder.
    /// </summary>
    [DataContract]
    public class RecordingCommandInfo : IInfoBase
    {
        public RecordingCommandInfo(RecordingCommand recordingCommand)
        {
            RecordingCommand = recordingCommand;
        }

        public RecordingCommandInfo(RecordingModes recordingMode, AmplifierModes amplifierMode, bool? headboxOn = null, bool calibrationMode = false)
            : this(new RecordingCommand(recordingMode, amplifierMode, headboxOn, calibrationMode)) { }

        [DataMember] public RecordingCommand RecordingCommand { get; set; }

        /// <summary>
        /// The command records to the PC, i.e. to the exam file.
        /// </summary>
        public bool RecordToFile
        {
            get { return RecordingCommand != null && RecordingCommand.RecordToPC; }
        }

        public Guid InfoType
        {
            get { return InfoTypes.RecorderCommandInfo; }
        }

        public string UniqueId
        {
            get { return InfoType.ToString(); }
        }
    }
}
