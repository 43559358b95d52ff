/*
 * Defines Site2PerspectiveSync as an Entity Framework entity whose key is the pair SiteId and
 * PerspectiveId, with a navigation to its parent Site through the FK_Site2PerspectiveSync_Site
 * relationship. Both key setters skip unchanged values and otherwise run hooks and change reports
 * around the write. Site and SiteReference both go through the entity's RelationshipManager with
 * the same relationship and role names, so they read and write the same related end.
 */
using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ralvaTra.Patient.Data
{
    [EdmEntityType(NamespaceName = "ralvaTra.Patient.Data.PatManModel", Name = "Site2PerspectiveSync")]
    [global::System.Serializable]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference = true)]
    public partial class Site2PerspectiveSync : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new Site2PerspectiveSync object.
        /// </summary>
        /// <param name="siteId">Initial value of the SiteId property.</param>
        /// <param name="perspectiveId">Initial value of the PerspectiveId property.</param>
        public static Site2PerspectiveSync CreateSite2PerspectiveSync(System.Guid siteId, System.Guid perspectiveId)
        {
            // Sets both key parts through their setters; no Site object is attached, so the Site
            // navigation stays empty until one is assigned or loaded.
            Site2PerspectiveSync site2PerspectiveSync = new Site2PerspectiveSync();
            site2PerspectiveSync.SiteId = siteId;
            site2PerspectiveSync.PerspectiveId = perspectiveId;
            return site2PerspectiveSync;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// First half of the composite key; a row is identified only by SiteId together with
        /// PerspectiveId.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public System.Guid SiteId
        {
            get
            {
                return _SiteId;
            }
            set
            {
                // Equality guard: the same SiteId assigned again raises no hooks or reports.
                if (_SiteId != value)
                {
                    OnSiteIdChanging(value);
                    ReportPropertyChanging("SiteId");
                    _SiteId = StructuralObject.SetValidValue(value, "SiteId");
                    ReportPropertyChanged("SiteId");
                    OnSiteIdChanged();
                }
            }
        }
        private System.Guid _SiteId;
        partial void OnSiteIdChanging(System.Guid value);
        partial void OnSiteIdChanged();
    
        /// <summary>
        /// Second half of the composite key, guarded the same way as SiteId.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public System.Guid PerspectiveId
        {
            get
            {
                return _PerspectiveId;
            }
            set
            {
                if (_PerspectiveId != value)
                {
                    OnPerspectiveIdChanging(value);
                    ReportPropertyChanging("PerspectiveId");
                    _PerspectiveId = StructuralObject.SetValidValue(value, "PerspectiveId");
                    ReportPropertyChanged("PerspectiveId");
                    OnPerspectiveIdChanged();
                }
            }
        }
        private System.Guid _PerspectiveId;
        partial void OnPerspectiveIdChanging(System.Guid value);
        partial void OnPerspectiveIdChanged();

        #endregion
    
        #region Navigation Properties
    
        /// <summary>
        /// Parent Site of FK_Site2PerspectiveSync_Site
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember()]
        [EdmRelationshipNavigationProperty("ralvaTra.Patient.Data.PatManModel", "FK_Site2PerspectiveSync_Site", "Site")]
        public Site Site
        {
            get
            {
                // Looks up the reference end by the full relationship name and the role name;
                // Value is the related Site, or null when none is attached or loaded. Both strings
                // must match the model exactly, or the lookup fails at run time.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Site>("ralvaTra.Patient.Data.PatManModel.FK_Site2PerspectiveSync_Site", "Site").Value;
            }
            // Setting Value changes the relationship held by the RelationshipManager rather than
            // writing a field. XmlIgnore and SoapIgnore keep this property out of XML and SOAP
            // output, while DataMember keeps it in data contract output.
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Site>("ralvaTra.Patient.Data.PatManModel.FK_Site2PerspectiveSync_Site", "Site").Value = value;
            }
        }
    
        /// <summary>
        /// Parent Site of FK_Site2PerspectiveSync_Site
        /// </summary>
        [Browsable(false)]
        [DataMember()]
        public EntityReference<Site> SiteReference
        {
            // Returns the EntityReference itself, which callers can use to load or inspect the
            // related Site; Browsable(false) hides it from designer property grids.
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Site>("ralvaTra.Patient.Data.PatManModel.FK_Site2PerspectiveSync_Site", "Site");
            }
            set
            {
                // A null assignment is ignored and the existing reference stays; a non-null one is
                // passed to InitializeRelatedReference, which attaches that EntityReference, for
                // example one produced by deserialization, to this entity.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Site>("ralvaTra.Patient.Data.PatManModel.FK_Site2PerspectiveSync_Site", "Site", value);
                }
            }
        }

        #endregion
    }
}
