/*
 * Maps an estimation run for a model in Entity Framework: a required result string, an integer
 * status, a timestamp and a progress value, all keyed by ModelId alone. Because ModelId is the
 * whole key, the context can track only one Estimation per model at a time. Every setter wraps its
 * store in the partial Changing and Changed hooks and in ReportPropertyChanging and
 * ReportPropertyChanged, which the object context uses to notice edits before saving.
 */
using System;
using System.Data.Common;
using System.Data.Metadata.Edm;
using System.Data.EntityClient;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ralvaTra.Signum.MachineLearning.Data
{
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="SVMModel", Name="Estimation")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class Estimation : EntityObject
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new Estimation object.
        /// </summary>
        /// <param name="modelId">Initial value of the ModelId property.</param>
        /// <param name="estimationResult">Initial value of the EstimationResult property.</param>
        /// <param name="estimationStatus">Initial value of the EstimationStatus property.</param>
        /// <param name="estimationTime">Initial value of the EstimationTime property.</param>
        /// <param name="estimationProgress">Initial value of the EstimationProgress property.</param>
        public static Estimation CreateEstimation(global::System.Guid modelId, global::System.String estimationResult, global::System.Int32 estimationStatus, global::System.DateTime estimationTime, global::System.Double estimationProgress)
        {
            // Assigns each value through its setter, so estimationResult must not be null; the
            // other arguments are value types and no setter here checks them.
            Estimation estimation = new Estimation();
            estimation.ModelId = modelId;
            estimation.EstimationResult = estimationResult;
            estimation.EstimationStatus = estimationStatus;
            estimation.EstimationTime = estimationTime;
            estimation.EstimationProgress = estimationProgress;
            return estimation;
        }

        #endregion
        #region Primitive Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ModelId
        {
            get
            {
                return _ModelId;
            }
            set
            {
                // Only the key setter compares first; re-assigning the same ModelId does nothing.
                if (_ModelId != value)
                {
                    OnModelIdChanging(value);
                    ReportPropertyChanging("ModelId");
                    _ModelId = StructuralObject.SetValidValue(value, "ModelId");
                    ReportPropertyChanged("ModelId");
                    OnModelIdChanged();
                }
            }
        }
        /// <summary>
        /// Sole key field; its property carries DataMember, so DataContract serialization includes
        /// it.
        /// </summary>
        private global::System.Guid _ModelId;
        partial void OnModelIdChanging(global::System.Guid value);
        partial void OnModelIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String EstimationResult
        {
            get
            {
                return _EstimationResult;
            }
            set
            {
                // The hook runs before the change report and the store, so a partial
                // implementation sees the incoming value while the old one is still held.
                OnEstimationResultChanging(value);
                ReportPropertyChanging("EstimationResult");
                // The false argument makes the string non-nullable, so SetValidValue throws
                // instead of storing null.
                _EstimationResult = StructuralObject.SetValidValue(value, false, "EstimationResult");
                ReportPropertyChanged("EstimationResult");
                OnEstimationResultChanged();
            }
        }
        private global::System.String _EstimationResult;
        partial void OnEstimationResultChanging(global::System.String value);
        partial void OnEstimationResultChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 EstimationStatus
        {
            get
            {
                return _EstimationStatus;
            }
            set
            {
                // Status is a plain integer; this setter enforces no set of allowed values, and
                // every assignment reports a change even when the value is the same.
                OnEstimationStatusChanging(value);
                ReportPropertyChanging("EstimationStatus");
                _EstimationStatus = StructuralObject.SetValidValue(value, "EstimationStatus");
                ReportPropertyChanged("EstimationStatus");
                OnEstimationStatusChanged();
            }
        }
        /// <summary>
        /// Backing field for status; it is 0 when an instance is created without the factory.
        /// </summary>
        private global::System.Int32 _EstimationStatus;
        partial void OnEstimationStatusChanging(global::System.Int32 value);
        partial void OnEstimationStatusChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime EstimationTime
        {
            get
            {
                return _EstimationTime;
            }
            set
            {
                // No conversion or range check appears in this setter; if an instance is built
                // without the factory and the time is never set, the field keeps
                // DateTime.MinValue.
                OnEstimationTimeChanging(value);
                ReportPropertyChanging("EstimationTime");
                _EstimationTime = StructuralObject.SetValidValue(value, "EstimationTime");
                ReportPropertyChanged("EstimationTime");
                OnEstimationTimeChanged();
            }
        }
        private global::System.DateTime _EstimationTime;
        partial void OnEstimationTimeChanging(global::System.DateTime value);
        partial void OnEstimationTimeChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Double EstimationProgress
        {
            get
            {
                return _EstimationProgress;
            }
            set
            {
                // This setter checks no range, so the caller decides the scale of the progress
                // value.
                OnEstimationProgressChanging(value);
                ReportPropertyChanging("EstimationProgress");
                _EstimationProgress = StructuralObject.SetValidValue(value, "EstimationProgress");
                ReportPropertyChanged("EstimationProgress");
                // The Changed hook fires last, after the context has been told that the change is
                // complete.
                OnEstimationProgressChanged();
            }
        }
        private global::System.Double _EstimationProgress;
        partial void OnEstimationProgressChanging(global::System.Double value);
        partial void OnEstimationProgressChanged();

        #endregion
    }
}
