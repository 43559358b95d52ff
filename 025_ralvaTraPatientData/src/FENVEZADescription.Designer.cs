namespace ralvaTra.Patient.Data
{
    using System;
    using System.Data.EntityClient;
    using System.Data.Objects;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="FENVEZADescription")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class FENVEZADescription : EntityObject
    {
        private System.Guid _ExamId;
        private Nullable<float> _AlphaFrequencyLeft;
        private Nullable<float> _AlphaFrequencyRight;
        private Nullable<float> _AlphaAmplitudeLeft;
        private Nullable<float> _AlphaAmplitudeRight;
        private Nullable<int> _AlphaRegion;
        private Nullable<int> _SleepPattern;
        private Nullable<int> _ReactiveToEyeOpening;
        private int _Hyperventilation;
        private int _PhoticStimulation;
        private int _ArtifactsObserved;
        private int _ECG;
        private string _AdditionalDescription;
        private string _TechnicalDescription;
        private Nullable<int> _AlphaFrequencySymmetrical;
        private Nullable<int> _AlphaAmplitudeSymmetrical;
        private Nullable<global::System.Guid> _PDREventId;
        private Nullable<global::System.DateTime> _PDRTimeStamp;
        private Nullable<float> _PDRDuration;
        private bool _IsPdrAbsent;
        private Nullable<int> _Organization;
        private Nullable<int> _EpilepticActivityInterictal;
        private string _EpilepticActivityInterictalDescription;
        private Nullable<int> _EpilepticActivityIctal;
        private string _EpilepticActivityIctalDescription;

        /// <summary>
        /// Create a new FENVEZADescription object.
        /// </summary>
        /// <param name="examId">Initial value of the ExamId property.</param>
        /// <param name="hyperventilation">Initial value of the Hyperventilation property.</param>
        /// <param name="photicStimulation">Initial value of the PhoticStimulation property.</param>
        /// <param name="artifactsObserved">Initial value of the ArtifactsObserved property.</param>
        /// <param name="eCG">Initial value of the ECG property.</param>
        /// <param name="isPdrAbsent">Initial value of the IsPdrAbsent property.</param>
        public static FENVEZADescription CreateFENVEZADescription(global::System.Guid examId, int hyperventilation, int photicStimulation, int artifactsObserved, int eCG, bool isPdrAbsent)
        {
            FENVEZADescription fenveZaDescription = new FENVEZADescription();
            fenveZaDescription.ExamId = examId;
            fenveZaDescription.Hyperventilation = hyperventilation;
            fenveZaDescription.PhoticStimulation = photicStimulation;
            fenveZaDescription.ArtifactsObserved = artifactsObserved;
            fenveZaDescription.ECG = eCG;
            fenveZaDescription.IsPdrAbsent = isPdrAbsent;
            return fenveZaDescription;
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ExamId
        {
            get
            {
                return _ExamId;
            }
            set
            {
                if (_ExamId != value)
                {
                    OnExamIdChanging(value);
                    ReportPropertyChanging("ExamId");
                    _ExamId = StructuralObject.SetValidValue(value, "ExamId");
                    ReportPropertyChanged("ExamId");
                    OnExamIdChanged();
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<float> AlphaFrequencyLeft
        {
            get
            {
                return _AlphaFrequencyLeft;
            }
            set
            {
                OnAlphaFrequencyLeftChanging(value);
                ReportPropertyChanging("AlphaFrequencyLeft");
                _AlphaFrequencyLeft = StructuralObject.SetValidValue(value, "AlphaFrequencyLeft");
                ReportPropertyChanged("AlphaFrequencyLeft");
                OnAlphaFrequencyLeftChanged();
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<float> AlphaFrequencyRight
        {
            get
            {
                return _AlphaFrequencyRight;
            }
            set
            {
                OnAlphaFrequencyRightChanging(value);
                ReportPropertyChanging("AlphaFrequencyRight");
                _AlphaFrequencyRight = StructuralObject.SetValidValue(value, "AlphaFrequencyRight");
                ReportPropertyChanged("AlphaFrequencyRight");
                OnAlphaFrequencyRightChanged();
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<float> AlphaAmplitudeLeft
        {
            get
            {
                return _AlphaAmplitudeLeft;
            }
            set
            {
                OnAlphaAmplitudeLeftChanging(value);
                ReportPropertyChanging("AlphaAmplitudeLeft");
                _AlphaAmplitudeLeft = StructuralObject.SetValidValue(value, "AlphaAmplitudeLeft");
                ReportPropertyChanged("AlphaAmplitudeLeft");
                OnAlphaAmplitudeLeftChanged();
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<float> AlphaAmplitudeRight
        {
            get
            {
                return _AlphaAmplitudeRight;
            }
            set
            {
                OnAlphaAmplitudeRightChanging(value);
                ReportPropertyChanging("AlphaAmplitudeRight");
                _AlphaAmplitudeRight = StructuralObject.SetValidValue(value, "AlphaAmplitudeRight");
                ReportPropertyChanged("AlphaAmplitudeRight");
                OnAlphaAmplitudeRightChanged();
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> AlphaRegion
        {
            get
            {
                return _AlphaRegion;
            }
            set
            {
                OnAlphaRegionChanging(value);
                ReportPropertyChanging("AlphaRegion");
                _AlphaRegion = StructuralObject.SetValidValue(value, "AlphaRegion");
                ReportPropertyChanged("AlphaRegion");
                OnAlphaRegionChanged();
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> SleepPattern
        {
            get
            {
                return _SleepPattern;
            }
            set
            {
                OnSleepPatternChanging(value);
                ReportPropertyChanging("SleepPattern");
                _SleepPattern = StructuralObject.SetValidValue(value, "SleepPattern");
                ReportPropertyChanged("SleepPattern");
                OnSleepPatternChanged();
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> ReactiveToEyeOpening
        {
            get
            {
                return _ReactiveToEyeOpening;
            }
            set
            {
                OnReactiveToEyeOpeningChanging(value);
                ReportPropertyChanging("ReactiveToEyeOpening");
                _ReactiveToEyeOpening = StructuralObject.SetValidValue(value, "ReactiveToEyeOpening");
                ReportPropertyChanged("ReactiveToEyeOpening");
                OnReactiveToEyeOpeningChanged();
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int Hyperventilation
        {
            get
            {
                return _Hyperventilation;
            }
            set
            {
                OnHyperventilationChanging(value);
                ReportPropertyChanging("Hyperventilation");
                _Hyperventilation = StructuralObject.SetValidValue(value, "Hyperventilation");
                ReportPropertyChanged("Hyperventilation");
                OnHyperventilationChanged();
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int PhoticStimulation
        {
            get
            {
                return _PhoticStimulation;
            }
            set
            {
                OnPhoticStimulationChanging(value);
                ReportPropertyChanging("PhoticStimulation");
                _PhoticStimulation = StructuralObject.SetValidValue(value, "PhoticStimulation");
                ReportPropertyChanged("PhoticStimulation");
                OnPhoticStimulationChanged();
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int ArtifactsObserved
        {
            get
            {
                return _ArtifactsObserved;
            }
            set
            {
                OnArtifactsObservedChanging(value);
                ReportPropertyChanging("ArtifactsObserved");
                _ArtifactsObserved = StructuralObject.SetValidValue(value, "ArtifactsObserved");
                ReportPropertyChanged("ArtifactsObserved");
                OnArtifactsObservedChanged();
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int ECG
        {
            get
            {
                return _ECG;
            }
            set
            {
                OnECGChanging(value);
                ReportPropertyChanging("ECG");
                _ECG = StructuralObject.SetValidValue(value, "ECG");
                ReportPropertyChanged("ECG");
                OnECGChanged();
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string AdditionalDescription
        {
            get
            {
                return _AdditionalDescription;
            }
            set
            {
                OnAdditionalDescriptionChanging(value);
                ReportPropertyChanging("AdditionalDescription");
                _AdditionalDescription = StructuralObject.SetValidValue(value, true, "AdditionalDescription");
                ReportPropertyChanged("AdditionalDescription");
                OnAdditionalDescriptionChanged();
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string TechnicalDescription
        {
            get
            {
                return _TechnicalDescription;
            }
            set
            {
                OnTechnicalDescriptionChanging(value);
                ReportPropertyChanging("TechnicalDescription");
                _TechnicalDescription = StructuralObject.SetValidValue(value, true, "TechnicalDescription");
                ReportPropertyChanged("TechnicalDescription");
                OnTechnicalDescriptionChanged();
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> AlphaFrequencySymmetrical
        {
            get
            {
                return _AlphaFrequencySymmetrical;
            }
            set
            {
                OnAlphaFrequencySymmetricalChanging(value);
                ReportPropertyChanging("AlphaFrequencySymmetrical");
                _AlphaFrequencySymmetrical = StructuralObject.SetValidValue(value, "AlphaFrequencySymmetrical");
                ReportPropertyChanged("AlphaFrequencySymmetrical");
                OnAlphaFrequencySymmetricalChanged();
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> AlphaAmplitudeSymmetrical
        {
            get
            {
                return _AlphaAmplitudeSymmetrical;
            }
            set
            {
                OnAlphaAmplitudeSymmetricalChanging(value);
                ReportPropertyChanging("AlphaAmplitudeSymmetrical");
                _AlphaAmplitudeSymmetrical = StructuralObject.SetValidValue(value, "AlphaAmplitudeSymmetrical");
                ReportPropertyChanged("AlphaAmplitudeSymmetrical");
                OnAlphaAmplitudeSymmetricalChanged();
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Guid> PDREventId
        {
            get
            {
                return _PDREventId;
            }
            set
            {
                OnPDREventIdChanging(value);
                ReportPropertyChanging("PDREventId");
                _PDREventId = StructuralObject.SetValidValue(value, "PDREventId");
                ReportPropertyChanged("PDREventId");
                OnPDREventIdChanged();
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> PDRTimeStamp
        {
            get
            {
                return _PDRTimeStamp;
            }
            set
            {
                OnPDRTimeStampChanging(value);
                ReportPropertyChanging("PDRTimeStamp");
                _PDRTimeStamp = StructuralObject.SetValidValue(value, "PDRTimeStamp");
                ReportPropertyChanged("PDRTimeStamp");
                OnPDRTimeStampChanged();
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<float> PDRDuration
        {
            get
            {
                return _PDRDuration;
            }
            set
            {
                OnPDRDurationChanging(value);
                ReportPropertyChanging("PDRDuration");
                _PDRDuration = StructuralObject.SetValidValue(value, "PDRDuration");
                ReportPropertyChanged("PDRDuration");
                OnPDRDurationChanged();
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool IsPdrAbsent
        {
            get
            {
                return _IsPdrAbsent;
            }
            set
            {
                OnIsPdrAbsentChanging(value);
                ReportPropertyChanging("IsPdrAbsent");
                _IsPdrAbsent = StructuralObject.SetValidValue(value, "IsPdrAbsent");
                ReportPropertyChanged("IsPdrAbsent");
                OnIsPdrAbsentChanged();
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> Organization
        {
            get
            {
                return _Organization;
            }
            set
            {
                OnOrganizationChanging(value);
                ReportPropertyChanging("Organization");
                _Organization = StructuralObject.SetValidValue(value, "Organization");
                ReportPropertyChanged("Organization");
                OnOrganizationChanged();
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> EpilepticActivityInterictal
        {
            get
            {
                return _EpilepticActivityInterictal;
            }
            set
            {
                OnEpilepticActivityInterictalChanging(value);
                ReportPropertyChanging("EpilepticActivityInterictal");
                _EpilepticActivityInterictal = StructuralObject.SetValidValue(value, "EpilepticActivityInterictal");
                ReportPropertyChanged("EpilepticActivityInterictal");
                OnEpilepticActivityInterictalChanged();
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string EpilepticActivityInterictalDescription
        {
            get
            {
                return _EpilepticActivityInterictalDescription;
            }
            set
            {
                OnEpilepticActivityInterictalDescriptionChanging(value);
                ReportPropertyChanging("EpilepticActivityInterictalDescription");
                _EpilepticActivityInterictalDescription = StructuralObject.SetValidValue(value, true, "EpilepticActivityInterictalDescription");
                ReportPropertyChanged("EpilepticActivityInterictalDescription");
                OnEpilepticActivityInterictalDescriptionChanged();
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> EpilepticActivityIctal
        {
            get
            {
                return _EpilepticActivityIctal;
            }
            set
            {
                OnEpilepticActivityIctalChanging(value);
                ReportPropertyChanging("EpilepticActivityIctal");
                _EpilepticActivityIctal = StructuralObject.SetValidValue(value, "EpilepticActivityIctal");
                ReportPropertyChanged("EpilepticActivityIctal");
                OnEpilepticActivityIctalChanged();
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string EpilepticActivityIctalDescription
        {
            get
            {
                return _EpilepticActivityIctalDescription;
            }
            set
            {
                OnEpilepticActivityIctalDescriptionChanging(value);
                ReportPropertyChanging("EpilepticActivityIctalDescription");
                _EpilepticActivityIctalDescription = StructuralObject.SetValidValue(value, true, "EpilepticActivityIctalDescription");
                ReportPropertyChanged("EpilepticActivityIctalDescription");
                OnEpilepticActivityIctalDescriptionChanged();
            }
        }
        #region Extensibility Method Definitions
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnExamIdChanging(global::System.Guid value);
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnExamIdChanged();
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnAlphaFrequencyLeftChanging(Nullable<float> value);
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnAlphaFrequencyLeftChanged();
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnAlphaFrequencyRightChanging(Nullable<float> value);
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnAlphaFrequencyRightChanged();
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnAlphaAmplitudeLeftChanging(Nullable<float> value);
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnAlphaAmplitudeLeftChanged();
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnAlphaAmplitudeRightChanging(Nullable<float> value);
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnAlphaAmplitudeRightChanged();
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnAlphaRegionChanging(Nullable<int> value);
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnAlphaRegionChanged();
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnSleepPatternChanging(Nullable<int> value);
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnSleepPatternChanged();
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnReactiveToEyeOpeningChanging(Nullable<int> value);
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnReactiveToEyeOpeningChanged();
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnHyperventilationChanging(int value);
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnHyperventilationChanged();
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnPhoticStimulationChanging(int value);
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnPhoticStimulationChanged();
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnArtifactsObservedChanging(int value);
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnArtifactsObservedChanged();
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnECGChanging(int value);
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnECGChanged();
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnAdditionalDescriptionChanging(string value);
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnAdditionalDescriptionChanged();
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnTechnicalDescriptionChanging(string value);
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnTechnicalDescriptionChanged();
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnAlphaFrequencySymmetricalChanging(Nullable<int> value);
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnAlphaFrequencySymmetricalChanged();
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnAlphaAmplitudeSymmetricalChanging(Nullable<int> value);
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnAlphaAmplitudeSymmetricalChanged();
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnPDREventIdChanging(Nullable<global::System.Guid> value);
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnPDREventIdChanged();
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnPDRTimeStampChanging(Nullable<global::System.DateTime> value);
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnPDRTimeStampChanged();
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnPDRDurationChanging(Nullable<float> value);
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnPDRDurationChanged();
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnIsPdrAbsentChanging(bool value);
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnIsPdrAbsentChanged();
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnOrganizationChanging(Nullable<int> value);
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnOrganizationChanged();
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnEpilepticActivityInterictalChanging(Nullable<int> value);
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnEpilepticActivityInterictalChanged();
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnEpilepticActivityInterictalDescriptionChanging(string value);
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnEpilepticActivityInterictalDescriptionChanged();
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnEpilepticActivityIctalChanging(Nullable<int> value);
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnEpilepticActivityIctalChanged();
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnEpilepticActivityIctalDescriptionChanging(string value);
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        partial void OnEpilepticActivityIctalDescriptionChanged();
        #endregion
    
    }
}
