using CMSData;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace VitalSignsCommon
{
    // Generic status type for use in all Vital Signs devices.
    // Must support this minimum set of types.
    public enum VS_ConnStateChangeType
    {
        /// <summary>
        /// Status is 0, so a default-initialised change type reads as a plain status change.
        /// </summary>
        Status=0,
        SerialError =1,
        SerialPort =2,
        License =3,
        // Names 007 uses
        VS_CONN_STATE = Status, VS_OPEN_COM_PORT_ERROR = SerialError, VS_SETTINGS = SerialPort, VS_LICENSE_CONFIG = License
    }

    // Used by VS_ConnStateChangeType
    public enum VS_SerialIO_Error
    {
        /// <summary>
        /// NoError is 0, so a default value means success.
        /// </summary>
        NoError = 0,
        ComPortAlreadyOpen = 1,
        ComPortPropertiesInvalid = 2,
        ComPortNameInvalid = 3,
        UnknownError =4,
        // Names 006 and 007 use
        OK = NoError, No = NoError,
        VS_ERROR_COM_PORT_ALREADY_OPEN = ComPortAlreadyOpen, VS_ERROR_COM_PORT_INVALID_PROPERTIES = ComPortPropertiesInvalid,
        VS_ERROR_COM_PORT_NAME_INVALID = ComPortNameInvalid, VS_ERROR_UNKNOWN = UnknownError
    }

    /// <summary>
    /// NoChange is 0, the default; the members after it count up from 1.
    /// </summary>
    public enum VS_StatusChanged
    {
        NoChange = 0,
        NotConnected,
        TryConnecting,
        Connecting,
        Connected,
        Disconnecting,
        Disconnected,
        COMMS_Lost,
        ParameterStatus,
        // Names 007 and 045 use; 045 counts MESSAGE_DEVICE_CONNECTED..CONNECTING_SIGNAL_DETECTION as connected.
        VS_NOT_CONNECTED = NotConnected, VS_TRY_CONNECTING = TryConnecting, VS_CONNECTING = Connecting, VS_CONNECTED = Connected,
        VS_DISCONNECTING = Disconnecting, VS_DISCONNECTED = Disconnected, VS_COMMS_LOST = COMMS_Lost,
        MESSAGE_DEVICE_CONNECTED = Connected, MESSAGE_DEVICE_CONNECTING_SIGNAL_DETECTION = Connected,
        // 006: status of a type with no device
        Not_OK = 9
    }

    public enum VSsimple_ConnectState
    {
        NotConnected = 0,
        Connected,
        DisconnectRequested,
        Disconnected
    }

    /// <summary>
    /// NoDevice is set apart at 1000, so new device types can be added after ArticSun without
    /// touching it.
    /// </summary>
    public enum VitalSignsDeviceType
    {
        AllDeviceTypes,
        PhilipsV24serial,
        InvosNirs5100C,
        PhilipsMPseries,
        ForeSightOximeter2000,
        GiraffeIncubator,
        CaminoICP,
        EGOS600,
        ArticSun,
        // Names the other parts use: 045 (config "COM15,PhilipsV_VS"), 006 (VSDT_*), 007 (VS_*), 026.
        // Each names a device above, so the ints that travel between the parts stay the same.
        PhilipsV_VS = PhilipsV24serial, VSDT_CMS = PhilipsV24serial, VS_LIFECARE_PATIENTMONITOR = PhilipsV24serial,
        Philips_MDS = PhilipsMPseries, VSDT_MDS = PhilipsMPseries, VS_PATIENTMONITOR = PhilipsMPseries,
        NirsInvos = InvosNirs5100C, VSDT_NIRS = InvosNirs5100C, VS_INVOS_NIRS = InvosNirs5100C,
        ForeSightNirs = ForeSightOximeter2000, VSDT_FSoximeter = ForeSightOximeter2000, VS_FORESIGHT_NIRS = ForeSightOximeter2000,
        GiraffeIncubator_VS = GiraffeIncubator, VSDT_GiraffeIncubator = GiraffeIncubator, VS_GIRAFFE_INCUBATOR = GiraffeIncubator,
        VSDT_CaminoICP = CaminoICP, VS_CAMINO_ICP_MONITOR = CaminoICP,
        NirsEGOS600 = EGOS600, VSDT_EGOS600 = EGOS600, VS_EGOS600 = EGOS600,
        VSDT_ArticSun = ArticSun, VS_ARCTICSUN_PATIENTMONITOR = ArticSun,
        // A failed Enum.TryParse gives 0, so the "unknown" names are 0 as well.
        unknown = AllDeviceTypes, Unknown = AllDeviceTypes, VS_UNKNOWN_DEVICE = AllDeviceTypes,
        // Types without a driver here (045 catch-all, 006 config groups and Stratus devices).
        GenericNirs = 9,
        OTHER,
        VitalSigns,
        Nirs,
        T505_326AC_WAVE,
        T505_326AC_RPM,
        T505_326AC_NELLCOR,
        T503_CTEMP,
        T503_YSTEMP,
        T509_FORE,
        T509_BACK,
        T509_MIDFORE,
        T505_STRATUS_AMP,
        NoDevice = 1000,
        VS_NO_DEVICE = NoDevice,
    }

    /// <summary>
    /// NoSlotAssigned is 0, so a default value means no slot.
    /// </summary>
    public enum VitalSignsDeviceSlot
    {
        NoSlotAssigned,
        VS_1_Slot,
        VS_2_Slot,
        NIRS_Slot,
        // Names the other parts use (006, 007, 026, 045) for the same slots.
        Unset = NoSlotAssigned,
        Slot1 = VS_1_Slot, VS_SLOT_1 = VS_1_Slot, PrimaryVSonBedLeftPort = VS_1_Slot,
        Slot2 = VS_2_Slot, VS_SLOT_2 = VS_2_Slot, SecondaryVSonBedRightPort = VS_2_Slot,
        Slot3 = NIRS_Slot, SlotNirs = NIRS_Slot, VS_NIRS_SLOT = NIRS_Slot, NirsOnBedSerialPort = NIRS_Slot,
        VS_ALL = 4,
        Prio
    }

    /// <summary>
    /// Open reports errors twice: straight away from its return value, and later through
    /// GetLastOpenResult, because the open completes on another thread.
    /// </summary>
    public interface IVitalSignsDevice
    {
        // Specifies the physical slot this object is associated with; i.e. VS_1_Slot, VS_2_Slot or NIRS_Slot
        VitalSignsDeviceSlot DeviceSlot{get;}

        // Specifies the type of this device
        VitalSignsDeviceType DeviceType { get; }

        // Specifies COM port, or the physical USB port; i.e. COM3
        string ComPort { get; }

        /////////////////////////////////////////////////////////////////////////
        // Open device for use. This requires full specification of the Com port
        // used for communicating with this device.
        VS_SerialIO_Error Open(VitalSignsDeviceSlot deviceSlot, string comPort);

        // Returns the status of the last result of Open(), which is carried
        // out in a deferred manner in a different thread.
        VS_SerialIO_Error GetLastOpenResult(out string errorMessage);

        /////////////////////////////////////////////////////////////////////////
        // Close device, requires subsequent Open to use
        void Close();

        /////////////////////////////////////////////////////////////////////////
        // Subscribe through SDN
        void SubScribe(List<SpiDataCode> subscribeToList);

        // new NewSpiDataEvent will be fired for each new reading of subscribed parameters.
        // The getter getter function GetAllNumericParameters() will reflect the changee.
        event EventHandler<SpiDataEventArgs> NewSpiDataEvent;

        // New StatusChangedEvent will fire for each change in Device connection status
        // Note that this event is redundant with the Status property
        event EventHandler<VitalSignsStatusChangedEventArgs> StatusChangedEvent;

        // New StratusNotifyEvent will fire for each NEW notification issued
        // Note that this event is duplicative with the Notifications property -- retained for 
        // compatibility with older implementations.
        event EventHandler<VS_StratusNotifyEventArgs> StratusNotifyEvent;

        // Gets all latest subscribed paramter data
        List<SpiNumericData> GetAllNumericParameters();

        // Gets the latest Status value
        VS_StatusChanged GetStatus();

        // Response to Connect request
        void SetOpenStratusAmpPortResponse(bool response);

        // Passes data to instrument for conversion to WaveDataSample and queueing for transmission to Acquisition Handler ( Device Worker )
        void SetRecievedDataFromStratusAmp(UInt64 sampleCounter, byte[] rx_data);

        /// <summary>
        /// Switches capture of received data on or off; the capture header format is
        /// VS_DataCaptureHeader.
        /// </summary>
        void EnableDataCapture(bool enable);
    }

    public enum SpiMeasurementMode
    {
        /// <summary>
        /// Aperiodic is 0 and so is the default mode.
        /// </summary>
        Aperiodic =0,		// each sample is time triggered, that means new data are provided with defined update rate
		Periodic1sec,		// each sample is time triggered and aligned to the 1 sec interval
		Periodic1_12sec		// each sample is time triggered and aligned to the 12 sec interval
    };
    
    // SpiAcquisitionMode
    // This specifies how samples are gathered in given time period
    public enum SpiAcquisitionMode 
    {
		PerformAveraging=0,	    // it is performed an averaging
		MaximumAbsoluteValue	// it is performed the stripping of the max value
    };

    // Currently only NO_ALARM, YELLOW_ALARM and RED_ALARM are used.
    public enum SpiAlarmStatus 
    {
	    /// <summary>
	    /// Values rise with severity, so comparing them orders alarms from none up to red.
	    /// </summary>
	    NoAlarm=0,			// no alarm condition
	    ShortYellowAlarm=1,	// "short" (transitory) yellow condition
        YellowAlarm=2,		// "stable" (at least 3 sec.) yellow condition
        RedAlarm=3,			// red condition
    };

    public enum SpiValidityState
    {
        /// <summary>
        /// Valid is 0, so a default value counts as valid data.
        /// </summary>
        Valid =0,					//data are valid
        InvalidQuestionable = 1,	// data may be questionable, application may decide to use or not
		InvalidUseless = 2,			// for example general communication error
		NotAvailable = 3			// measurement not available (planned/expected)
    };

    /// <summary>
    /// Pack = 1 removes padding, so the fields sit back to back: 1 + 1 + 2 + 8 = 12 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VS_DataCaptureHeader
    {
        public byte H1;  // should be 0x55
        public byte H2;  // should be 0xAA
        /// <summary>
        /// Kept in step with the struct size; changing a field without updating this value and the
        /// capture code breaks reading the capture.
        /// </summary>
        public short DataLen;  // Should be 16.  When adding data, ensure update here and in DataCapture or else will not work.
        /// <summary>
        /// Filled from DateTime.Now ticks (100 ns units); this is local time, not UTC.
        /// </summary>
        public long TimeStampTicks;  // ticks from DateTime.Now
    }

    // Result message values (standard data label code)
    public enum SpiDataCode
    {
        // 0 is what the mappings return for "no code"
        NONE = 0,
        // Monitor Data codes
        [Description("non-specific label for ECG")]ECG	= 1<<2	,
        [Description("Lead I - ECG specific label")]I = 2<<2,
        [Description("Lead II - ECG specific label")]II = 3<<2,
        [Description("Lead III - ECG specific label")]III = 4<<2,
        [Description("Augmented lead aVL")]aVL = 5<<2,
        [Description("Augmented leads aVR")]aVR = 6<<2,
        [Description("Augmented leads aVF")]aVF = 7<<2,
        [Description("Chest lead V")]V = 8<<2,
        [Description("one additional lead for 5 lead cable")]MCL1 = 9<<2,
        [Description("Heart Rate")]HR = 10<<2,
        [Description("Pulse Rate")]PULSE = 11<<2,
        [Description("non-specific label for Pressure 1")]P1 = 12<<2,
        [Description("non-specific label for Pressure 2")]P2  = 13<<2,
        [Description("non-specific label for Pressure 3")]P3= 14<<2,
        [Description("non-specific label for Pressure 4")]P4 = 15<<2,
        [Description("Specific pressure label - Arterial Blood Pressure")]ABP = 16<<2,
        [Description("Specific pressure label -  Central Venuous Pressure")]CVP = 17<<2,
        [Description("Specific label - Left Atrial Pressure")]LAP = 18<<2,
        [Description("Specific label - Pulmonary Artery Pressure")]PAP = 19<<2,
        [Description("Specific label - Intra Cranial Pressure")]ICP = 20<<2,
        [Description("Specific label - Intra-Uterine Pressure")]IUP = 21<<2,
        [Description("Non-invasive Blood Pressure")]NBP = 22<<2,
        [Description("Respiration wave/rate - transthoracic impedance")]RESP = 23<<2,
        [Description("Airway respiration rate - airway measurement")]AWRR = 24<<2,
        [Description("Non-specific temperature 1")]T1 = 25<<2,
        [Description("Non-specific temperature 2")]T2 = 26<<2,
        [Description("Carbon dioxide wave (airway)")]CO2 = 27<<2,
        [Description("End-tidal CO2 ")]ETCO2 = 28<<2,
        [Description("Inspiratory minimum CO2")]IMCO2 = 29<<2,
        [Description("Cutaneous partial pressure CO2")]CPCO2 = 30<<2,
        [Description("Cardiac output")]C_O = 31<<2,
        [Description("Pulmonary artery wedge pressure")]PAWP = 32<<2,
        [Description("Blood temperature - delivered by C.O.")]Tblood = 33<<2,
        [Description("VPB Rate")]VPB = 34<<2,
        [Description("Arrhythmia Rhythm status message")]RHYTHM = 35<<2,
        [Description("Arrhythmia Ectopic beat status")]ECTOP = 36<<2,
        [Description("Fractional Inspired Oxygen")]FIO2 = 37<<2,
        [Description("Cutaneous Partial Pressure Oxygen")]CPO2 = 38<<2,
        [Description("Oxygen saturation (%)")]SO2 = 39<<2,
        [Description("Specific Pressure Label -  Arterial Blood Pressure")]ART = 40<<2,
        [Description("Specific Pressure Label -  Right Atrial Blood Pressure")]RAP = 41<<2,
        [Description("Specific Pressure -  Aortic Blood Pressure]")]Ao = 42<<2,
        [Description("Delta Temperature between non-spec. temperature labels")]T1_T2 = 43<<2,
        [Description("PLETH wave as delivered by the PLETH parameter")]PLETH = 44<<2,
        [Description("Auxiliary Wave/Parameter")]AUX = 45<<2,
        [Description("ST parameter - value ST1")]ST1 = 46<<2,
        [Description("Percent Oxyhemoglobin Saturation - Arterial")]SaO2 = 47<<2,
        [Description("Percent Oxyhemoglobin Saturation - Venous")]SvO2 = 48<<2,
        [Description("ST parameter - value ST2")]ST2 = 49<<2,
        [Description("ST parameter - value ST3")]ST3 = 50<<2,
	    [Description("Airway Pressure Wave")]AWP = 51<<2,
        [Description("Peak Inpiratory Pressure")]PIP = 52<<2,
        [Description("Tidal Volume")]TV = 53<<2,
        [Description("Airway Flow Wave")] AWF = 54<<2,
        // MP 24 specific
        [Description("Specific Pressure - Cerebral Perfusion Pressure")]CPP = 63<<2,
        /// <summary>
        /// From here the codes are plain decimals above 800, out of reach of any index &lt;&lt; 2
        /// code used above, which stops at 252.
        /// </summary>
        [Description("NIRS Regional Oxygen Saturation (blood) rSO2")]rSO2_1 = 801,
        [Description("NIRS Regional Oxygen Saturation (blood) rSO2")]rSO2_2 = 802,
        [Description("NIRS Regional Oxygen Saturation (blood) rSO2")]rSO2_3 = 803,
        [Description("NIRS Regional Oxygen Saturation (blood) rSO2")]rSO2_4 = 804,

        [Description("Realtive air humidity")]Humidty = 810,
        [Description("Weight")] Weight = 811,
        [Description("Oxygen measurement (in environment")]Oxy = 812,
        [Description("Air temperature")]TAIR = 813,
        THI_1 = 814,
        THI_2 = 815,
        THI_3 = 816,
        THI_4 = 817,
        deltaCHB_1 = 818,
        deltaCHB_2 = 819,
        deltaCHB_3 = 820,
        deltaCHB_4 = 821,

        deltaCHBO2_1 = 822,
        deltaCHBO2_2 = 823,
        deltaCHBO2_3 = 824,
        deltaCHBO2_4 = 825,

        deltaCtHB_1 = 826,
        deltaCtHB_2 = 827,
        deltaCtHB_3 = 828,
        deltaCtHB_4 = 829,

        TWater_Outlet = 830,
        TWater_Inlet = 831,
        Flow_Rate = 832,

        // EGOS600 code families: channel n (0..3) is the "1" code + n.
        cNI1 = 840,
        OXYSIGL1 = 844,
        RGPH1 = 848,
        CMSIGL1 = 852,
        GRL1 = 856,

        PapSystolic = 860,
        PapDiastolic = 861,
        MdsICP = 862,
        MdsMean1 = 863,

        // Names the other parts use (045, 006) for the codes above. 045's BP hardware channels
        // (1004/1055 NBP, 1057 ABP, 1059 PAP) read ArtSystolic as ABP and ArtDiastolic as PAP.
        HeartRate = HR, Pulse = PULSE, Pleth = PULSE, RespRate = RESP, RR = RESP, SpO2 = SaO2,
        Temp = T1, TEMPC = T1, Temp2 = T2,
        NbpSystolic = NBP, NibpMean = NBP, ArtSystolic = ABP, ArtDiastolic = PAP,
        GiraffeTemp1 = TAIR, GiraffeHumidity = Humidty, GiraffeOxigen = Oxy, GiraffeWeight = Weight,
        RegionalInvosSaO2 = rSO2_1, CerebralInvosSaO2 = rSO2_2, LeftMuscleInvosSaO2 = rSO2_3, RightMuscleInvosSaO2 = rSO2_4,
        NirsCh1 = rSO2_1, NirsCh2 = rSO2_2, NirsCh3 = rSO2_3, NirsCh4 = rSO2_4,
        TempArticSunInletWater = TWater_Inlet, TempArticSunOutletWater = TWater_Outlet, FlowRateArticSunWaterCool = Flow_Rate,
        NirsTissueSaO2Channel1 = cNI1, NirsTissueSaO2Channel2 = cNI1 + 1, NirsTissueSaO2Channel3 = cNI1 + 2, NirsTissueSaO2Channel4 = cNI1 + 3,
        NirsTissueHHChannel1 = THI_1, NirsTissueHHChannel2 = THI_2, NirsTissueHHChannel3 = THI_3, NirsTissueHHChannel4 = THI_4,
        NirsTissueO2HHChannel1 = deltaCHBO2_1, NirsTissueO2HHChannel2 = deltaCHBO2_2, NirsTissueO2HHChannel3 = deltaCHBO2_3, NirsTissueO2HHChannel4 = deltaCHBO2_4,
        NirsTissueHbtChannel1 = deltaCtHB_1, NirsTissueHbtChannel2 = deltaCtHB_2, NirsTissueHbtChannel3 = deltaCtHB_3, NirsTissueHbtChannel4 = deltaCtHB_4,
        NirsTissueO2LHChannel1 = deltaCHB_1, NirsTissueO2LHChannel2 = deltaCHB_2, NirsTissueO2LHChannel3 = deltaCHB_3, NirsTissueO2LHChannel4 = deltaCHB_4,

        /// <summary>
        /// These take their values from the low 16 bits of the matching NuLabelId codes: 0x000250CC
        /// gives 0x50CC.
        /// </summary>
        [Description("Transcutaneous Carbon Dioxide Partial Pressure")]NOM_CO2_TCUT=0x50CC,
        [Description("Transcutaneous Oxygen Partial Pressure")] NOM_O2_TCUT = 0x50D0,
        
        //
        // ECG PHILIPS WAVEFORM (MAGICECG)
        //                       
                                                     
        FIRST_WAVE_DATACODE = 0x20000, 
        // LEAD I
        NLS_NOM_ECG_ELEC_POTL_I = 131329, 
        // LEAD II
        NLS_NOM_ECG_ELEC_POTL_II = 131330, 
        // LEAD III
        NLS_NOM_ECG_ELEC_POTL_III = 131389, 
        // PLETH WAVEFORM
        NLS_NOM_PULS_OXIM_PLETH = 150452, 
        // ABP WAVEFORM

        NLS_NOM_PRESS_BLD_ART_ABP = 150036, 
        // CVP WAVEFORM
        NLS_NOM_PRESS_BLD_VEN_CENT = 150084, 
        // RESP WAVEFORM
        NLS_NOM_RESP = 151552, 
        // CO2 WAVEFORM
        NLS_NOM_AWAY_CO2 = 151724, 
        // AIRWAY PRESSURE WAVEFORM
        NLS_NOM_PRESS_AWAY = 151792,        
        // AIRWAY FLOW WAVEFORM
        NLS_NOM_FLOW_AWAY = 151764,
    };

    // Exactly matches CPMA definition

    public enum SpiInopState
    {
        /// <summary>
        /// NoInop is 0; values rise as the signal gets worse.
        /// </summary>
        NoInop = 0,
		SoftInop = 1,	// the patient parameter quality is reduced
		HardInop = 2,	// No acceptable signal for patient parameter. No calculation performed
        SevereInop = 3	// Patient condition or set-up select so that parameter is not valid
    };

    // prefixes in the units don't really make a difference, just improve readability.   the translation from/to the standard safs code depends on the whole set.
    public enum SpiUnitCode			/*		decimal												*/
    {								/*		value												*/
	    /// <summary>
	    /// Written as n &lt;&lt; 0, so each code is just n; cm = 1 and mmHg = 12.
	    /// </summary>
	    [Description("centimeter")]         cm		=	(1<<0)	,/*		0x0001 measure for Body Height, CVP			*/
	    [Description("kilograms")]	    kg		=	(2<<0)	,/*		0x0002 unit for weight							*/
        [Description("milli-osmoles")]	mOsm	=	(3<<0)	,/*		0x0003 used to quantify the osmolarity of blood	*/
        [Description("hours")]	    hrs		=	(4<<0)	,/*		0x0004 used to measure the time					*/	
        [Description("liter per minute; used for MINVOL, C.O.")]	lmin	=	(5<<0)	,/*		0x0005							*/	
        [Description("milli-liter")]   ml		=	(6<<0)	,/*		0x0006 used for C.O., Urine, BS, Fluid balance	*/		
        [Description("square meters; used for the Body Surface Area")]   m2		=	(10<<0)	,/*		0x000A unit for the Body Surface Area			*/		
        [Description("beats per minute; used for HR, PULSE")]   bpm		=	(11<<0)	,/*		0x000B used for HR, PULSE						*/		
        [Description("unit for pressures")]   mmHg		=	(12<<0)	,/*		0x000C unit for pressures						*/		
        [Description("percentage")]   percent	=	(14<<0)	,/*		0x000E used for the SpO2 parameter				*/		
        [Description("cmH2O; used for pressure units")]   cmH2O	=	(18<<0)	,/*		0x0012 used in RESP and AWAY parameters			*/		
        [Description("respirations per minute")]   rpm		=	(19<<0)	,/*		0x0013 used for resp rate.						*/		
        [Description("degrees Celsius")]   degC	=	(28<<0)	,/*		0x001C uintit for temperatures					*/		
        [Description("kilo-Pascal; used for gas and pressure parameters")]   kPa		=	(29<<0)	,/*		0x001D used for gas and pressure parameters		*/		
        [Description("hecto-Pascal; unit for pressures")]   hPa		=	(30<<0)	,/*		0x001E unit hectoPascal for pressures			*/		
        [Description("millibar; unit for pressures")]   mbar	=	(31<<0)	,/*		0x001F unit for pressures						*/
	    [Description("degrees Fahrenheit")]   degF	=	(33<<0)	,/*		0x0021 uintit for temperatures					*/		
	    [Description("milli-liters per hour")]   mlH	=	(34<<0)	,/*		0x0022 used for BS								*/		
        [Description("grams; used for weight")] g	=	(43<<0)	,/*		0x002B unit for weight							*/		
        [Description("sqare inches; used for Body Surface Area")] in2	=	(44<<0)	,/*		0x002C unit for Body Surface Area				*/		
        [Description("Unit indication near the 1mV bar in the ECG waves")] u1mV	=	(45<<0)	,/*		0x002D used for the ECG							*/		
        [Description("Unit indication near the gain bar in the RESP wave")] u1Ohm	=	(46<<0)	,/*		0x002E used for the RESP						*/		
        [Description("Unit indication for the Z0 display")] Ohms	=	(47<<0)	,/*		0x002F unit for the Z0 respiration display		*/		
        [Description("minutes")] min	=	(48<<0)	,/*		0x0030 used to measure the time					*/		
        [Description("meter")] m		=	(49<<0)	,/*		0x0031 unit for the Body Height					*/		
        [Description("millimeters for ST Segment analysis")] mm		=	(50<<0)	,/*		0x0032 used for the ST Analysis			*/		
        [Description("millivolts for ST Segment analysis")] mV		=	(51<<0)	,/*		0x0033 used for the ST Analysis			*/		
        [Description("seconds")] sec	=	(53<<0)	,/*		0x0035 used to measure the time					*/		
        [Description("Volts")] V		=	(54<<0)	,/*		0x0036 used for FENVEZA parameter					*/		
        [Description("liter; used for TV, VC")] l		=	(55<<0)	,/*		0x0037 used for TV, VC							*/		
        [Description("l/sec; used for AWF")] lsec	=	(57<<0)	,/*		0x0039 used for RESP and AWF parameters			*/		
        [Description("Hertz - used for the HF Ventilation Frequency and for FENVEZA")] Hz		=	(59<<0)	,/*		0x003B used for the HF Ventilation Frequency	*/		
        [Description("microvolts for ST Analysis")] uV		=	(60<<0)	,/*		0x003C used for ST Analysis						*/		
        [Description("picowatt: Used by the FENVEZA parameter")] pW		=	(61<<0)	,/*		0x003D used for the FENVEZA parameter				*/		
        [Description("nanowatt: Used by the FENVEZA parameter")] nW		=	(62<<0)	,/*		0x003E used for the FENVEZA parameter				*/		
        [Description("% of packed cell volume. Used by the HCT (Hematocrit) parameter")] percentPCV =	(64<<0)	,/*		0x0040 used for the HCT (Hematocrit) parameter	*/		
        [Description("Used by the Hemoglobin parameter (HGB)")] g_l		=	(65<<0)	,/*		0x0041 used for the Hemoglobin parameter		*/		
        [Description("Unit for the WBC (Wide Blood Cell) parameter.")] u1_nl	=	(69<<0)	,/*		0x0045 used for the WBC (Wide Blood Cell) parameter.*/		
        [Description("Milli-Equivalents unit.")] mEq	=	(70<<0)	,/*		0x0046 used for blood gas parameters			*/		
        [Description("Milli-Mol. Used by various blood parameters.")] mmol	=	(74<<0)	,/*		0x004A used for various blood parameters		*/		
        [Description("kilo Ohms (unit indication for fenveza electrode impedance).")] kOhm	=	(80<<0)	,/*		0x0050 used for the fenveza electrode impedance	*/		
        [Description("Milli-Ampere - Used by the TOF Watch parameter.")] mA		=	(82<<0)	,/*		0x0052 unit for the TOF Watch parameter.		*/		
        [Description("Micro-Coulomb - Used by the TOF Watch parameters.")] uC		=	(83<<0)	,/*		0x0053 used for the TOF Watch parameters		*/		
        [Description("Micro-Seconds - Used by the TOF Watch parameter.")] usec	=	(84<<0)	,/*		0x0054 used for the TOF Watch parameter.		*/		
        [Description("Decibel - Used by the Aspect A-2000 box.")] dB		=	(85<<0)	,/*		0x0055 unit for the Aspect A-2000 box            */		
        [Description("Milli-Seconds.")] msec	=	(86<<0)	,/*		0x0056 unit for the mechanical ventilation.		*/		   
        /// <summary>
        /// Set as a literal integer, outside the small run of n &lt;&lt; 0 codes above.
        /// </summary>
        [Description("micro-mol per liter.")] μmolperL	=	4723	,//-- specify as integer instead

        /// <summary>
        /// 61441 = 0xF001, far above the other unit codes.
        /// </summary>
        [Description("count as a dimension.")] count    = 61441, // = ‘count’ in DIM column
        // MDS reports a dimensionless unit as a count, so dimless is the same code.
        [Description("dimensionless")] dimless = count,
        [Description("raw 16-bit integer value.")] I16 = 61442,

        //instead of an enumeration, the unit of measurement in the official specs is a string (“dimension code” in doc 4222-001, rev.01). 
        // the enum may be useful for code given you have the switch around it
    };
}
