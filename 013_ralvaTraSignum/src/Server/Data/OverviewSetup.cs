/*
 * Defines the persisted record for an overview setup: an exam id, a name, an as-recorded flag and
 * a height. Its id is the entity key. The static factory builds a new instance by running every
 * scalar setter. Each setter reports the change to Entity Framework's change tracker before and
 * after storing the value. The Overviews property reads and writes the related Overview rows
 * through the relationship manager, not through a field, so the tracker owns that collection.
 */
using System;
using System.Data.Entity;
using System.Data.EntityClient;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ralvaTra.Signum.Server.Data
{
    /// <summary>
    /// IsReference = true makes the DataContractSerializer write an instance once and point back to
    /// it when it shows up again in the same graph.
    /// </summary>
    [DataContract(IsReference = true)]
    [Serializable()]
    [EdmEntityTypeAttribute(NamespaceName="SignumFENVEZADataModel", Name="OverviewSetup")]
    public class OverviewSetup : EntityObject
    {
        /// <summary>
        /// Sets all five scalars through their setters, so the change notifications fire and a null
        /// name throws here rather than when the entity is saved.
        /// </summary>
        public static OverviewSetup CreateOverviewSetup(global::System.Guid overviewSetupId, global::System.Guid examId, global::System.String name, global::System.Boolean asRecorded, global::System.Double height)
        {
            OverviewSetup overviewSetup = new OverviewSetup();
            overviewSetup.OverviewSetupId = overviewSetupId;
            overviewSetup.ExamId = examId;
            overviewSetup.Name = name;
            overviewSetup.AsRecorded = asRecorded;
            overviewSetup.Height = height;
            return overviewSetup;
        }

        private global::System.Guid _OverviewSetupId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid OverviewSetupId
        {
            get
            {
                return _OverviewSetupId;
            }
            set
            {
                // Assigning an equal key does nothing, so setting the same id on an entity that is
                // already tracked does not trigger Entity Framework's key-change notification.
                if (_OverviewSetupId != value)
                {
                    ReportPropertyChanging("OverviewSetupId");
                    _OverviewSetupId = StructuralObject.SetValidValue(value, "OverviewSetupId");
                    ReportPropertyChanged("OverviewSetupId");
                }
            }
        }
    
        private global::System.Guid _ExamId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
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
    
        private global::System.String _Name;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                ReportPropertyChanging("Name");
                // The false argument marks the value as not nullable, so assigning null throws
                // instead of storing it.
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
            }
        }
    
        private global::System.Boolean _AsRecorded;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean AsRecorded
        {
            get
            {
                return _AsRecorded;
            }
            set
            {
                ReportPropertyChanging("AsRecorded");
                _AsRecorded = StructuralObject.SetValidValue(value, "AsRecorded");
                ReportPropertyChanged("AsRecorded");
            }
        }
    
        private global::System.Double _Height;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Double Height
        {
            get
            {
                return _Height;
            }
            set
            {
                ReportPropertyChanging("Height");
                _Height = StructuralObject.SetValidValue(value, "Height");
                ReportPropertyChanged("Height");
            }
        }
    
        /// <summary>
        /// XmlIgnore and SoapIgnore keep this relation out of XML and SOAP output, while DataMember
        /// keeps it in DataContract output.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SignumFENVEZADataModel", "FK_Overview_OverviewSetup1", "Overview")]
        public EntityCollection<Overview> Overviews
        {
            get
            {
                // Returns the collection held by the relationship manager under the
                // FK_Overview_OverviewSetup1 relation, so repeated reads give back the same
                // tracked collection.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Overview>("SignumFENVEZADataModel.FK_Overview_OverviewSetup1", "Overview");
            }
            set
            {
                // Assigning null is silently ignored; a non-null collection is attached as this
                // entity's related collection.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Overview>("SignumFENVEZADataModel.FK_Overview_OverviewSetup1", "Overview", value);
                }
            }
        }
    }
}
