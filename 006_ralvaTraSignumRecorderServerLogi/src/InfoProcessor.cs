/*
 * Passes every data packet through unchanged and turns info-change notifications into InfoPackets
 * pushed downstream. Some info types are checked or completed before they are pushed. Amplifier
 * setups and recording commands are validated against each other. Montages and all-channel
 * controls are pushed together. Exam folder infos receive the recorder's folder properties. The
 * processor keeps the last amplifier setup, the last recording command and whether recording has
 * ever started. A command that starts recording compares its mode with the stored setup, so an
 * amplifier setup must be processed before it.
 */
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Data.Processors;
using ralvaTra.Signum.RecorderServer.Logics;
using log4net;
using System;
using System.Linq;
using Toolbox.Utils;

namespace ralvaTra.Signum.RecorderServer.Logics
{
    public class InfoProcessor : AProcessor
    {
        #region Fields

        private static readonly ILog _logger = LogManager.GetLogger(typeof(InfoProcessor));

        private AmplifierSetup _currentaAmplifierSetup;

        private RecordingCommand _currentRecordingCommand;

        /// <summary>
        /// Becomes true with the first command whose Record is set and stays true. Only Dispose
        /// clears it; Reset and stop commands do not.
        /// </summary>
        private bool _hasStartedRecording;

        #endregion Fields

        #region Properties

        public RecordingCommand CurrentRecordingCommand
        {
            get { return _currentRecordingCommand; }
        }

        #endregion Properties

        #region Constructors

        public InfoProcessor()
            : base()
        {
        }

        #endregion Constructors

        #region Methods

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clearing the flag lets a later amplifier setup change type or sample size again.
                _hasStartedRecording = false;
            }
            
            base.Dispose(disposing);
        }

        protected override bool _Process(IPacket packetIn, out IPacket[] packetsOut)
        {
            // Each input packet is forwarded as the only output, and true reports success.
            packetsOut = new IPacket[] { packetIn };
            return true;
        }

        protected override ILog _GetLogger()
        {
            return _logger;
        }

        public override void Reset()
        {
            // Noting to do for now
        }

        /// <summary>
        /// Each recognized type is handled and returns early. Any other info is pushed as it is.
        /// </summary>
        protected override void _InfoChanged(object sender, InfoChangedEventArgs e)
        {
            // Recorder commands
            if (e.InfoType == InfoTypes.RecorderCommandInfo)
            {
                _OnRecorderCommand(e.Info as RecordingCommandInfo);
                return;
            }

            // Montage
            if (e.InfoType == InfoTypes.MontageInfo)
            {
                _OnMontageInfo(e.Info as Montage);
                return;
            }

            // Allchannelcontrol
            if (e.InfoType == InfoTypes.AllChannelInfo)
            {
                _OnAllChannelControlInfo(e.Info as AllChannelControl);
                return;
            }

            // Amplifier setup
            if (e.InfoType == InfoTypes.AmplifierSetup)
            {
                _OnAmplifierSetup(e.Info as AmplifierSetup);
                return;
            }

            // Amplifier ConnectionInfo

            if (e.InfoType == InfoTypes.AmplifierConnectionInfo)
            {
                // The handler is empty, so connection infos are not pushed.
                _OnAmplifierConnectionInfo(e.Info as AmplifierConnection);
                return;
            }

            // ExamFolderInfo
            if( e.InfoType == InfoTypes.ExamFolderInfo )
            {
                _OnExamFolderInfo( e.Info as ExamFolderInfo );
                return;
            }

            _OnNewInfo(e.Info);
        }
        
        private void _OnExamFolderInfo(ExamFolderInfo examFolderInfo)
        {
            // The received object is changed in place before it is pushed.
            examFolderInfo.ExamFolderProperties = RecorderBuilder.GetInstance().GetExamFolderInfo();
            Push(new InfoPacket(examFolderInfo));
        }

        private void _OnAmplifierConnectionInfo(AmplifierConnection amplifierConnection)
        {
        }

        private void _OnNewInfo(IInfoBase info)
        {
            Push(new InfoPacket(info));
        }

        private void _OnAmplifierSetup(AmplifierSetup amplifierSetup)
        {
            // A null Channels list makes the comparison null, which is not true, so it passes.
            // With a common rate of 256 and channels at 256 and 512, it throws.
            if (amplifierSetup.Channels?.Any(c => c.SamplingRate != amplifierSetup.CommonSamplingRate) == true)
                throw new NotSupportedException("Multiple sampling rates are currently not supported. Make sure all the channels are configured to use the common sampling rate.");
            // Checks run before the setup is stored, so a rejected setup leaves the previous one
            // current and pushes nothing.
            if (_hasStartedRecording)
            {
                if (_currentaAmplifierSetup.DataSampleSize != amplifierSetup.DataSampleSize ||
                    _currentaAmplifierSetup.AmplifierId != amplifierSetup.AmplifierId)
                {
                    throw new InvalidOperationException("It's not allowed to change amplifier type or sample size after recording has started");
                }
            }
            _currentaAmplifierSetup = amplifierSetup;
            Push(new InfoPacket(amplifierSetup));
        }

        private void _OnAllChannelControlInfo(AllChannelControl acc)
        {
            // Add montage
            var montage = Tools.Clone( _infoManager.GetInfo(InfoTypes.MontageInfo, TimeTools.Now) as Montage);
            // The montage from the info manager is cloned so that attaching the control does not
            // alter the stored montage.
            montage.AllChannelControl = acc;
            montage.ChangeTime = TimeTools.Now;
            // The updated montage goes out before the control packet itself.
            Push(new InfoPacket(montage));
            Push(new InfoPacket(acc));
        }

        private void _OnMontageInfo(Montage montage)
        {
            // Add allchannelcontrol
            if(montage.AllChannelControl == null)
            {
                // A montage without a control gets a copy of the current one, so downstream always
                // receives both together.
                montage.AllChannelControl = Tools.Clone(_infoManager.GetInfo(InfoTypes.AllChannelInfo, TimeTools.Now) as AllChannelControl);
            }
            montage.ChangeTime = TimeTools.Now;
            Push(new InfoPacket(montage));
        }

        private void _OnRecorderCommand(RecordingCommandInfo command)
        {
            // Only commands that start recording must match the setup's mode; stop commands skip
            // the check.
            if (command.RecordingCommand.Record && command.RecordingCommand.RecordingMode != _currentaAmplifierSetup.RecordingMode)
                throw new InvalidOperationException(
                    "The recording mode does not match the current amplifier setup");
            _currentRecordingCommand = command.RecordingCommand;
            // The OR assignment keeps the flag set after a later stop command, so amplifier
            // changes stay locked.
            _hasStartedRecording |= command.RecordingCommand.Record;
            Push(new InfoPacket(command));
        } 
        #endregion Methods
    }
}
