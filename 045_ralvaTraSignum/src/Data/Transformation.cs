using System;
using System.Collections.Generic;
using System.Linq;
using Toolbox.Utils;
using ralvaTra.Patient.Data;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Used for moving transformation information between the patient software and Extractor.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class Transformation : SignumDataBase, ISettingsInfo, ISyncable
    {
        //Mandatory fields
        [System.Runtime.Serialization.DataMember]
        private Guid _transformationId;   // The unique Guid identifying the transformation.
        [System.Runtime.Serialization.DataMember]
        private string _transformationName;   // The name of the transformation.
        [System.Runtime.Serialization.DataMember]
        private string _transformationShortName;   // The short name of the transformation.
        [System.Runtime.Serialization.DataMember]
        private string _typeName;
        [System.Runtime.Serialization.DataMember]
        private string _assemblyName;
        [System.Runtime.Serialization.DataMember]
        private string _uiTypeName;
        [System.Runtime.Serialization.DataMember]
        private string _uiAssemblyName;
        /// <summary>
        /// Block size and overlap are stored as given. Nothing in this class checks their range or
        /// their relation to each other.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        private double _blockSize;
        [System.Runtime.Serialization.DataMember]
        private double _overlap;
        [System.Runtime.Serialization.DataMember]
        private int  _minLabels;
        [System.Runtime.Serialization.DataMember]
        private int _maxLabels;
        //Optional fields
        [System.Runtime.Serialization.DataMember]    // The Guid identifying the PreFilter GroupSelect.
        private Guid  _preFilterGroupId;
        [System.Runtime.Serialization.DataMember]        // The parameter string, if any, used to create the transformation.
        private string _parameters;
        [System.Runtime.Serialization.DataMember]        // The filtering string, if any, used to create the transformation.
        private Filter[] _filters = null;
        //Local fields
        private double _frequencyResolution;

        /// <summary>
        /// Prints name in a readable format for debuggin etc.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // A null name prints as "Transformation: " with nothing after it.
            return "Transformation: " + Name;
        }

        /// <summary>
        /// Constructor of transformation.
        /// </summary>
        /// <param name="Id">Guid of transformation</param>
        /// <param name="name">Name of transformation. (And DataInfoTypeName)</param>
        /// <param name="shortName">Shortname of transformation.</param>
        /// <param name="typeName">CLR type of Transformation</param>
        /// <param name="assembly">Assembly containing of transformation implementation</param>
        /// <param name="blockSize">The configurported blocksize used when making a transformation.</param>
        /// <param name="overlap">The configurated overlap used when making a transformation.</param>
        /// <param name="minlabels">The minimum number of labels to be visible.</param>
        /// <param name="maxlables">The maximum number of labels to be visible.</param>
        /// <param name="filters">Filters used to make the signal clean enough to calculate values.</param>
        /// <param name="parameters">Parameters to configure the transformation.</param>
        public Transformation(Guid Id, string name, string shortName, string typeName, string assembly, string uiTypeName, string uiAssembly, double blockSize,
            double overlap, int minlabels, int maxlables, Filter[] filters, string parameters)
        {
            _transformationId = Id;
            _transformationName = name;
            _transformationShortName = shortName;
            _typeName = typeName;
            _assemblyName = assembly;
            _uiTypeName = uiTypeName;
            _uiAssemblyName = uiAssembly;
            _blockSize = blockSize;
            _overlap = overlap;
            _minLabels = minlabels;
            _maxLabels = maxlables;
            _filters = filters;
            // Only this constructor sets the resolution to 1. The parameterless constructor leaves
            // it at 0. DataContract deserialization runs no constructor, so a payload without
            // FrequencyResolution also yields 0.
            _frequencyResolution = 1.0f;
            _parameters = parameters;
        }

        /// <summary>
        /// Two transformations are equal only when every serialized field matches, LastUpdated
        /// included, and their filters match. PreFilterGroupId and FrequencyResolution take no part
        /// in the comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            Transformation t = obj as Transformation;
            if (t == null)
            {
                return false;
            }
            // Reference shortcut. The null case has already been handled above.
            if (this == t)
            {
                return true;
            }
            // The runtime types must match exactly. A subclass instance never equals a base
            // instance, even though the cast above accepts it.
            if (GetType() != t.GetType())
            {
                return false;
            }

            List<Filter> filterList = null;
            if (_transformationId != t._transformationId
                || !Tools.IsEqualHelper(_transformationName, t._transformationName)
                || !Tools.IsEqualHelper(_transformationShortName, t._transformationShortName)
                || !Tools.IsEqualHelper(_typeName, t._typeName)
                || !Tools.IsEqualHelper(_assemblyName, t._assemblyName)
                || !Tools.IsEqualHelper(_uiTypeName, t._uiTypeName)
                || !Tools.IsEqualHelper(_uiAssemblyName, t._uiAssemblyName)
                || !Tools.IsEqualHelper(_blockSize, t._blockSize)
                || !Tools.IsEqualHelper(_overlap, t._overlap)
                || _minLabels != t._minLabels
                || _maxLabels != t._maxLabels
                || !Tools.IsEqualHelper(_parameters, t._parameters)
                || LastUpdated != t.LastUpdated)
            {
                return false;
            }

            // Both filter arrays are sorted by FilterId, so two arrays holding the same filters in
            // a different order compare equal. A null array stays null rather than becoming an
            // empty list.
            filterList = (_filters != null ? _filters.OrderBy(f => f.FilterId).ToList() : null);
            List<Filter> filters = (t._filters != null ? t._filters.OrderBy(f => f.FilterId).ToList() : null);
            if (!Tools.IsEqualHelper(filterList, filters))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only the id feeds the hash. Equal objects always share an id, so the hash stays
        /// consistent with Equals. Unequal versions of one transformation share a hash, which is
        /// allowed.
        /// </summary>
        public override int GetHashCode()
        {
            return _transformationId.GetHashCode();
        }

        /// <summary>
        /// Without label limits, filters or parameters.
        /// </summary>
        public Transformation(Guid Id, string name, string shortName, string typeName, string assembly, string uiTypeName, string uiAssembly, double blockSize,
            double overlap)
            : this(Id, name, shortName, typeName, assembly, uiTypeName, uiAssembly, blockSize, overlap, 0, 0, null, null)
        {
        }

        /// <summary>
        /// Constructor of transformation.
        /// </summary>
        public Transformation()
        {
        }

        /// <summary>
        /// Returns or sets the _TransformationId in the transformation.
        /// </summary>
        public Guid TransformationId
        {
            get
            {
                return _transformationId;
            }

            set
            {
                _transformationId = value;
            }
        }

        /// <summary>
        /// Returns or sets the TransformationName for the transformation.
        /// </summary>
        public string TransformationName
        {
            get
            {
                return _transformationName;
            }

            set
            {
                _transformationName = value;
            }
        }

        /// <summary>
        /// Returns or sets the _TransformationShortName for the transformation.
        /// </summary>
        public string TransformationShortName
        {
            get
            {
                return _transformationShortName;
            }

            set
            {
                _transformationShortName = value;
            }
        }

        /// <summary>
        /// Returns or sets the _TypeName for the transformation.
        /// </summary>
        public string TypeName
        {
            get
            {
                return _typeName;
            }

            set
            {
                _typeName = value;
            }
        }

        /// <summary>
        /// Returns or sets the assembly name for the transformation.
        /// </summary>
        public string AssemblyName
        {
            get
            {
                return _assemblyName;
            }

            set
            {
                _assemblyName = value;
            }
        }

        /// <summary>
        /// Returns or sets the UITypeName for the transformation.
        /// </summary>
        public string UITypeName
        {
            get
            {
                return _uiTypeName;
            }

            set
            {
                _uiTypeName = value;
            }
        }

        /// <summary>
        /// Returns or sets the UIAssemblyName for the transformation.
        /// </summary>
        public string UIAssemblyName
        {
            get
            {
                return _uiAssemblyName;
            }

            set
            {
                _uiAssemblyName = value;
            }
        }

        /// <summary>
        /// Returns or sets blocksize for the transformation.
        /// </summary>
        public double BlockSize
        {
            get
            {
                return _blockSize;
            }

            set
            {
                _blockSize = value;
            }
        }

        /// <summary>
        /// Returns or sets the overlap to used when making transformation.
        /// </summary>
        public double Overlap
        {
            get
            {
                return _overlap;
            }

            set
            {
                _overlap = value;
            }
        }

        public int MinLabels
        {
            get { return _minLabels; }
            set { _minLabels = value; }
        }
        public int MaxLabels
        {
            get { return _maxLabels; }
            set { _maxLabels = value; }
        }
        public Guid PreFilterGroupId
        {
            get { return _preFilterGroupId; }
            set { _preFilterGroupId = value; }
        }

        public Filter[] Filters
        {
            get { return _filters; }
            set { _filters = value; }
        }


        /// <summary>
        /// Returns or sets the Parameters for the transformation.
        /// </summary>
        public string Parameters
        {
            get
            {
                return _parameters;
            }

            set
            {
                _parameters = value;
            }
        }

        /// <summary>
        /// Being a DataMember on the property, the value is written under the name
        /// FrequencyResolution. Renaming the property breaks old payloads.
        /// </summary>
        [System.Runtime.Serialization.DataMember] // Not a required attribute for backwards compatibility.
        public double FrequencyResolution
        {
            get { return _frequencyResolution; }
            set { _frequencyResolution = value; }
        }
        public Guid InfoType
        {
            get { return InfoTypes.TransformationInfo; }
        }
        /// <summary>
        /// String form of the id. The ISyncable implementation below exposes the same id as a Guid.
        /// </summary>
        public string UniqueId
        {
            get { return _transformationId.ToString(); }
        }
        public string Name
        {
            get { return _transformationName; }
        }
        public override void SubscribeToChange()
        {
            //No chnaging data in this class.
        }

        public void PreApply()
        {
            //nada
        }

        #region Last updated property
        /// <summary>
        /// EmitDefaultValue = false means a null timestamp is not written at all. It reads back as
        /// null, and null counts in Equals.
        /// </summary>
        [System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
        private DateTime? _lastUpdated;

        public DateTime? LastUpdated
        {
            get
            {
                return this._lastUpdated;
            }
            set
            {
                this._lastUpdated = value;
            }
        }

        Guid ISyncable.UniqueId
        {
            get
            {
                return TransformationId;
            }
            set
            {
                // Setting the id through ISyncable always throws. Change it through
                // TransformationId instead.
                throw new NotImplementedException();
            }
        }
        #endregion

        /// <summary>
        /// This transformation is used by the BSN application.
        /// </summary>
        /// <returns></returns>
        public bool IsBSNTransformation()
        {
            // Membership is decided by id alone. No other field is consulted.
            return (TransformationId == TransformationGUIDs.HSD ||
                TransformationId == TransformationGUIDs.HBSN);
        }

        /// <summary>
        /// This transformation is used by the web application.
        /// </summary>
        /// <returns></returns>
        public bool IsWebTransformation()
        {
            // Must list the same ids as the static overload below. A change to one list has to be
            // made to the other.
            return (TransformationId == TransformationGUIDs.BP ||
                TransformationId == TransformationGUIDs.DurationEvents ||
                TransformationId == TransformationGUIDs.MomentEvents ||
                TransformationId == TransformationGUIDs.SleepEvents ||
                TransformationId == TransformationGUIDs.Hypnogram);
        }

        /// <summary>
        /// The transformation with the given id is used by the web application.
        /// </summary>
        /// <returns></returns>
        public static bool IsWebTransformation(Guid transformationId)
        {
            // Lets callers test an id without building a Transformation.
            return (transformationId == TransformationGUIDs.BP ||
                transformationId == TransformationGUIDs.DurationEvents ||
                transformationId == TransformationGUIDs.MomentEvents ||
                transformationId == TransformationGUIDs.SleepEvents ||
                transformationId == TransformationGUIDs.Hypnogram);

        }
    }
}
