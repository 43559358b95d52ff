/*
 * Defines the data-contract types that carry vital-sign values: SpiNumericData for single numeric
 * readings (including systolic/diastolic pairs) and SpiWaveData for blocks of samples. Two 16-bit
 * structs unpack a status word and a fixed-flags word with bit masks and shifts. The copy
 * constructor and Update copy a reading member by member. Update also reports whether the status
 * parts that decide goodness changed. Enum-typed codes are held in private int members, so they
 * serialize as plain integers.
 */
using System;
using System.Runtime.Serialization;

namespace VitalSignsCommon
{
    #region SPI type objects

    [DataContract]
    public class SpiNumericData
    {
        /// <summary>
        /// Only this constructor marks the three values as NaN (no reading); the coded constructor
        /// and a copy from null leave them at 0.
        /// </summary>
        public SpiNumericData()
        {
            Value = SystolicValue = DiastolicValue = double.NaN;
        }
        public SpiNumericData(SpiDataCode dataCode, SpiUnitCode unitCode)
        {
            DataType = dataCode;
            UnitType = unitCode;
        }
        /// <summary>
        /// Copies every member; ParameterStatus and ParameterFlags are structs, so the copy gets
        /// its own status words. A null argument yields an object with default members.
        /// </summary>
        public SpiNumericData(SpiNumericData other)
        {
            if (other == null)
                return;

            try
            {
                TimeStamp = other.TimeStamp;
                DataType = other.DataType;
                UnitType = other.UnitType;
                Value = other.Value;
                SystolicValue = other.SystolicValue;
                DiastolicValue = other.DiastolicValue;
                Precision = other.Precision;
                ParameterStatus = other.ParameterStatus;
                ParameterFlags = other.ParameterFlags;
                RangeValid = other.RangeValid;
                RangeMin = other.RangeMin;
                RangeMax = other.RangeMax;
                AlarmLimitsValid = other.AlarmLimitsValid;
                AlarmLowerLimits = other.AlarmLowerLimits;
                AlarmUpperLimits = other.AlarmUpperLimits;
                AbsTimeStampValid = other.AbsTimeStampValid;
                AbsTimeStamp = other.AbsTimeStamp;
                DeviceType = other.DeviceType;
                DeviceSlot = other.DeviceSlot;
            }
            catch (Exception ex)
            {
                _logger.Error("Error in SpiNumericData copy constructor.", ex);
            }
        }

        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(SpiNumericData));

        [DataMember]
        public DateTime TimeStamp { get; set; }
        [DataMember]
        public VitalSignsDeviceType DeviceType { get; set; } = VitalSignsDeviceType.NoDevice;

        /// <summary>
        /// Kept as an int so the data contract carries the number; the DataType property casts both
        /// ways, so an int with no enum name still round-trips.
        /// </summary>
        [DataMember]
        private int _dataType;
        public SpiDataCode DataType
        {
            get { return (SpiDataCode)_dataType; }
            set { _dataType = (int)value; }
        }

        [DataMember]
        private int _unitCode;
        public SpiUnitCode UnitType
        {
            get { return (SpiUnitCode)_unitCode; }
            set { _unitCode = (int)value; }
        }

        [DataMember]
        public double Value { get; set; }

        [DataMember]
        public double SystolicValue { get; set; }

        [DataMember]
        public double DiastolicValue { get; set; }

        [DataMember]
        public int Precision { get; set; }

        [DataMember]
        public SpiParameterStatusWord ParameterStatus { get; set; }

        [DataMember]
        public SpiNuFixedFlags ParameterFlags { get; set; }

        [DataMember]
        public bool RangeValid { get; set; }
        
        [DataMember]
        public double RangeMin { get; set; }

        [DataMember]
        public double RangeMax { get; set; }

        [DataMember]
        public bool AlarmLimitsValid { get; set; }
        
        [DataMember]
        public double AlarmLowerLimits { get; set; }

        [DataMember]
        public double AlarmUpperLimits { get; set; }

        [DataMember]
        public bool AbsTimeStampValid { get; set; }

        [DataMember]
        public DateTime AbsTimeStamp { get; set; }


        [DataMember]
        public VitalSignsDeviceSlot DeviceSlot { get; set; }

        /// <summary>
        /// Update with the new data to this item. Returns true if goodness changes.
        /// </summary>
        public bool Update(SpiNumericData other)
        {
            // A null update changes nothing and reports no change.
            if (other == null)
                return false;

            bool statusChanged = false;
            try
            {
                TimeStamp = other.TimeStamp;
                DataType = other.DataType;
                UnitType = other.UnitType;
                Value = other.Value;
                SystolicValue = other.SystolicValue;
                DiastolicValue = other.DiastolicValue;
                
                Precision = other.Precision;
                // Only Inop, Validity, TransducerConnected and ModulePluggedIn count as a change;
                // e.g. the alarm bits going from 0x10 to 0 alone return false, while Validity
                // going from 0 to 3 returns true. Every member is overwritten either way.
                if ((ParameterStatus.Inop != other.ParameterStatus.Inop) || (ParameterStatus.Validity != other.ParameterStatus.Validity)
                    || (ParameterStatus.TransducerConnected != other.ParameterStatus.TransducerConnected) || ParameterStatus.ModulePluggedIn != other.ParameterStatus.ModulePluggedIn)
                    statusChanged = true;  // consider a change in Status only
                ParameterStatus = other.ParameterStatus;
                ParameterFlags = other.ParameterFlags;
                
                RangeValid = other.RangeValid;
                RangeMin = other.RangeMin;
                RangeMax = other.RangeMax;
                AlarmLimitsValid = other.AlarmLimitsValid;
                AlarmLowerLimits = other.AlarmLowerLimits;
                AlarmUpperLimits = other.AlarmUpperLimits;
                AbsTimeStampValid = other.AbsTimeStampValid;
                AbsTimeStamp = other.AbsTimeStamp;
                DeviceType = other.DeviceType;
                DeviceSlot = other.DeviceSlot;
            }
            catch (Exception ex)
            {
                _logger.Error("Error in Update.", ex);
            }

            return statusChanged;
        }

        /// <summary>
        /// Builds 0x11C2: validity bits 0xC0 (Validity 3), TransducerDisconnected 0x1000, ChannelOn
        /// 0x100, and 0x02 in the inop bits (Inop 2); ModulePluggedIn and ParameterStatus stay
        /// clear.
        /// </summary>
        public void SetNotPresentStatus()
        {
            ushort value = SpiParameterStatusWord.StatusMask_ValidityState | SpiParameterStatusWord.StatusMask_TransducerDisconnected | SpiParameterStatusWord.StatusMask_ChannelOn | 0x02;
            ParameterStatus = new SpiParameterStatusWord(value);
        }

        public override string ToString()
        {
            // Only NBP and ABP print the systolic/diastolic pair, with Value in parentheses; the
            // "UTC" label is printed whatever the Kind of TimeStamp is.
            if (DataType == SpiDataCode.NBP || DataType == SpiDataCode.ABP)
            {
                return "(" + TimeStamp.ToString("yyyy-MM-dd HH:mm:ss,fff") + " UTC) DataType: " + DataType.ToString() + ", Unit: " + UnitType.ToString() +
                    ", Value: " + SystolicValue.ToString() + "/" + DiastolicValue.ToString() + " (" + Value.ToString() + ")";
            }
            else
            {
                return "(" + TimeStamp.ToString("yyyy-MM-dd HH:mm:ss,fff") + " UTC) DataType: " + DataType.ToString() + ", Unit: " + UnitType.ToString() +
                    ", Value: " + Value.ToString();
            }
        }

        /// <summary>
        /// True for nine pressure codes, more than the two that ToString prints as pairs.
        /// </summary>
        public static bool IsBloodPressure(SpiDataCode dataCode)
        {
            if (dataCode == SpiDataCode.NBP || dataCode == SpiDataCode.ABP || dataCode == SpiDataCode.AWP ||
                dataCode == SpiDataCode.ART || dataCode == SpiDataCode.RAP || dataCode == SpiDataCode.LAP || dataCode == SpiDataCode.PAP || dataCode == SpiDataCode.PAWP || dataCode == SpiDataCode.CVP)
                return true;

            return false;
        }

    }


    [DataContract]
    public class SpiWaveData
    {
        public SpiWaveData()
        {
            
        }
        [DataMember]
        public DateTime TimeStamp { get; set; }
        [DataMember]
        private int _dataType;
        public SpiDataCode DataType
        {
            get { return (SpiDataCode)_dataType; }
            set { _dataType = (int)value; }
        }

        [DataMember]
        private int _unitCode;
        public SpiUnitCode UnitType
        {
            get { return (SpiUnitCode)_unitCode; }
            set { _unitCode = (int)value; }
        }
        /// <summary>
        /// SamplePeriod_uS and TimeStamp_uS are public fields, not properties, but are still data
        /// members.
        /// </summary>
        [DataMember]
        public uint SamplePeriod_uS;

        [DataMember]
        public ulong TimeStamp_uS;

        [DataMember]
        public double[] Values { get; set; }

        [DataMember]
        public SpiParameterStatusWord ParameterStatus { get; set; }

        [DataMember]
        public bool RangeValid { get; set; }

        [DataMember]
        public double RangeMin { get; set; }

        [DataMember]
        public double RangeMax { get; set; }

        [DataMember]
        public VitalSignsDeviceType DeviceType { get; set; } = VitalSignsDeviceType.NoDevice;

        [DataMember]
        public VitalSignsDeviceSlot DeviceSlot { get; set; }



        public override string ToString()
        {
            // A null Values array prints an empty sample count.
            return "(" + TimeStamp.ToString("yyyy-MM-dd HH:mm:ss,fff") + " UTC) DataType: " + DataType.ToString() + ", Unit: " + UnitType.ToString() +
                    ", Num.samples: " + Values?.Length;
        }


        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(SpiWaveData));
    }

    /// <summary>
    /// Wraps a 16-bit status word; each getter masks and shifts one field: bits 0–1 inop, 3–4
    /// alarm, 5 vital, 6–7 validity, 8 channel on, 10 calibration, 11 test mode, 12 transducer
    /// disconnected, 13 module plugged in, 14 channel alarms, 15 parameter status. Bits 2 and 9
    /// have no mask.
    /// </summary>
    [DataContract]
    public struct SpiParameterStatusWord
    {
        public const ushort StatusMask_InopState = 0x03;
        public const ushort StatusMask_Alarm = 0x18;
        public const ushort StatusMask_VitalParameter = 0x20;
        public const ushort StatusMask_ValidityState = 0xC0;
        public const ushort StatusMask_ChannelOn = 0x100;  
        public const ushort StatusMask_CalibrationActive = 0x400;  
        public const ushort StatusMask_TestModeActive = 0x800;
        public const ushort StatusMask_TransducerDisconnected = 0x1000;
        public const ushort StatusMask_ModulePluggedIn = 0x2000;
        public const ushort StatusMask_ChannelAlarmsOn = 0x4000;
        public const ushort StatusMask_ParameterStatus = 0x8000;
        /// <summary>
        /// 0x0400 | 0x0800 | 0x1000 | 0x4000 = 0x5C00.
        /// </summary>
        public const ushort StatusMask_ParamterStatusFlags = StatusMask_CalibrationActive | StatusMask_TestModeActive | StatusMask_TransducerDisconnected | StatusMask_ChannelAlarmsOn;
        /// <summary>
        /// 0x0100 | 0x2000 | 0x8000 = 0xA100, the same word TestSetGoodStatus writes.
        /// </summary>
        public const ushort StatusMask_ParamterGoodStatus = StatusMask_ChannelOn | StatusMask_ModulePluggedIn | StatusMask_ParameterStatus;


        public SpiParameterStatusWord(ushort psw)
        {
            _value = psw;
        }

        [DataMember]
        private ushort _value;
        public ushort StatusWord
        {
            get { return _value; }
            set { _value = value; }
        }

        // clears the ValidityStatus warning and the Inop state
        //    0 - valid
        // 0x40 - valid, but some warning
        // 0x80 - measurement temporally unavailable
        // 0xC0 - invalid
        public void TestClearWarning()
        {
            // Clears mask 0xC3, e.g. 0x11C2 becomes 0x1100.
            _value = (ushort)(_value & ~(StatusMask_ValidityState | StatusMask_InopState));
        }

        public void TestSetGoodStatus()
        {
            // Replaces the whole word, so alarm, transducer and all other bits are dropped.
            _value = (ushort)(StatusMask_ParameterStatus | StatusMask_ModulePluggedIn | StatusMask_ChannelOn);
        }

        public SpiInopState Inop
        {
            get { return (SpiInopState)(_value & StatusMask_InopState); }
        }
        public SpiAlarmStatus Alarm
        {
            // E.g. 0x0010, which a NIRS channel in alarm sets, gives (0x10 >> 3) = 2.
            get { return (SpiAlarmStatus)((_value & StatusMask_Alarm) >> 3); }
        }

        public bool VitalParameter
        {
            get { return ((_value & StatusMask_VitalParameter) >> 5 ) != 0; }
        }
        public SpiValidityState Validity
        {
            get { return (SpiValidityState)((_value & StatusMask_ValidityState) >> 6); }
        }
        public bool ChannelOn
        {
            get { return ((_value & StatusMask_ChannelOn) >> 8) != 0; }
        }
        public bool CalibrationActive
        {
            get { return ((_value & StatusMask_CalibrationActive) >> 10) != 0; }
        }
        public bool TestModeActive
        {
            get { return ((_value & StatusMask_TestModeActive) >> 11) != 0; }
        }
        public bool TransducerConnected
        {
            // The bit marks disconnection, so a clear bit, as in an all-zero word, reads as
            // connected.
            get { return ((_value & StatusMask_TransducerDisconnected) >> 12) == 0; }
        }
        public bool ModulePluggedIn
        {
            get { return ((_value & StatusMask_ModulePluggedIn) >> 13) != 0; }
        }
        public bool ChannelAlarmsOn
        {
            get { return ((_value & StatusMask_ChannelAlarmsOn) >> 14) != 0; }
        }
        public bool ParameterOn
        {
            get { return ((_value & StatusMask_ParameterStatus) >> 15) != 0; }
        }

        public override string ToString()
        {
            // ChannelOn, CalibrationActive, ChannelAlarmsOn and ParameterOn are not printed.
            return "Inop: " + Inop.ToString() + ", Alarm: " + Alarm.ToString() + ", Vital: " + VitalParameter.ToString() + ", Validity: " + Validity.ToString()
                + ", TestMode: " + TestModeActive.ToString() + ", TransducedConnected: " + TransducerConnected.ToString() + ", ModulePluggedIn: " + ModulePluggedIn.ToString();
        }
    }

    /// <summary>
    /// Unpacks a 16-bit flags word, e.g. 0x0215 gives 5 records, acquisition mode 1, measurement
    /// mode 2 and resting update mode 0; bit 7 and bits 11–15 are read by no getter.
    /// </summary>
    [DataContract]
    public struct SpiNuFixedFlags
    {
        [DataMember]
        private ushort _value;

        public SpiNuFixedFlags(ushort flags)
        {
            _value = flags;
        }

        public ushort NumSpiNumericRecords
        {
            // 4 bits LSB starting at 0
            get { return (ushort)(_value & 0xF); }
        }
        public SpiAcquisitionMode AcquisitionMode
        {
            // 3 bits starting at 4
            get { return (SpiAcquisitionMode)((_value & 0x70) >> 4); }
        }
        public SpiMeasurementMode MeasurementMode
        {
            // 2 bits starting at 8
            get { return (SpiMeasurementMode)((_value & 0x300) >> 8); }
        }
        public ushort RestingDisplayNumericUpdateMode
        {
            // 1 bit starting at 10
            get { return (ushort)((_value & 0x400) >> 10); }
        }

        public override string ToString()
        {
            return "AcquisitionMode: " + AcquisitionMode.ToString() + ", MeasurementMode: " + MeasurementMode.ToString() + ", NumRecords: " + NumSpiNumericRecords.ToString();
        }
    }

    #endregion
}
