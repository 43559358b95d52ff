/*
 * Maps one numeric constant of a stored model for Entity Framework. The pair SVMModelId and
 * ConstantIndex identifies each constant, so one model can own several constants told apart by
 * index. Value is the only non-key field. Setters follow the hook, ReportPropertyChanging, store,
 * ReportPropertyChanged, hook order that lets the object context track edits.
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
    [EdmEntityTypeAttribute(NamespaceName="SVMModel", Name="DecisionFunctionConstant")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class DecisionFunctionConstant : EntityObject
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new DecisionFunctionConstant object.
        /// </summary>
        /// <param name="sVMModelId">Initial value of the SVMModelId property.</param>
        /// <param name="constantIndex">Initial value of the ConstantIndex property.</param>
        /// <param name="value">Initial value of the Value property.</param>
        public static DecisionFunctionConstant CreateDecisionFunctionConstant(global::System.Guid sVMModelId, global::System.Int32 constantIndex, global::System.Double value)
        {
            // Sets both key parts and the value through the setters; two constants with the same
            // SVMModelId and ConstantIndex would share one entity key, and the context cannot
            // track them as separate objects.
            DecisionFunctionConstant decisionFunctionConstant = new DecisionFunctionConstant();
            decisionFunctionConstant.SVMModelId = sVMModelId;
            decisionFunctionConstant.ConstantIndex = constantIndex;
            decisionFunctionConstant.Value = value;
            return decisionFunctionConstant;
        }

        #endregion
        #region Primitive Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid SVMModelId
        {
            get
            {
                return _SVMModelId;
            }
            set
            {
                // First part of the composite key; the equality guard means an unchanged Guid
                // triggers no hooks or notifications.
                if (_SVMModelId != value)
                {
                    OnSVMModelIdChanging(value);
                    ReportPropertyChanging("SVMModelId");
                    _SVMModelId = StructuralObject.SetValidValue(value, "SVMModelId");
                    ReportPropertyChanged("SVMModelId");
                    OnSVMModelIdChanged();
                }
            }
        }
        private global::System.Guid _SVMModelId;
        partial void OnSVMModelIdChanging(global::System.Guid value);
        partial void OnSVMModelIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 ConstantIndex
        {
            get
            {
                return _ConstantIndex;
            }
            set
            {
                // Second part of the composite key, with the same unchanged-value guard; for
                // example, model G with indexes 0, 1 and 2 gives three distinct keys (G,0), (G,1)
                // and (G,2).
                if (_ConstantIndex != value)
                {
                    OnConstantIndexChanging(value);
                    ReportPropertyChanging("ConstantIndex");
                    _ConstantIndex = StructuralObject.SetValidValue(value, "ConstantIndex");
                    ReportPropertyChanged("ConstantIndex");
                    OnConstantIndexChanged();
                }
            }
        }
        private global::System.Int32 _ConstantIndex;
        /// <summary>
        /// Partial hooks called around each index change; if nothing else in the partial class
        /// implements them, the calls do nothing.
        /// </summary>
        partial void OnConstantIndexChanging(global::System.Int32 value);
        partial void OnConstantIndexChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Double Value
        {
            get
            {
                return _Value;
            }
            // No equality guard here: every assignment of Value, even of the same double, reports
            // a change and runs both hooks.
            set
            {
                OnValueChanging(value);
                ReportPropertyChanging("Value");
                _Value = StructuralObject.SetValidValue(value, "Value");
                ReportPropertyChanged("Value");
                OnValueChanged();
            }
        }
        /// <summary>
        /// Backing field for Value; it holds 0.0 until set, and the attribute on the property marks
        /// it non-nullable.
        /// </summary>
        private global::System.Double _Value;
        partial void OnValueChanging(global::System.Double value);
        partial void OnValueChanged();

        #endregion
    }
}
