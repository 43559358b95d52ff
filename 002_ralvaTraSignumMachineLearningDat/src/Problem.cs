/*
 * Maps a problem definition: a required name, a class count, and the key of its feature
 * calculator, plus in-memory extras for binding and transport. The FeatureCalculator property
 * keeps the related object and copies its key into FeatureCalculatorId, while ClassCountString
 * turns text into ClassCount. Classifications holds an array that travels only through data
 * contract serialization. Model links to a Problem through ProblemId and its own Problem property,
 * which copies this entity's key.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.MachineLearning.Data
{
    [Serializable]
    [EdmEntityType(NamespaceName = "SVMModel", Name = "Problem")]
    [DataContract(IsReference = true)]
    public class Problem : EntityObject
    {
        private System.Guid _ProblemId;
        private string _Name;
        private int _ClassCount;
        private System.Guid _FeatureCalculatorId;

        /// <summary>
        /// Sets the four columns only. FeatureCalculator and Classifications stay null until they
        /// are assigned separately.
        /// </summary>
        public static Problem CreateProblem(Guid problemId, string name, int classCount, Guid featureCalculatorId)
        {
            return new Problem
            {
                ProblemId = problemId,
                Name = name,
                ClassCount = classCount,
                FeatureCalculatorId = featureCalculatorId,
            };
        }

        #region Scalar Properties

        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public System.Guid ProblemId
        {
            get
            {
                return _ProblemId;
            }
            set
            {
                // Re-assigning the same key raises no reports. Model.Problem compares against this
                // id when deciding whether to copy it.
                if (_ProblemId != value)
                {
                    ReportPropertyChanging("ProblemId");
                    _ProblemId = StructuralObject.SetValidValue(value, "ProblemId");
                    ReportPropertyChanged("ProblemId");
                }
            }
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                ReportPropertyChanging("Name");
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
            }
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public int ClassCount
        {
            get
            {
                return _ClassCount;
            }
            set
            {
                ReportPropertyChanging("ClassCount");
                _ClassCount = StructuralObject.SetValidValue(value, "ClassCount");
                ReportPropertyChanged("ClassCount");
            }
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public System.Guid FeatureCalculatorId
        {
            get
            {
                return _FeatureCalculatorId;
            }
            set
            {
                ReportPropertyChanging("FeatureCalculatorId");
                _FeatureCalculatorId = StructuralObject.SetValidValue(value, "FeatureCalculatorId");
                ReportPropertyChanged("FeatureCalculatorId");
            }
        }

        #endregion

        #region Navigation Properties
        /// <summary>
        /// A DataMember field, so the related calculator travels with the problem under data
        /// contract serialization.
        /// </summary>
        [DataMember]
        private FeatureCalculator _featureCalculator;
        /// <summary>
        /// Assigning a calculator sets its key through FeatureCalculatorId, so the change is reported.
        /// A null value keeps the old key.
        /// </summary>
        public FeatureCalculator FeatureCalculator
        {
            get
            {
                return this._featureCalculator;
            }
            set
            {
                if (value != null && value.FeatureCalculatorId != this._FeatureCalculatorId)
                {
                    this.FeatureCalculatorId = value.FeatureCalculatorId;
                }
                this._featureCalculator = value;
                // OnPropertyChanged only raises the PropertyChanged event for listeners, whatever
                // the entity state. The key change above, in contrast, goes through
                // ReportPropertyChanged and so reaches the change tracker.
                this.OnPropertyChanged("FeatureCalculator");
            }
        }
        #endregion

        #region Extended properties

        public string ClassCountString
        {
            get
            {
                return this.ClassCount.ToString();
            }
            set
            {
                int classCount = 0;
                // A failed parse yields 0: "3" sets ClassCount to 3, while "three" or null set it
                // to 0. The ClassCount setter reports the change, and no extra report is raised
                // here.
                Int32.TryParse(value, out classCount);
                this.ClassCount = classCount;
            }
        }

        /// <summary>
        /// Neither mapped nor reported on change. Replacing the array or editing its elements goes
        /// unseen by the change tracker; only data contract serialization carries it.
        /// </summary>
        [DataMember]
        private Classification[] _classifications;
        public Classification[] Classifications
        {
            get { return _classifications; }
            set { _classifications = value; }
        }

        #endregion

    }
}
