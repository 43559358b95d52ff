/*
 * Holds one named numeric parameter of an overview as an Entity Framework entity keyed by the pair
 * of OverivewId and ParameterName, with Value as its only non-key column. The factory fills all
 * three. Setters bracket each write with the partial Changing and Changed hooks and the
 * change-tracking reports. The key setters skip everything when the value is unchanged, while
 * Value reports a change on every assignment.
 */
namespace ralvaTra.Signum.Config.Data
{
    using System;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="ConfigModel", Name="CfgOverviewParameter")]
    public partial class CfgOverviewParameter : EntityObject
    {
        #region Factory Method
        /// <summary>
        /// Create a new CfgOverviewParameter object.
        /// </summary>
        /// <param name="overivewId">Initial value of the OverivewId property.</param>
        /// <param name="parameterName">Initial value of the ParameterName property.</param>
        /// <param name="value">Initial value of the Value property.</param>
        public static CfgOverviewParameter CreateCfgOverviewParameter(global::System.Guid overivewId, global::System.String parameterName, global::System.Double value)
        {
            // A new instance starts with Guid.Empty, a null ParameterName and 0.0, and these
            // starting values decide whether the key setters below see a change.
            CfgOverviewParameter cfgOverviewParameter = new CfgOverviewParameter();
            cfgOverviewParameter.OverivewId = overivewId;
            // A null name equals the initial null, so the guard skips the setter body and the
            // non-null check never runs; the entity then holds a null key part.
            cfgOverviewParameter.ParameterName = parameterName;
            cfgOverviewParameter.Value = value;
            return cfgOverviewParameter;
        }
        #endregion
        #region Primitive Properties
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid OverivewId
        {
            get
            {
                return _OverivewId;
            }
            set
            {
                if (_OverivewId != value)
                {
                    OnOverivewIdChanging(value);
                    ReportPropertyChanging("OverivewId");
                    _OverivewId = StructuralObject.SetValidValue(value, "OverivewId");
                    ReportPropertyChanged("OverivewId");
                    OnOverivewIdChanged();
                }
            }
        }
        private global::System.Guid _OverivewId;
        partial void OnOverivewIdChanging(global::System.Guid value);
        partial void OnOverivewIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String ParameterName
        {
            get
            {
                return _ParameterName;
            }
            set
            {
                // String comparison here is by value, so assigning an equal string from another
                // instance also counts as no change.
                if (_ParameterName != value)
                {
                    OnParameterNameChanging(value);
                    ReportPropertyChanging("ParameterName");
                    // The false argument marks the column as non-nullable, so a null that gets
                    // past the guard, because the current name is not null, is rejected with an
                    // exception before the field changes.
                    _ParameterName = StructuralObject.SetValidValue(value, false, "ParameterName");
                    ReportPropertyChanged("ParameterName");
                    OnParameterNameChanged();
                }
            }
        }
        private global::System.String _ParameterName;
        partial void OnParameterNameChanging(global::System.String value);
        partial void OnParameterNameChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Double Value
        {
            get
            {
                return _Value;
            }
            set
            {
                // There is no equality guard here: writing 2.5 over 2.5 still raises both hooks
                // and both reports, so the property is reported as changed.
                OnValueChanging(value);
                ReportPropertyChanging("Value");
                _Value = StructuralObject.SetValidValue(value, "Value");
                ReportPropertyChanged("Value");
                OnValueChanged();
            }
        }
        private global::System.Double _Value;
        partial void OnValueChanging(global::System.Double value);
        partial void OnValueChanged();

        #endregion

    
    }
}
