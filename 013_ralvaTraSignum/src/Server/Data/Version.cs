/*
 * Defines a persisted version row with an integer key and a required description. The factory
 * fills both fields through their setters, which report the change to the tracker.
 */
using System;
using System.ComponentModel;
using System.Data.Entity;
using System.Data.EntityClient;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ralvaTra.Signum.Server.Data
{
    [DataContract(IsReference = true)]
    [Serializable()]
    [EdmEntityTypeAttribute(NamespaceName="SignumFENVEZADataModel", Name="Version")]
    public class Version : EntityObject
    {
        /// <summary>
        /// A null description throws from the Description setter while the version is being built
        /// here.
        /// </summary>
        public static Version CreateVersion(global::System.Int32 versionId, global::System.String description)
        {
            Version version = new Version();
            version.VersionId = versionId;
            version.Description = description;
            return version;
        }
    
        private global::System.Int32 _VersionId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 VersionId
        {
            get
            {
                return _VersionId;
            }
            set
            {
                // Reassigning the same VersionId is skipped, so a tracked row gets no key-change
                // notification.
                if (_VersionId != value)
                {
                    ReportPropertyChanging("VersionId");
                    _VersionId = StructuralObject.SetValidValue(value, "VersionId");
                    ReportPropertyChanged("VersionId");
                }
            }
        }
    
        private global::System.String _Description;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Description
        {
            get
            {
                return _Description;
            }
            set
            {
                ReportPropertyChanging("Description");
                // Passing false makes null invalid, so the description can be empty but never
                // null.
                _Description = StructuralObject.SetValidValue(value, false, "Description");
                ReportPropertyChanged("Description");
            }
        }
    }
}
