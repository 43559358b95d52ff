/*
 * Describes one kind of signal by a Guid id plus display defaults (unit, polarity, sensitivity,
 * sampling rate and flags), and keeps the table of known ids with helpers that classify them. The
 * short constructors fill in defaults and delegate to the full one. The one-argument form names
 * itself by looking up its id in SeriesDescriptions.NameFromGuid, so an id from that table gets
 * its constant's name. Equality compares every constructor-set value, while hashing uses only the
 * id. SeriesDescriptions holds no state: its lookups read the static readonly Guid fields, either
 * through reflection or by direct comparison.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using ralvaTra.Patient.Extensions;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// What kind of signal a label carries (EEG, ECG, SpO2, ...), with its defaults.
    /// </summary>
    [DataContract]
    public class SeriesDescription : SignumDataBase, ISettingsInfo, INamedInfo
    {
        public enum ACDCType { AC, DC, BASE, ACHxECG }

        public enum AcquisitionType { Non, Sensor, PhoticOrTriggerInput, PositionSensor, RespDriftChestBelly, SystemInfo, Non_invasive }

        /// <summary>
        /// The name comes from the table of known ids: passing SeriesDescriptions.EKG gives the
        /// name "EKG", and an unknown id gives its text form.
        /// </summary>
        public SeriesDescription(Guid seriesDescriptionId) : this(seriesDescriptionId, SeriesDescriptions.NameFromGuid(seriesDescriptionId)) { }

        /// <summary>
        /// Fills neutral defaults: not bipolar, an empty unit, Polarity.NA, and zero sensitivity
        /// and sampling rate; the optional parameters of the full constructor keep their own
        /// defaults.
        /// </summary>
        public SeriesDescription(Guid seriesDescriptionId, string name) : this(seriesDescriptionId, name, false, string.Empty, Polarity.NA, 0, 0) { }

        /// <summary>
        /// Stores only the values given; LastUpdated is left null here.
        /// </summary>
        public SeriesDescription(Guid seriesDescriptionId, string name, bool bipolar, string unit, Polarity defaultPolarity, double defaultSensitivity, double defaultSamplingRate,
            bool defaultSpecial = false, ACDCType typeACDC = ACDCType.AC, bool? hiddenFromUI = false, AcquisitionType typeAcquisition = AcquisitionType.Non)
        {
            SeriesDescriptionId = seriesDescriptionId;
            Name = name;
            Bipolar = bipolar;
            Unit = unit;
            DefaultPolarity = defaultPolarity;
            DefaultSensitivity = defaultSensitivity;
            DefaultSamplingRate = defaultSamplingRate;
            DefaultSpecial = defaultSpecial;
            TypeACDC = typeACDC;
            HiddenFromUI = hiddenFromUI;
            TypeAcquisition = typeAcquisition;
        }

        /// <summary>
        /// Every DataMember property has a public setter and is copied by the serializer-based
        /// Clone of the base class; DataContractSerializer does not run these constructors on read,
        /// so a copy's values come only from the serialized members.
        /// </summary>
        [DataMember] public Guid SeriesDescriptionId { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public bool Bipolar { get; set; }
        [DataMember] public string Unit { get; set; }
        [DataMember] public Polarity DefaultPolarity { get; set; }
        [DataMember] public double DefaultSensitivity { get; set; }
        [DataMember] public double DefaultSamplingRate { get; set; }
        [DataMember] public bool DefaultSpecial { get; set; }
        [DataMember] public ACDCType TypeACDC { get; set; }
        [DataMember] public bool? HiddenFromUI { get; set; }
        [DataMember] public AcquisitionType TypeAcquisition { get; set; }
        /// <summary>
        /// Not set by any constructor and left out of Equals, so two descriptions that differ only
        /// here compare equal.
        /// </summary>
        [DataMember] public DateTime? LastUpdated { get; set; }

        /// <summary>
        /// Every instance reports the same kind, InfoTypes.SensorTypeInfo, whatever its id.
        /// </summary>
        public Guid InfoType
        {
            get { return InfoTypes.SensorTypeInfo; }
        }

        /// <summary>
        /// Uses the id's default text form, so instances that share an id also share this key.
        /// </summary>
        public string UniqueId
        {
            get { return SeriesDescriptionId.ToString(); }
        }

        /// <summary>
        /// There is nothing to prepare before a series description is applied.
        /// </summary>
        public void PreApply() { }

        /// <summary>
        /// Compares the id and all ten other constructor-set values; sensitivity and sampling rate
        /// must match exactly as doubles, and a null HiddenFromUI equals only another null.
        /// </summary>
        public override bool Equals(object obj)
        {
            SeriesDescription other = obj as SeriesDescription;
            return other != null && other.SeriesDescriptionId == SeriesDescriptionId && other.Name == Name && other.Bipolar == Bipolar && other.Unit == Unit
                && other.DefaultPolarity == DefaultPolarity && other.DefaultSensitivity == DefaultSensitivity && other.DefaultSamplingRate == DefaultSamplingRate
                && other.DefaultSpecial == DefaultSpecial && other.TypeACDC == TypeACDC && other.HiddenFromUI == HiddenFromUI && other.TypeAcquisition == TypeAcquisition;
        }

        /// <summary>
        /// Uses only the id, which keeps equal objects on equal hashes because Equals also requires
        /// equal ids; changing the SeriesDescriptionId of an instance held in a hashed set or used
        /// as a dictionary key would strand it under its old hash.
        /// </summary>
        public override int GetHashCode()
        {
            return SeriesDescriptionId.GetHashCode();
        }

        /// <summary>
        /// Returns Name as stored, which is null when a caller passed null.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// The fixed series description ids. NOTE: the values were not in the repository and were
    /// generated here; they must be replaced by the ids of the config database rows.
    /// </summary>
    public static class SeriesDescriptions
    {
        public static readonly Guid FENVEZA = new Guid("65EB196A-4DC4-591D-B33A-6ED10BCA2781");
        public static readonly Guid FENVEZAReference = new Guid("7181AFF3-7622-5F34-80AC-4E05D6D29F5C");
        public static readonly Guid FENVEZACombination = new Guid("3E173406-5529-5638-972F-336BC6BBC6CD");
        public static readonly Guid FENVEZASource = new Guid("E81A86FC-8A45-5A21-84B7-C1AE19E32040");
        public static readonly Guid EKG = new Guid("1D47A3F7-4CD0-5BB6-BCF3-38BDA369531F");
        public static readonly Guid ECGCombination = new Guid("0F3A33B5-EE2F-518E-B117-02B7E58F426A");
        public static readonly Guid EOG = new Guid("E5A2DC2E-CE81-555E-86A1-A19041172D35");
        public static readonly Guid SaO2 = new Guid("0818FD63-6019-5F2E-89C9-C506B23EAF38");
        public static readonly Guid Temp = new Guid("E41FE93A-1A4E-5738-A175-4D6253E54F73");
        public static readonly Guid MicroMolPerLiter = new Guid("3BF7AE12-E794-534D-8283-6D473E440065");
        public static readonly Guid Pressure_mmHg = new Guid("89F8237A-C73A-52F0-8933-ADFF8659362C");
        public static readonly Guid Pulse = new Guid("C25D505D-3A1F-563D-A62A-8EE7D84BA306");
        public static readonly Guid HeartRate = new Guid("94F8AB45-4B5F-5202-924F-8DB2AE064864");
        public static readonly Guid RespRate = new Guid("35CA189B-471A-52ED-AA72-315B851B5177");
        public static readonly Guid Resp = new Guid("F655938F-3195-550C-83D8-633DC46ED25F");
        public static readonly Guid TissueHemoglobinIndex = new Guid("D571EE92-F430-5D9E-B888-E1866CCFF86F");
        public static readonly Guid Transformation = new Guid("04A3A0E4-2067-528F-B2FD-FF29CFA8A247");
        public static readonly Guid SampleInfo = new Guid("59E76C86-9966-5C30-90C7-A8FED6020401");
        public static readonly Guid Photic = new Guid("0345DD0A-CA72-5A06-A2FA-C7B5511A925D");
        public static readonly Guid Trigger = new Guid("E63F8926-63ED-5DA5-BBB5-93AF88D2F846");
        public static readonly Guid EventTrigger = new Guid("009B7C98-1811-596C-B056-0D7041B853A1");
        public static readonly Guid Weight = new Guid("201BEBE5-9333-551B-82AB-D4DB27EB0442");
        public static readonly Guid Humidity = new Guid("4C7B756A-A33C-558E-B62F-824A28BCA869");
        public static readonly Guid OxygenPercent = new Guid("E50896D1-67B4-5CD2-9069-0879899182DF");
        public static readonly Guid FlowRate = new Guid("18BB1881-AB93-5AFA-BBF0-47F44E27D8B6");
        public static readonly Guid NIRS_Ch1 = new Guid("E78B530B-9613-5DDC-8829-C0E1B0E31504");
        public static readonly Guid NIRS_Ch2 = new Guid("888660B6-07F3-5B1B-A4F1-19A4CC978174");
        public static readonly Guid NIRS_Ch3 = new Guid("CFCDF816-954D-574F-A46E-20B14777D0E8");
        public static readonly Guid NIRS_Ch4 = new Guid("7C2A0E00-C5E6-5387-91E7-6DECFA8E471D");
        public static readonly Guid NBP_Systolic = new Guid("BBCDDB2A-5164-59CC-A4DC-647F039D039A");
        public static readonly Guid NBP_Mean = new Guid("1CB2A030-393F-5F46-BC5C-8C87DC218F06");
        public static readonly Guid NBP_Diastolic = new Guid("FAB5C96C-3406-53BD-99D4-D7CA835BE116");

        /// <summary>
        /// The constant name of a known id, or the id as text.
        /// </summary>
        public static string NameFromGuid(Guid id)
        {
            // Scans the public static Guid fields for the first whose value equals id; the null
            // passed to GetValue is the instance argument, which static fields do not need.
            FieldInfo field = typeof(SeriesDescriptions).GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(f => f.FieldType == typeof(Guid) && (Guid)f.GetValue(null) == id);
            // An id that matches no field, such as one from Guid.NewGuid, returns its lowercase
            // hyphenated text instead.
            return field != null ? field.Name : id.ToString();
        }

        /// <summary>
        /// True for exactly these four ids.
        /// </summary>
        public static bool IsFENVEZA(Guid id)
        {
            return id == FENVEZA || id == FENVEZAReference || id == FENVEZACombination || id == FENVEZASource;
        }

        /// <summary>
        /// Only SaO2 counts; OxygenPercent is a separate id and is not matched here.
        /// </summary>
        public static bool IsOxygenSat(Guid id)
        {
            return id == SaO2;
        }

        /// <summary>
        /// Any signal that is neither EEG nor oxygen saturation.
        /// </summary>
        public static bool IsOther(Guid id)
        {
            // Because IsOxygenSat matches SaO2 alone, OxygenPercent and every unknown id count as
            // other.
            return !IsFENVEZA(id) && !IsOxygenSat(id);
        }

        /// <summary>
        /// Decimals to show a readout with: the montage's setting, which no series kind overrides.
        /// </summary>
        public static short GetNumberOfDecimalPlaces(Guid id, short numDecPlaces)
        {
            // The id is not consulted: for numDecPlaces 2 the result is 2, whatever id is passed.
            return numDecPlaces;
        }
    }
}
