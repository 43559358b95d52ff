/*
 * Represents one labelled stretch of recorded signal as an Entity Framework EntityObject
 * implementing ITrainingSample. CreateTrainingSample fills every mapped property through the same
 * setters used elsewhere. Each setter places SetValidValue between ReportPropertyChanging and
 * ReportPropertyChanged for change tracking. The signal itself is kept as a raw byte array in
 * SampleData, and GetData reinterprets those bytes as doubles for callers that need numbers. The
 * delete command is held in memory only and is neither mapped nor part of the data contract.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Windows.Input;


namespace ralvaTra.Signum.MachineLearning.Data
{
    #region Entities

    [Serializable]
    [EdmEntityTypeAttribute(NamespaceName = "SVMModel", Name = "TrainingSample")]
    [DataContract(IsReference = true)]
    public class TrainingSample : EntityObject, ITrainingSample
    {
        /// <summary>
        /// Create a new TrainingSample object.
        /// </summary>
        /// <param name="trainingSampleId">Initial value of the TrainingSampleId property.</param>
        /// <param name="classifcationTypeId">Initial value of the ClassifcationTypeId property.</param>
        /// <param name="mode">Initial value of the Mode property.</param>
        /// <param name="sampleRate">Initial value of the SampleRate property.</param>
        /// <param name="labelName">Initial value of the LabelName property.</param>
        /// <param name="sampleData">Initial value of the SampleData property.</param>
        /// <param name="timeStamp">Initial value of the TimeStamp property.</param>
        /// <param name="patientId">Initial value of the PatientId property.</param>
        /// <param name="examId">Initial value of the ExamId property.</param>
        /// <param name="duration">Initial value of the Duration property.</param>
        /// <param name="channels">Initial value of the Channels property.</param>
        public static TrainingSample CreateTrainingSample(global::System.Guid trainingSampleId, global::System.Guid classifcationTypeId, global::System.Int32 mode, global::System.Double sampleRate, global::System.String labelName, global::System.Byte[] sampleData, global::System.DateTime timeStamp, global::System.Guid patientId, global::System.Guid examId, global::System.Double duration, global::System.Int32 channels)
        {
            // All eleven properties are non-nullable in the mapping, so the factory takes a value
            // for each. A null labelName or sampleData fails here in the setter rather than later
            // at save time.
            return new TrainingSample
            {
                TrainingSampleId = trainingSampleId,
                ClassifcationTypeId = classifcationTypeId,
                Mode = mode,
                SampleRate = sampleRate,
                LabelName = labelName,
                SampleData = sampleData,
                TimeStamp = timeStamp,
                PatientId = patientId,
                ExamId = examId,
                Duration = duration,
                Channels = channels
            };
        }

        #region Primitive Properties

        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMember()]
        public global::System.Guid TrainingSampleId
        {
            get
            {
                return _TrainingSampleId;
            }
            set
            {
                // Only the key compares before writing; reassigning the same id raises no
                // notifications, while every other setter reports on each assignment.
                if (_TrainingSampleId != value)
                {
                    ReportPropertyChanging("TrainingSampleId");
                    _TrainingSampleId = StructuralObject.SetValidValue(value, "TrainingSampleId");
                    ReportPropertyChanged("TrainingSampleId");
                }
            }
        }
        private global::System.Guid _TrainingSampleId;

        /// <summary>
        /// The setter accepts any Guid; nothing here checks it against the ClassificationTypes
        /// values.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public global::System.Guid ClassifcationTypeId
        {
            get
            {
                return _ClassifcationTypeId;
            }
            set
            {
                ReportPropertyChanging("ClassifcationTypeId");
                _ClassifcationTypeId = StructuralObject.SetValidValue(value, "ClassifcationTypeId");
                ReportPropertyChanged("ClassifcationTypeId");
            }
        }
        private global::System.Guid _ClassifcationTypeId;

        /// <summary>
        /// Plain int with no meaning defined in this class; the setter accepts any value.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public global::System.Int32 Mode
        {
            get
            {
                return _Mode;
            }
            set
            {
                ReportPropertyChanging("Mode");
                _Mode = StructuralObject.SetValidValue(value, "Mode");
                ReportPropertyChanged("Mode");
            }
        }
        private global::System.Int32 _Mode;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public global::System.Double SampleRate
        {
            get
            {
                return _SampleRate;
            }
            set
            {
                ReportPropertyChanging("SampleRate");
                _SampleRate = StructuralObject.SetValidValue(value, "SampleRate");
                ReportPropertyChanged("SampleRate");
            }
        }
        private global::System.Double _SampleRate;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public global::System.String LabelName
        {
            get
            {
                return _LabelName;
            }
            set
            {
                ReportPropertyChanging("LabelName");
                // The false argument marks the value non-nullable, so SetValidValue throws on null
                // instead of storing it; the factory therefore needs a non-null labelName.
                _LabelName = StructuralObject.SetValidValue(value, false, "LabelName");
                ReportPropertyChanged("LabelName");
            }
        }
        private global::System.String _LabelName;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public global::System.Byte[] SampleData
        {
            get
            {
                return StructuralObject.GetValidValue(_SampleData);
            }
            set
            {
                ReportPropertyChanging("SampleData");
                // Same null rule as LabelName: a null array throws. A zero-length array is stored,
                // and GetData then returns an empty result.
                _SampleData = StructuralObject.SetValidValue(value, false, "SampleData");
                ReportPropertyChanged("SampleData");
            }
        }
        private global::System.Byte[] _SampleData;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public global::System.DateTime TimeStamp
        {
            get
            {
                return _TimeStamp;
            }
            set
            {
                ReportPropertyChanging("TimeStamp");
                _TimeStamp = StructuralObject.SetValidValue(value, "TimeStamp");
                ReportPropertyChanged("TimeStamp");
            }
        }
        private global::System.DateTime _TimeStamp;

        /// <summary>
        /// Links the sample to a patient and an exam by Guid only; no navigation property is
        /// declared here, so related records must be loaded separately.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public global::System.Guid PatientId
        {
            get
            {
                return _PatientId;
            }
            set
            {
                ReportPropertyChanging("PatientId");
                _PatientId = StructuralObject.SetValidValue(value, "PatientId");
                ReportPropertyChanged("PatientId");
            }
        }
        private global::System.Guid _PatientId;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public global::System.Guid ExamId
        {
            get
            {
                return _ExamId;
            }
            set
            {
                ReportPropertyChanging("ExamId");
                _ExamId = StructuralObject.SetValidValue(value, "ExamId");
                ReportPropertyChanged("ExamId");
            }
        }
        private global::System.Guid _ExamId;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public global::System.Double Duration
        {
            get
            {
                return _Duration;
            }
            set
            {
                ReportPropertyChanging("Duration");
                _Duration = StructuralObject.SetValidValue(value, "Duration");
                ReportPropertyChanged("Duration");
            }
        }
        private global::System.Double _Duration;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public global::System.Int32 Channels
        {
            get
            {
                return _Channels;
            }
            set
            {
                ReportPropertyChanging("Channels");
                _Channels = StructuralObject.SetValidValue(value, "Channels");
                ReportPropertyChanged("Channels");
            }
        }
        private global::System.Int32 _Channels;
        #endregion

        /// <summary>
        /// Reinterprets SampleData as consecutive 8-byte doubles in the machine's native byte
        /// order. The count is Length / 8 with integer division, so 20 bytes give 2 doubles built
        /// from the first 16 bytes, and the last 4 are dropped. The result is one flat array:
        /// SampleRate, Channels and Duration are not used to split or check it.
        /// </summary>
        public double[] GetData()
        {
            // Null and empty SampleData both yield a new zero-length array, so callers never
            // receive null.
            if (this.SampleData != null && this.SampleData.Length>0)
            {
                double[] sampleData = new double[SampleData.Length / 8];
                // Pinning stops the garbage collector from moving the array while Marshal.Copy
                // writes through the raw pointer taken from it.
                GCHandle source = GCHandle.Alloc(sampleData, GCHandleType.Pinned);
                try
                {
                    IntPtr ptrForData = Marshal.UnsafeAddrOfPinnedArrayElement(sampleData, 0);
                    // The byte count is sampleData.Length * 8, not SampleData.Length, so the copy
                    // never writes past the end of the double array when the byte length is not a
                    // multiple of 8.
                    Marshal.Copy(this.SampleData, 0, ptrForData, sampleData.Length * 8);
                }
                finally
                {
                    // Freed in finally so the pin is released even when Marshal.Copy throws; a
                    // pinned handle left allocated would keep the array fixed in memory.
                    source.Free();
                }
                return sampleData;
            }
            else
            {
                return new double[0];
            }

        }

    /// <summary>
    /// Has neither DataMember nor an Edm attribute, so it is not stored in the database or written
    /// by the data contract serializer, and setting it raises no change report.
    /// </summary>
    public ICommand DeleteTrainingSampleCommand { get; set; }

    }
    #endregion
}
