/*
 * Holds one label's settings as a data contract and keeps its series description object and its
 * series description id in step. Setting Description copies its id, while a label built from a
 * bare id gets its description later through Populate. Name, Description and LabelCombination
 * raise property changes; the position, colour and scaling properties raise none. Equality
 * compares name, series description id, position, colour, scaling and flag, and the hash uses the
 * name alone, which also serves as UniqueId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// A named input (electrode or sensor) with its kind of signal, head position, colour and
    /// scaling; a combination label is computed from other labels.
    /// </summary>
    [DataContract]
    public class Label : SignumDataBase, ISettingsInfo
    {
        [DataMember] private string _name;
        [DataMember] private SeriesDescription _description;
        [DataMember] private Guid _seriesDescriptionId;
        [DataMember] private LabelCombination _labelCombination;

        public Label(string name, SeriesDescription description, LabelCombination labelCombination, double longitude = 0, double azimuth = 0,
            uint defaultColor = 0, double unitsPerMicroVolt = 1, double offset = 0, LabelFlags labelFlag = LabelFlags.None)
        {
            // The name is set on the field, so construction sends no Name change; Description goes
            // through its setter, which also takes the series description id when a description is
            // given.
            _name = name;
            Description = description;
            _labelCombination = labelCombination;
            Longitude = longitude;
            Azimuth = azimuth;
            DefaultColor = defaultColor;
            UnitsPerMicroVolt = unitsPerMicroVolt;
            Offset = offset;
            LabelFlag = labelFlag;
        }

        public Label() : this(string.Empty, null, null) { }

        public Label(string name, Guid seriesDescriptionId) : this(name, null, null)
        {
            // The chained constructor passed a null description, so the id is still Guid.Empty
            // until this assignment; Populate can later match this id to a description.
            _seriesDescriptionId = seriesDescriptionId;
        }

        public Label(SeriesDescription descr, double azim, double long_) : this(string.Empty, descr, null, long_, azim) { }

        public string Name
        {
            get { return _name; }
            set
            {
                // Only a real change of name is announced; Description and LabelCombination
                // announce every assignment, even of the same value.
                if (_name != value)
                {
                    _name = value;
                    _SendPropertyChanged("Name");
                }
            }
        }

        public SeriesDescription Description
        {
            get { return _description; }
            set
            {
                _description = value;
                // A null description keeps the previous id, so clearing Description does not lose
                // the label's series.
                if (value != null)
                    _seriesDescriptionId = value.SeriesDescriptionId;
                _SendPropertyChanged("Description");
            }
        }

        public Guid SeriesDescriptionId
        {
            get { return _seriesDescriptionId; }
        }

        public LabelCombination LabelCombination
        {
            get { return _labelCombination; }
            set
            {
                _labelCombination = value;
                _SendPropertyChanged("LabelCombination");
            }
        }

        [DataMember] public double Longitude { get; set; }
        [DataMember] public double Azimuth { get; set; }
        [DataMember] public uint DefaultColor { get; set; }
        [DataMember] public double UnitsPerMicroVolt { get; set; }
        [DataMember] public double Offset { get; set; }
        [DataMember] public LabelFlags LabelFlag { get; set; }
        [DataMember] public DateTime? LastUpdated { get; set; }

        /// <summary>
        /// A label of the EEG-reference kind.
        /// </summary>
        public bool IsReference
        {
            get { return _seriesDescriptionId == SeriesDescriptions.FENVEZAReference; }
        }

        /// <summary>
        /// A plain copy of this label (any subclass data left behind).
        /// </summary>
        public Label GetLabel()
        {
            // The id is copied on its own because a label built from an id alone has no
            // description to take it from.
            return new Label(_name, _description, _labelCombination, Longitude, Azimuth, DefaultColor, UnitsPerMicroVolt, Offset, LabelFlag)
            {
                _seriesDescriptionId = _seriesDescriptionId,
                LastUpdated = LastUpdated
            };
        }

        /// <summary>
        /// Set by the settings editor when some montage trace uses this label (it may then not be
        /// deleted); not stored.
        /// </summary>
        public bool IsInMontage { get; set; }

        /// <summary>
        /// Takes the series description with this label's id from the given ones.
        /// </summary>
        public void Populate(IEnumerable<SeriesDescription> descriptions)
        {
            // When no description has this id, the label keeps its current description.
            var description = descriptions.FirstOrDefault(d => d.SeriesDescriptionId == _seriesDescriptionId);
            if (description != null)
                Description = description;
        }

        /// <summary>
        /// Whether a config sync leaves this label as it is: same series description.
        /// </summary>
        public bool CompareForSync(Label other)
        {
            return other != null && other.SeriesDescriptionId == SeriesDescriptionId;
        }

        public Guid InfoType
        {
            get { return InfoTypes.LabelInfo; }
        }

        public string UniqueId
        {
            get { return _name; }
        }

        public void PreApply() { }

        public override bool Equals(object obj)
        {
            Label other = obj as Label;
            // Description object, LabelCombination and LastUpdated are not compared, so labels
            // with the same id but different loaded descriptions still compare equal.
            return other != null && other._name == _name && other._seriesDescriptionId == _seriesDescriptionId && other.Longitude == Longitude
                && other.Azimuth == Azimuth && other.DefaultColor == DefaultColor && other.UnitsPerMicroVolt == UnitsPerMicroVolt
                && other.Offset == Offset && other.LabelFlag == LabelFlag;
        }

        public override int GetHashCode()
        {
            // Equal labels always have equal names, so a name-only hash stays consistent with
            // Equals; a null name hashes like an empty one.
            return (_name ?? string.Empty).GetHashCode();
        }

        public override string ToString()
        {
            return _name;
        }
    }
}
