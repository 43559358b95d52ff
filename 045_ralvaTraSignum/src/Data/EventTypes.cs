/*
 * Holds a collection of event type definitions that serves as a settings item, together with a
 * table of fixed Guid identifiers for known event types. Storage comes from the base collection,
 * and FindEventType adds lookup by id. Static predicates sort ids into groups: measurement tool
 * events, camera coverage events and predefined events. The predicates compare only against the
 * static fields, so they need no instance or loaded collection.
 */
using ralvaTra.Patient.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// DataContract makes serialization opt-in, so only members marked DataMember are written. The
    /// properties declared here carry no such mark and are not serialized through this class.
    /// </summary>
    [DataContract]

    public class EventTypes : ACollectionBase<EventType>, ISettingsInfo
    {
        #region Public properties
        /// <summary>
        /// Returns a fixed identifier from InfoTypes instead of anything derived from the elements,
        /// so every instance, empty or full, reports the same settings type.
        /// </summary>
        public Guid InfoType
        {
            get { return InfoTypes.EventTypeCollectionInfo; }
        }

        /// <summary>
        /// A constant key that does not depend on the contents, so all instances share one
        /// UniqueId. It names the kind of settings item, not a particular collection.
        /// </summary>
        public string UniqueId
        {
            get { return "EventTypes"; }
        }

        #endregion // Public properties

        #region Construction/Destruction
      
        public EventTypes() { }
        /// <summary>
        /// Hands the sequence to the base collection, which owns the storage. Clone relies on this
        /// constructor to build its copy.
        /// </summary>
        public EventTypes(IEnumerable<EventType> elements)
            : base(elements)
        {
        }
        #endregion

        #region eventtype statics


        /// <summary>
        /// Each id is static readonly because a Guid cannot be const. Its string is parsed once
        /// during type initialization, so a malformed literal would throw there and make the first
        /// use of any member of the class fail. Guids compare by value, so upper and lower case hex
        /// in these literals produce the same Guid.
        /// </summary>
        public static readonly Guid Annotation = new Guid("6b3f3c11-1889-418e-996d-1d87be33e3a4");

        public static readonly Guid AnnotationDuration = new Guid("f01c9f45-c881-436c-9885-9c55ed28721d");

        public static readonly Guid Arousal = new Guid("2d9a2719-c4eb-4b2b-b09e-69585d8a0652");

        public static readonly Guid Awake = new Guid("aef44e60-9d57-4ad5-88a9-ea8dda52e036");

        public static readonly Guid Blink = new Guid("b2ec1ca4-e1f9-4014-a376-343e84f3bf06");

        public static readonly Guid Bradicardia = new Guid("a25aceb6-b95a-49f5-bc4b-dccb8c9c10b8");

        public static readonly Guid CentralApnea = new Guid("8ef9a82a-e5df-4889-9fc2-7af3f1a9abb2");

        public static readonly Guid CentralHypopnea = new Guid("6d68eb13-4021-4b0b-8a82-ae46bcfda37e");

        public static readonly Guid Classification = new Guid("52e7823d-a5d2-4d53-9d0a-37e3537b5717");

        public static readonly Guid ClassificationDuration = new Guid("65e6c98f-f10c-42c7-8b1f-2940961b62d3");

        public static readonly Guid Drowsy = new Guid("b83bfc94-dd57-4c3f-93a7-c65c6a9eafbb");

        public static readonly Guid EyesClosed = new Guid("45ad9543-a868-40df-9dc5-f3f4078c0ef5");

        public static readonly Guid EyesOpen = new Guid("7691fca2-9a71-43b9-aea7-84915a909dc0");

        public static readonly Guid Fixing = new Guid("a51c5612-64ae-4a5c-9b52-96ee6111c3ee");

        public static readonly Guid Impedance = new Guid("75f82baf-b45a-455c-a2c6-fbe5675be7ce");

        public static readonly Guid KeepFENVEZA = new Guid("e1b1beb0-8437-4eb2-966c-f3b57844bf13");

        public static readonly Guid KeepFENVEZAVideo = new Guid("448f4627-694c-41ce-a2d5-791ac2484ccd");

        public static readonly Guid LimbMovement = new Guid("e8007857-57f7-41ce-9a17-72efa845118b");

        public static readonly Guid Measurement = new Guid("a37bcd40-5d88-4670-aaa2-a487f8914b99");

        public static readonly Guid Medication = new Guid("dfdb4100-0645-4e69-8526-e5c9104b52e0");

        public static readonly Guid MixedApnea = new Guid("cdee9bee-2a4c-437d-919d-2d4092abf566");

        public static readonly Guid MixedHypopnea = new Guid("6d9df65d-0a21-4071-b9dc-7403be12ee56");

        public static readonly Guid Movement = new Guid("fbb01990-aeb6-4f3a-a333-df099992ab08");

        public static readonly Guid ObstructiveApnea = new Guid("139c8c6f-4efc-44f1-ad47-38a9613983c5");

        public static readonly Guid ObstructiveHypopnea = new Guid("2eac4fd6-1895-4388-838b-82fee506c425");

        public static readonly Guid Sample10mi = new Guid("344b8afa-d57a-4b07-805d-5bca5f13eafe");

        public static readonly Guid Seizure = new Guid("284af08c-c275-47cd-addc-3a22e441ccf3");

        public static readonly Guid Spike = new Guid("9f9e2f7a-745f-420c-bfe9-aa7de0fb404a");

        public static readonly Guid SpikeDuration = new Guid("64c3f5d7-5671-479f-8699-32a3c3dba35e");

        public static readonly Guid Tachycardia = new Guid("999c5f8e-ebdd-4cb0-8fc4-ea29ef0ba69f");

        public static readonly Guid FrequencyMeasurementResults = new Guid("8847E519-3A10-478B-8EEC-2B2D0F4B4B10");

        public static readonly Guid FenvezaMeasurementResults = new Guid("933F044D-1FAE-4954-A820-B29B6E2BAD14");

        public static readonly Guid ExcludeEvent = new Guid("DA84B982-EC5E-4D53-ABE4-783D808CB3F2");

        public static readonly Guid ExceptionEvent = new Guid("99FF2609-F72C-4201-B87C-907607F7B71B");

        public static readonly Guid PDR = new Guid("AE9A672B-2A20-4977-9D99-F005DF2007E0");

        public static readonly Guid Prune = new Guid("8DA50534-2E85-47A3-95D6-5D461FFA2285");

        public static readonly Guid PruneDuration = new Guid("B2CBDE9D-ABF2-46AE-BD64-5382DAF3BCFF");

        public static readonly Guid Context = new Guid("e5f9e989-2439-4c5b-bbf8-30edfc9b2237");

        public static readonly Guid Duration = new Guid("4ba7f825-eaf0-45ce-b183-7dfea55c8e3e");

        public static readonly Guid MeasureBox = new Guid("a522bfaf-ed41-439b-a26f-e4ace8813083");

        public static readonly Guid HalfwaveDecomposition = new Guid("0C009604-1ADA-4955-905A-49F5DCC40916");

        public static readonly Guid ClassifactionExport = new Guid("2BF18460-58C7-466A-B525-E12CF99E5EC5");

        public static readonly Guid FrequencyMeasurement = new Guid("691AD87D-B6FC-4C25-93DD-ECF105AC997E");

        public static readonly Guid TimeMeasurement = new Guid("A37BCD40-5D88-4670-AAA2-A487F8914B99");

        public static readonly Guid Disconnected = new Guid("0D2585DF-F75E-4174-85BC-D0AE41D74A87");

        public static readonly Guid RecordingStart = new Guid("53981a1a-d3b1-4fe5-9bfb-1fce8917c6ee");

        public static readonly Guid RecordingStop = new Guid("1d70cfa9-3a33-4a72-8893-15d6b59b5715");

        public static readonly Guid HostOn = new Guid("344de9ed-de60-463a-b3bd-cbb19018bfd0");

        public static readonly Guid HostOff = new Guid("6f1935b4-6f1a-4b74-8ec2-492cb6568248");

        public static readonly Guid PatientEvent = new Guid("06c48c44-a85e-4d0e-b7fe-ffcdcf8d37ec");

        public static readonly Guid ImpedanceCheckMode = new Guid("D3D02782-2B48-4C23-B384-CE3DA44ADD95");

        public static readonly Guid NormalMode = new Guid("A17085B1-FF65-4ADD-87F2-E44289C55F90");

        public static readonly Guid OKBattery = new Guid("D790D5FE-15B9-4E65-98B2-92610B47F644");

        public static readonly Guid McAnalysis = new Guid("C4CA87EB-D7A5-49EC-97EA-C31751DFAD0F");

        public static readonly Guid Hyperventilation = new Guid("7705FEB5-AEA7-4A73-84A5-60BD390C0230");

        public static readonly Guid PostHyperventilation = new Guid("75EB8F47-4647-4B25-80CF-2BF1315DF33E");

        public static readonly Guid AmplifierDisconnected = new Guid("56F1FC37-D769-47E1-80F7-3487835F48E3");

        public static readonly Guid AmplifierReconnected = new Guid("1CAB2600-902F-4E0D-9451-7BDCDD0851DE");

        public static readonly Guid PowerLossRecovery = new Guid("63CA86D9-C375-409F-BE2E-225E7274A108");

        public static readonly Guid Calibration = new Guid("62A832D6-A464-4133-B3B6-38998E004709");

        public static readonly Guid AmplifierSetupChanged = new Guid("2FEB2ABA-55F7-48C1-B1E8-C2E468423C21");

        public static readonly Guid AmplifierOnBatteryPower = new Guid("8694E188-530F-4820-A428-093D5BE827BA");

        public static readonly Guid AmplifierBatteryLow = new Guid("0EE87C56-F34D-4640-B31A-9B32B0942674");

        public static readonly Guid AmplifierBatteryEmpty = new Guid("8EF65553-B9FE-456C-9573-AA393343CDB5");

        public static readonly Guid AmplifierUserPowerDown = new Guid("CEA70EC4-86ED-4E48-AF03-AB8249ECC58E");

        public static readonly Guid AmplifierInternalStorageError = new Guid("D571DACB-44B1-4D26-A33C-EE6384C1BB8D");

        public static readonly Guid AmplifierRecordingError = new Guid("DAA969A8-0B9F-4E7E-A818-08B9768C9386");

        public static readonly Guid PhoticFlashingEvent = new Guid("65354FE7-F168-4188-A6DB-B3D2E1F8B88B");

        public static readonly Guid PhoticEvent = new Guid("08DDECFF-B012-4FF5-BA81-E2FD575C5216");

        public static readonly Guid AmplitudeMap = new Guid("975291CF-685A-4122-88B1-1B6CC4DDA67C");

        public static readonly Guid MonitoringInspectionEvent = new Guid("AFAC0528-1793-4DC6-A556-31B347E94308");

        public static readonly Guid POnCamera1 = new Guid("27BD3FDC-EFE6-489B-8FED-FF6436D51EAF");

        public static readonly Guid POnCamera2 = new Guid("85BA32E4-6C83-447E-82ED-1961ED0C5A8B");

        public static readonly Guid POnCamera = new Guid("F8EFBDF0-EC77-492F-8DB6-A5005DA55866");

        public static readonly Guid POffCamera = new Guid("E4CBBB1E-9F49-40CA-9377-C443F251E293");

        public static readonly Guid Connectivity = new Guid("F77B69C0-213C-44CF-A022-FE5DF4358C54");

        public static readonly Guid Deblock = new Guid("78CFC893-BBFA-4FE7-AC04-F7013E42FBAD");

        public static readonly Guid DroppedSamples = new Guid("26677328-6D0C-4BBE-8392-4379495AFBDE");

        public static readonly Guid Trigger = new Guid("22781546-8684-4B31-B460-1F4FBC94694E");

        public static readonly Guid CatchupStart = new Guid("26677328-6D0C-4BBE-8392-4379495AFBDF");

        public static readonly Guid CatchupStop = new Guid("26677328-6D0C-4BBE-8392-4379495AFBDD");

        public static readonly Guid HighImpedanceEvent = new Guid("9B48569A-24AF-473E-9F06-02B1880C9918");

        public static readonly Guid ResponseTime = new Guid("638B7FFF-8A09-4D88-8481-1248777B7018");

        public static readonly Guid InvalidData = new Guid("81C5F5BA-CF34-4E73-9118-E6E00C07FFD7");
        public static readonly Guid DataVerificationErrorUpload = new Guid("81C5F5BA-CF34-4E73-9118-E6E00C07FFD8");

        public static readonly Guid MontageChanged = new Guid("9B48569A-24AF-473E-9F06-02B1880C9919");

        public static readonly Guid RecordingPaused = new Guid("9B48569A-24AF-473E-9F06-02B1880C9920");

        public static readonly Guid VideoStarted = new Guid("9B48569A-24AF-473E-9F06-02B1880C9921");

        public static readonly Guid VideoStopped = new Guid("9B48569A-24AF-473E-9F06-02B1880C9922");

        #endregion


        /// <summary>
        /// Returns true for exactly three ids. MeasureBox and HalfwaveDecomposition also pass
        /// IsPredefined, but ClassifactionExport does not, so a measurement tool event is not
        /// automatically predefined.
        /// </summary>
        static public bool IsMeasurementToolEvent(Guid eventTypeId)
        {
            return (eventTypeId == MeasureBox || eventTypeId == HalfwaveDecomposition || eventTypeId == ClassifactionExport);
        }

        /// <summary>
        /// Accepts both the on-camera and the off-camera markers. For example, POffCamera returns
        /// true here but false from IsPatientOnCameraEvent, which tests the same ids minus
        /// POffCamera. A new on-camera id has to be added to both lists for that relation to hold.
        /// </summary>
        public static bool IsPatientVideoCoverageEvent(Guid eventTypeId)
        {
            if (eventTypeId == POnCamera1 ||
                eventTypeId == POnCamera2 ||
                eventTypeId == POnCamera ||
                eventTypeId == POffCamera)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Every id that returns true here also returns true from IsPatientVideoCoverageEvent.
        /// Callers can use this check to tell an on-camera marker from the single off-camera
        /// marker.
        /// </summary>
        public static bool IsPatientOnCameraEvent(Guid eventTypeId)
        {
            if (eventTypeId == POnCamera1 ||
                eventTypeId == POnCamera2 ||
                eventTypeId == POnCamera)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tests membership in a hard-coded list of ids, and anything not listed returns false.
        /// That includes every Amplifier id except AmplifierSetupChanged, and also Measurement and
        /// TimeMeasurement. The collection is never consulted, so an EventType held in _elements
        /// counts as predefined only if its id appears in this list. All four camera ids are
        /// listed, so any id accepted by IsPatientVideoCoverageEvent is also predefined.
        /// </summary>
        public static bool IsPredefined(Guid eventTypeId)
        {
            // The || chain stops at the first match, so the order of the comparisons affects only
            // speed, not the result.
            if (eventTypeId == FrequencyMeasurement ||
                eventTypeId == HalfwaveDecomposition ||
                eventTypeId == Impedance ||
                eventTypeId == KeepFENVEZA ||
                eventTypeId == KeepFENVEZAVideo ||
                eventTypeId == MeasureBox ||
                eventTypeId == Seizure ||
                eventTypeId == Spike ||
                eventTypeId == SpikeDuration ||
                eventTypeId == Context ||
                eventTypeId == Duration ||
                eventTypeId == RecordingStart ||
                eventTypeId == RecordingStop ||
                eventTypeId == HostOn ||
                eventTypeId == HostOff ||
                eventTypeId == PatientEvent ||
                eventTypeId == ImpedanceCheckMode ||
                eventTypeId == NormalMode ||
                eventTypeId == Hyperventilation ||
                eventTypeId == PostHyperventilation ||
                eventTypeId == PhoticFlashingEvent ||
                eventTypeId == PhoticEvent ||
                eventTypeId == Calibration ||
                eventTypeId == AmplifierSetupChanged ||
                eventTypeId == POnCamera ||
                eventTypeId == POnCamera1 ||
                eventTypeId == POnCamera2 ||
                eventTypeId == POffCamera ||
                eventTypeId == FrequencyMeasurementResults ||
                eventTypeId == FenvezaMeasurementResults ||
                eventTypeId == PDR ||
                eventTypeId == MontageChanged ||
                eventTypeId == RecordingPaused ||
                eventTypeId == VideoStarted ||
                eventTypeId == VideoStopped
                )
            {
                return true;
            }

            return false;
        }

        #region Public functions

        public void SubscribeToChange()
        {

        }

        public void PreApply()
        {
        }

        #endregion // Public functions

        #region Public Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion // Public Events

        #region Interface IClonable

        /// <summary>
        /// Builds a new EventTypes from the current _elements through the sequence constructor, so
        /// the clone is a separate collection object. Whether the EventType elements themselves are
        /// shared depends on what the base constructor does with the sequence.
        /// </summary>
        public object Clone()
        {
            return new EventTypes(_elements);
        }

        #endregion // Interface IClonable
#region ISettingsInfo
        public string Name
        {
            get { throw new NotImplementedException(); }
        }

        public DateTime? LastUpdated
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }
        #endregion

        #region Public functions

        /// <summary>
        /// Scans the elements in collection order, so the cost grows with the count and, when ids
        /// repeat, the first matching element wins. If nothing matches, FirstOrDefault yields
        /// default(EventType), which is null for a reference type, so callers must check the result
        /// before using it. The lookup accepts any id, including ones that IsPredefined rejects.
        /// </summary>
        public EventType FindEventType(Guid eventTypeId)
        {
            return _elements.FirstOrDefault(i => i.EventTypeId == eventTypeId);
        }
       
        #endregion
    }
}
