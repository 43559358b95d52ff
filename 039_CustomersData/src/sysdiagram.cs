namespace Customers.Data
{
    using global::System;
    using global::System.Data.Objects.DataClasses;
    using global::System.Runtime.Serialization;

    /// <summary>
    /// The SQL Server diagram table (dbo.sysdiagrams) as the model imports it.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="FENVEZACustomersModel", Name="sysdiagram")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class sysdiagram : EntityObject
    {
        private string _name;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string name
        {
            get { return _name; }
            // SetValidValue(value, false) rejects a null name, matching IsNullable=false.
            set { ReportPropertyChanging("name"); _name = StructuralObject.SetValidValue(value, false); ReportPropertyChanged("name"); }
        }

        private int _principal_id;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int principal_id
        {
            get { return _principal_id; }
            set { ReportPropertyChanging("principal_id"); _principal_id = StructuralObject.SetValidValue(value); ReportPropertyChanged("principal_id"); }
        }

        private int _diagram_id;
        /// <summary>
        /// diagram_id alone identifies the row; name is an ordinary column.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public int diagram_id
        {
            get { return _diagram_id; }
            set
            {
                // Only the key setter skips the reports when the value is unchanged.
                if (_diagram_id != value)
                {
                    ReportPropertyChanging("diagram_id");
                    _diagram_id = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("diagram_id");
                }
            }
        }

        private Nullable<int> _version;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> version
        {
            get { return _version; }
            // version is Nullable<int>, so null is accepted and reported like any other value.
            set { ReportPropertyChanging("version"); _version = StructuralObject.SetValidValue(value); ReportPropertyChanged("version"); }
        }

        private byte[] _definition;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public byte[] definition
        {
            get { return StructuralObject.GetValidValue(_definition); }
            // Passing true lets definition be set to null, matching IsNullable=true.
            set { ReportPropertyChanging("definition"); _definition = StructuralObject.SetValidValue(value, true); ReportPropertyChanged("definition"); }
        }
    }
}
