using ralvaTra.Patient.Data;
using System;

namespace ralvaTra.Signum.Amplifiers
{
    /// <summary>
    /// Values are single bits so behaviours can be combined with bitwise OR; keep new members as
    /// distinct powers of two.
    /// </summary>
    [Flags]
    public enum StratusAmpBehaviour
    {
        None = 0x0,

        /// <summary>
        /// Set this if the amp must be sent a full StopAll command set
        /// ending with 5FFF, 02 (End of Recording)
        /// </summary>
        StopAll_SendEndOfRecording = 0x1,

        /// <summary>
        /// Set this if a client sends an OStime packet
        /// immediately after a new exam has started
        /// </summary>
        SendOStimeWhenSendExamInfo = 0x2,

        /// <summary>
        /// With this flag, default gain will not be set on Stratus input DC filter changes
        /// </summary>
        DoNotSetDefaultGainAfterDCFilterForInputs = 0x4,

        /// <summary>
        /// Shares its bit space with the other flags; 0x08 must stay distinct from them.
        /// </summary>
        EnsureImpedanceLEDsOff = 0x08,

        /// <summary>
        /// If this flag is set, it indicates that once the StratusAmplifier has been stopped,
        /// the underlying device should not be disposed and its communications connection should not be closed.
        /// 
        /// The has been added to support the scenario where a Mast Amplifier has been activated (i.e. fenveza montage started) but no connection has yet been made
        /// to an FENVEZA.  If the FENVEZA (and hence Stratus) is stopped/disposed, the Mast Amp can no longer be used until fenveza montage has been stopped and restarted.
        /// With this StratusAmpBehaviour flag, it means that the Mast Amp can remain in the Activated state and the operator can (for instance) swap in an 
        /// functioning FENVEZA and (if required) re-send hotkey commands to the Mast Amp which would then be taken.  This is obviously desirable where the failed FENVEZA 
        /// is found to be the problem and then a 'spare' FENVEZA gets swapped in during a recording application (i.e. bedside).
        /// </summary>
        DoNotDisposeConnection = 0x10
    }

    /// <summary>
    /// Values are stored in a byte; 2 is not a member, so casting 2 gives an unnamed value.
    /// </summary>
    public enum ModuleTypeEnum : byte
    {
        ControlModule = 0,
        M10 = 1,
        M48 = 3
    }

    /// <summary>
    /// Records a gap: number_of_samples is at most 65535, so longer gaps need several items.
    /// </summary>
    public struct MissingDataItem
    {
        public UInt64 sample_counter;
        public UInt16 number_of_samples;
    }

    /// <summary>
    /// Callback for photic stimulation that can also send a whole packet; the frequency is a byte,
    /// 0 to 255.
    /// </summary>
    public interface IStratusPhoticCallBack
    {
        bool IsPhoticConnected();

        /// <summary>
        /// Send the current photic packet
        /// </summary>
        void SendPhoticPacket(ralvaTra.Signum.Data.Packets.IPacket packet);

        /// <summary>
        /// Send the command to the amp
        /// </summary>
        bool SendPhoticCommandToAmplifier(byte frequency);
    }

    /// <summary>
    /// Same as IStratusPhoticCallBack without packet sending.
    /// </summary>
    public interface IStratusPhoticDeviceCallBack
    {
        bool IsPhoticConnected();

        /// <summary>
        /// Send the command to the amp
        /// </summary>
        bool SendPhoticCommandToAmplifier(byte frequency);
    }
}
