/*
 * An Entity Framework EntityObject for one row of the DistributorPersonsView view. PersonId is its
 * entity key. Each setter wraps the store in ReportPropertyChanging and ReportPropertyChanged so
 * the change tracker records the edit. The string properties reject null through
 * SetValidValue(value, false).
 */
namespace Customers.Data
{
    using global::System;
    using global::System.Data.Objects.DataClasses;
    using global::System.Runtime.Serialization;

    /// <summary>
    /// Read-only view row: a person of a distributor together with the distributor's name.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="FENVEZACustomersModel", Name="DistributorPersonsView")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class DistributorPersonsView : EntityObject
    {
        private Guid _PersonId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public Guid PersonId
        {
            get { return _PersonId; }
            set
            {
                // Only the key setter skips the reports when the value is unchanged. The other
                // setters report every assignment, even one that sets the same value.
                if (_PersonId != value)
                {
                    ReportPropertyChanging("PersonId");
                    _PersonId = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("PersonId");
                }
            }
        }

        private string _Name;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string Name
        {
            get { return _Name; }
            // Passing false makes SetValidValue reject a null name, matching IsNullable=false.
            set { ReportPropertyChanging("Name"); _Name = StructuralObject.SetValidValue(value, false); ReportPropertyChanged("Name"); }
        }

        private Guid _DistributorId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public Guid DistributorId
        {
            get { return _DistributorId; }
            // The key is PersonId alone, so several rows can share one DistributorId.
            set { ReportPropertyChanging("DistributorId"); _DistributorId = StructuralObject.SetValidValue(value); ReportPropertyChanged("DistributorId"); }
        }

        private string _DistributorName;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string DistributorName
        {
            get { return _DistributorName; }
            set { ReportPropertyChanging("DistributorName"); _DistributorName = StructuralObject.SetValidValue(value, false); ReportPropertyChanged("DistributorName"); }
        }
    }
}
