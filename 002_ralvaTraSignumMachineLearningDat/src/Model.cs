/*
 * Stores one trained-model record as an Entity Framework entity, and also carries runtime-only
 * state for binding and transport. Scalar properties map to columns and report each change to the
 * change tracker. ModelType, Problem and SourceType hold related objects and copy their keys into
 * ModelTypeId, ProblemId and SourceTypeId. Assigning ModelType also drives ExtraData: the SVM type
 * builds a fresh SVMModel, null clears it, and any other type throws. ExtraData then stamps the
 * current ModelId into that object, and only at assignment, so ModelId should be set before
 * ModelType. Under data contract serialization only DataMember members travel, so _problem and
 * Data go along but ModelType, SourceType and ExtraData do not.
 */
using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.MachineLearning.Data
{
    [Serializable]
    [EdmEntityType(NamespaceName = "SVMModel", Name = "Model")]
    [DataContract(IsReference = true)]
    public class Model : EntityObject
    {
        /// <summary>
        /// _ModelId backs the entity key; the other fields back mapped columns, and only _Lowcut
        /// and _Highcut may hold null.
        /// </summary>
        private System.Guid _ModelId;
        private System.Guid _ModelTypeId;
        private System.Guid _ProblemId;
        private string _Name;
        private string _Description;
        private System.DateTime _Created;
        private int _Status;
        private double _Progress;
        private System.Guid _SourceTypeId;
        private int _BlockSize;
        private int _Offset;
        private Nullable<double> _Lowcut;
        private Nullable<double> _Highcut;
        private bool _Notch;

        /// <summary>
        /// Fills only the non-nullable columns, through their setters. Lowcut and Highcut stay
        /// null, and ModelType, Problem, SourceType and ExtraData stay unset, so no SVMModel is
        /// built here. ModelId is assigned first, so a later ModelType assignment stamps this id
        /// into ExtraData.
        /// </summary>
        public static Model CreateModel(Guid modelId, Guid modelTypeId, Guid problemId, string name, string description, System.DateTime created, int status, double progress, Guid sourceTypeId, int blockSize, int offset, bool notch)
        {
            return new Model
            {
                ModelId = modelId,
                ModelTypeId = modelTypeId,
                ProblemId = problemId,
                Name = name,
                Description = description,
                Created = created,
                Status = status,
                Progress = progress,
                SourceTypeId = sourceTypeId,
                BlockSize = blockSize,
                Offset = offset,
                Notch = notch,
            };
        }

        #region Scalar Properties

        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public System.Guid ModelId
        {
            get
            {
                return _ModelId;
            }
            set
            {
                // Only the key setter compares first, so assigning the same id raises no changing
                // or changed report. The other scalar setters below report on every assignment,
                // even of an equal value.
                if (_ModelId != value)
                {
                    ReportPropertyChanging("ModelId");
                    _ModelId = StructuralObject.SetValidValue(value, "ModelId");
                    ReportPropertyChanged("ModelId");
                }
            }
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public System.Guid ModelTypeId
        {
            get
            {
                return _ModelTypeId;
            }
            set
            {
                ReportPropertyChanging("ModelTypeId");
                _ModelTypeId = StructuralObject.SetValidValue(value, "ModelTypeId");
                ReportPropertyChanged("ModelTypeId");
            }
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public System.Guid ProblemId
        {
            get
            {
                return _ProblemId;
            }
            set
            {
                ReportPropertyChanging("ProblemId");
                _ProblemId = StructuralObject.SetValidValue(value, "ProblemId");
                ReportPropertyChanged("ProblemId");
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
                // The false argument marks the column non-nullable, so SetValidValue rejects a
                // null name with an exception. By then ReportPropertyChanging has already run, but
                // no changed report follows and the field keeps its old value.
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
            }
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                ReportPropertyChanging("Description");
                // Description is non-nullable like Name, so a null value is rejected here as well.
                _Description = StructuralObject.SetValidValue(value, false, "Description");
                ReportPropertyChanged("Description");
            }
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public System.DateTime Created
        {
            get
            {
                return _Created;
            }
            set
            {
                ReportPropertyChanging("Created");
                _Created = StructuralObject.SetValidValue(value, "Created");
                ReportPropertyChanged("Created");
            }
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public int Status
        {
            get
            {
                return _Status;
            }
            set
            {
                ReportPropertyChanging("Status");
                _Status = StructuralObject.SetValidValue(value, "Status");
                ReportPropertyChanged("Status");
            }
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public double Progress
        {
            get
            {
                return _Progress;
            }
            set
            {
                ReportPropertyChanging("Progress");
                _Progress = StructuralObject.SetValidValue(value, "Progress");
                ReportPropertyChanged("Progress");
            }
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public System.Guid SourceTypeId
        {
            get
            {
                return _SourceTypeId;
            }
            set
            {
                ReportPropertyChanging("SourceTypeId");
                _SourceTypeId = StructuralObject.SetValidValue(value, "SourceTypeId");
                ReportPropertyChanged("SourceTypeId");
            }
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public int BlockSize
        {
            get
            {
                return _BlockSize;
            }
            set
            {
                ReportPropertyChanging("BlockSize");
                _BlockSize = StructuralObject.SetValidValue(value, "BlockSize");
                ReportPropertyChanged("BlockSize");
            }
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public int Offset
        {
            get
            {
                return _Offset;
            }
            set
            {
                ReportPropertyChanging("Offset");
                _Offset = StructuralObject.SetValidValue(value, "Offset");
                ReportPropertyChanged("Offset");
            }
        }

        /// <summary>
        /// Lowcut and Highcut are the only nullable columns on this entity. CreateModel never sets
        /// them, so a new model starts with both null.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public Nullable<double> Lowcut
        {
            get
            {
                return _Lowcut;
            }
            set
            {
                ReportPropertyChanging("Lowcut");
                _Lowcut = StructuralObject.SetValidValue(value, "Lowcut");
                ReportPropertyChanged("Lowcut");
            }
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public Nullable<double> Highcut
        {
            get
            {
                return _Highcut;
            }
            set
            {
                ReportPropertyChanging("Highcut");
                _Highcut = StructuralObject.SetValidValue(value, "Highcut");
                ReportPropertyChanged("Highcut");
            }
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public bool Notch
        {
            get
            {
                return _Notch;
            }
            set
            {
                ReportPropertyChanging("Notch");
                _Notch = StructuralObject.SetValidValue(value, "Notch");
                ReportPropertyChanged("Notch");
            }
        }

        #endregion

        #region Navigation Properties

        /// <summary>
        /// Held in memory only; it is not a DataMember, so data contract serialization leaves it
        /// out.
        /// </summary>
        private ModelType _modelType;
        /// <summary>
        /// Setting a related type copies its key through ModelTypeId, so the key change is reported.
        /// </summary>
        public ModelType ModelType
        {
            get
            {
                return this._modelType;
            }
            set
            {
                // Only a non-null type with a different key goes through the ModelTypeId setter.
                // Assigning null leaves ModelTypeId at its old value.
                if (value != null && value.ModelTypeId != this._ModelTypeId)
                {
                    this.ModelTypeId = value.ModelTypeId;
                }
                this._modelType = value;
                // The ModelType change itself is reported only while the entity is detached. Once
                // attached, only a ModelTypeId change made above is reported.
                if (EntityState == System.Data.EntityState.Detached)
                {
                    this.ReportPropertyChanged("ModelType");
                }

                // Clearing the type clears ExtraData too; the ExtraData setter skips its ModelId
                // copy for null.
                if (this._modelType == null)
                {
                    ExtraData = null;
                    return;
                }

                // Every assignment of the SVM type replaces ExtraData, even re-assigning the same
                // type. The new SVMModel gets a fresh SVMModelId and RBF / C_SVC defaults, so any
                // earlier settings held in ExtraData are dropped.
                if (_modelType.ModelTypeId == MachineLearningModelTypes.SVM)
                {
                    // The ExtraData setter copies this model's current ModelId into the new
                    // object. A later change to ModelId is not carried into it.
                    ExtraData = new SVMModel()
                    {
                        SVMModelId = Guid.NewGuid(),
                        KernelType = (int)KernelTypes.RBF,
                        SvmType = (int)SvmTypes.C_SVC,
                    };
                    return;
                }
                // Any other non-null type throws, but only after the field and ModelTypeId are
                // already updated and, while detached, the change is reported.
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Unlike the other related objects, _problem is a DataMember, so the related problem
        /// travels with the model under data contract serialization.
        /// </summary>
        [DataMember]
        private Problem _problem;
        public Problem Problem
        {
            get
            {
                return this._problem;
            }
            // Follows the same key-copy rule as ModelType: null leaves ProblemId unchanged, and
            // the Problem change is reported only while detached. Unlike ModelType, there is no
            // ExtraData side effect.
            set
            {
                if (value != null && value.ProblemId != this._ProblemId)
                {
                    this.ProblemId = value.ProblemId;
                }
                this._problem = value;

                if (EntityState == System.Data.EntityState.Detached)
                {
                    this.ReportPropertyChanged("Problem");
                }
            }
        }

        #endregion

        #region Extended properties

        /// <summary>
        /// Holds the object specific to the model type; it is neither mapped nor a DataMember.
        /// </summary>
        private Object _extraData;

        public Object ExtraData
        {
            get
            {
                return _extraData;
            }
            // A non-null value must implement IModel. Otherwise the as-cast yields null and the
            // ModelId write throws, after _extraData has already been replaced.
            set
            {
                _extraData = value;

                // A null value skips the key copy.
                if (value != null)
                {
                    (_extraData as IModel).ModelId = ModelId;
                }

                if (EntityState == System.Data.EntityState.Detached)
                {
                    this.ReportPropertyChanged("ExtraData");
                }
            }
        }

        /// <summary>
        /// Exposes BlockSize as text for binding; it is not a mapped column itself.
        /// </summary>
        public string BlockSizeString
        {
            get
            {
                return this.BlockSize.ToString();
            }
            set
            {
                int blockSize = 0;
                // TryParse writes 0 when the text is not an int, so "512" gives 512 while "abc" or
                // null give 0. The previous BlockSize is not kept on failure.
                Int32.TryParse(value, out blockSize);
                this.BlockSize = blockSize;
                // The BlockSize setter has already reported the change. While detached, a second
                // BlockSize change is raised here.
                if (EntityState == System.Data.EntityState.Detached)
                {
                    this.ReportPropertyChanged("BlockSize");
                }
            }
        }

        public string OffsetString
        {
            get
            {
                return this.Offset.ToString();
            }
            set
            {
                int offset = 0;
                // Uses the same parse rule as BlockSizeString: "-3" gives -3, and any unparsable
                // text gives 0.
                Int32.TryParse(value, out offset);
                this.Offset = offset;
                if (EntityState == System.Data.EntityState.Detached)
                {
                    this.ReportPropertyChanged("Offset");
                }
            }
        }

        private SourceType _sourceType;
        /// <summary>
        /// Setting SourceType has no ExtraData side effect, and the SourceType change is reported
        /// only while detached. The _sourceType field is not a DataMember, so it is not serialized
        /// by data contract.
        /// </summary>
        public SourceType SourceType
        {
            get
            {
                return this._sourceType;
            }
            set
            {
                // Same key-copy rule as ModelType: only a non-null, different value updates
                // SourceTypeId, through its setter, so the key change is reported.
                if (value != null && value.SourceTypeId != this._SourceTypeId)
                {
                    this.SourceTypeId = value.SourceTypeId;
                }
                this._sourceType = value;
                if (EntityState == System.Data.EntityState.Detached)
                {
                    this.ReportPropertyChanged("SourceType");
                }
            }
        }

        /// <summary>
        /// A plain auto-property, serialized as a DataMember but not mapped to a column. Assigning
        /// it raises no change report, so the change tracker does not see new bytes.
        /// </summary>
        [DataMember]
        public Byte[] Data { get; set; }

        private double _estimationProgress;
        /// <summary>
        /// Runtime-only value. It reports a change on every set while detached, but is neither mapped nor a data
        /// member.
        /// </summary>
        public double EstimationProgress
        {
            get { return _estimationProgress; }
            set { _estimationProgress = value; if (EntityState == System.Data.EntityState.Detached) this.ReportPropertyChanged("EstimationProgress"); }
        }

        #endregion
    }
}
