/*
 * Holds one network-interface row belonging to an amplifier unit as an Entity Framework entity.
 * The row is keyed by AmplifierUnitNicId and linked to its parent CfgAmplifierUnitInfo through the
 * FK_CfgAmplifierUnitInfoItem_CfgAmplifierUnitInfo relationship. Each scalar setter runs the same
 * sequence: a partial Changing hook, ReportPropertyChanging, validation through
 * StructuralObject.SetValidValue, the field write, ReportPropertyChanged, then a partial Changed
 * hook. That sequence lets an owning ObjectContext see each modification. The two navigation
 * properties keep no fields of their own and go through the entity's RelationshipManager.
 * CreateCfgAmplifierUnitInfoItem builds a detached instance that can then be attached with
 * ConfigEntities.AddToCfgAmplifierUnitInfoItems.
 */
namespace ralvaTra.Signum.Config.Data
{
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ConfigModel", Name="CfgAmplifierUnitInfoItem")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public partial class CfgAmplifierUnitInfoItem : global::System.Data.Objects.DataClasses.EntityObject
    {
        /// <summary>
        /// Key column of the entity (EntityKeyProperty=true) and not nullable; the context
        /// identifies a tracked item by this Guid, so it has to be unique within the
        /// CfgAmplifierUnitInfoItems set.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid AmplifierUnitNicId
        {
            get
            {
                return this._AmplifierUnitNicId;
            }
            set
            {
                // Only the key setter returns early when the value is unchanged. EF rejects change
                // reporting on a key member of an attached, tracked entity, so assigning the same
                // Guid again to a loaded item does nothing, while a different Guid throws.
                if (this._AmplifierUnitNicId != value)
                {
                    // The Changing hook runs before the old value is replaced and receives the new
                    // one; if no other part of this partial class implements it, the call does
                    // nothing, and the same holds for every Changing and Changed hook here.
                    this.AmplifierUnitNicIdChanging(value);
                    this.ReportPropertyChanging("AmplifierUnitNicId");
                    // For a Guid, SetValidValue hands the value back as given; the step keeps the
                    // same shape as the string setters, where it also enforces nullability.
                    this._AmplifierUnitNicId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "AmplifierUnitNicId");
                    this.ReportPropertyChanged("AmplifierUnitNicId");
                    this.AmplifierUnitNicIdChanged();
                }
            }
        }
        private global::System.Guid _AmplifierUnitNicId;
        partial void AmplifierUnitNicIdChanging(global::System.Guid value);
        partial void AmplifierUnitNicIdChanged();
    
        /// <summary>
        /// Non-key, non-nullable Guid. Unlike the key setter, this one has no equality check, so
        /// assigning the value it already holds still goes through change reporting to the context.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid AmplifierUnitId
        {
            get
            {
                return this._AmplifierUnitId;
            }
            set
            {
                this.AmplifierUnitIdChanging(value);
                this.ReportPropertyChanging("AmplifierUnitId");
                this._AmplifierUnitId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "AmplifierUnitId");
                this.ReportPropertyChanged("AmplifierUnitId");
                this.AmplifierUnitIdChanged();
            }
        }
        private global::System.Guid _AmplifierUnitId;
        partial void AmplifierUnitIdChanging(global::System.Guid value);
        partial void AmplifierUnitIdChanged();
    
        /// <summary>
        /// Any int is accepted; nothing here checks the range or meaning. An instance made with new
        /// rather than the factory holds 0 until set.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int NicType
        {
            get
            {
                return this._NicType;
            }
            set
            {
                this.NicTypeChanging(value);
                this.ReportPropertyChanging("NicType");
                this._NicType = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "NicType");
                this.ReportPropertyChanged("NicType");
                this.NicTypeChanged();
            }
        }
        private int _NicType;
        partial void NicTypeChanging(int value);
        partial void NicTypeChanged();
    
        /// <summary>
        /// Nullable text column; the factory leaves it null, as it does WifiSSID, WifiForgotten and
        /// NicName.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string IPV4
        {
            get
            {
                return this._IPV4;
            }
            set
            {
                this.IPV4Changing(value);
                this.ReportPropertyChanging("IPV4");
                // The true argument tells SetValidValue that null is allowed; with false the same
                // call would throw for a null string. No format check is made, so any text,
                // including an empty string, is stored as given.
                this._IPV4 = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "IPV4");
                this.ReportPropertyChanged("IPV4");
                this.IPV4Changed();
            }
        }
        private string _IPV4;
        partial void IPV4Changing(string value);
        partial void IPV4Changed();
    
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string WifiSSID
        {
            get
            {
                return this._WifiSSID;
            }
            set
            {
                this.WifiSSIDChanging(value);
                this.ReportPropertyChanging("WifiSSID");
                this._WifiSSID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "WifiSSID");
                this.ReportPropertyChanged("WifiSSID");
                this.WifiSSIDChanged();
            }
        }
        private string _WifiSSID;
        partial void WifiSSIDChanging(string value);
        partial void WifiSSIDChanged();
    
        /// <summary>
        /// Nullable&lt;bool&gt; gives three states: true, false, and null for no value, which
        /// reaches the database as NULL rather than false.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<bool> WifiForgotten
        {
            get
            {
                return this._WifiForgotten;
            }
            set
            {
                this.WifiForgottenChanging(value);
                this.ReportPropertyChanging("WifiForgotten");
                this._WifiForgotten = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "WifiForgotten");
                this.ReportPropertyChanged("WifiForgotten");
                this.WifiForgottenChanged();
            }
        }
        private global::System.Nullable<bool> _WifiForgotten;
        partial void WifiForgottenChanging(global::System.Nullable<bool> value);
        partial void WifiForgottenChanged();
    
        /// <summary>
        /// Non-nullable flag set by the factory; the setter only changes the column and does not
        /// remove the row from the context or the database.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsDeleted
        {
            get
            {
                return this._IsDeleted;
            }
            set
            {
                this.IsDeletedChanging(value);
                this.ReportPropertyChanging("IsDeleted");
                this._IsDeleted = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "IsDeleted");
                this.ReportPropertyChanged("IsDeleted");
                this.IsDeletedChanged();
            }
        }
        private bool _IsDeleted;
        partial void IsDeletedChanging(bool value);
        partial void IsDeletedChanged();
    
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string NicName
        {
            get
            {
                return this._NicName;
            }
            set
            {
                this.NicNameChanging(value);
                this.ReportPropertyChanging("NicName");
                this._NicName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "NicName");
                this.ReportPropertyChanged("NicName");
                this.NicNameChanged();
            }
        }
        private string _NicName;
        partial void NicNameChanging(string value);
        partial void NicNameChanged();

        /// <summary>
        /// XmlIgnore and SoapIgnore keep the parent out of XML and SOAP serialization, while
        /// DataMember keeps it in data-contract serialization, where IsReference=true on the class
        /// lets the item-to-parent link be written without endless nesting.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_CfgAmplifierUnitInfoItem_CfgAmplifierUnitInfo", "CfgAmplifierUnitInfo")]
        public CfgAmplifierUnitInfo CfgAmplifierUnit
        {
            get
            {
                // Looks up the reference by relationship name and role name, which must match the
                // model exactly. With lazy loading on in ConfigEntities, the first read of an
                // unloaded parent on an attached item queries the database.
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)(this)).RelationshipManager.GetRelatedReference<ralvaTra.Signum.Config.Data.CfgAmplifierUnitInfo>("ConfigModel.FK_CfgAmplifierUnitInfoItem_CfgAmplifierUnitInfo", "CfgAmplifierUnitInfo").Value;
            }
            // Assigning a CfgAmplifierUnitInfo sets or replaces the relationship in the context;
            // assigning null clears it.
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)(this)).RelationshipManager.GetRelatedReference<ralvaTra.Signum.Config.Data.CfgAmplifierUnitInfo>("ConfigModel.FK_CfgAmplifierUnitInfoItem_CfgAmplifierUnitInfo", "CfgAmplifierUnitInfo").Value = value;
            }
        }
        /// <summary>
        /// Exposes the EntityReference itself, for an explicit Load or for reading the parent's
        /// EntityKey without loading the parent; Browsable(false) hides it from property grids.
        /// </summary>
        [global::System.ComponentModel.BrowsableAttribute(false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Objects.DataClasses.EntityReference<CfgAmplifierUnitInfo> CfgAmplifierUnitReference
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)(this)).RelationshipManager.GetRelatedReference<ralvaTra.Signum.Config.Data.CfgAmplifierUnitInfo>("ConfigModel.FK_CfgAmplifierUnitInfoItem_CfgAmplifierUnitInfo", "CfgAmplifierUnitInfo");
            }
            set
            {
                // A null value is ignored and the existing reference stays; a non-null one is
                // handed to InitializeRelatedReference to become this item's reference for the
                // relationship.
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)(this)).RelationshipManager.InitializeRelatedReference<ralvaTra.Signum.Config.Data.CfgAmplifierUnitInfo>("ConfigModel.FK_CfgAmplifierUnitInfoItem_CfgAmplifierUnitInfo", "CfgAmplifierUnitInfo", value);
                }
            }
        }
    
        /// <summary>
        /// Create a new CfgAmplifierUnitInfoItem object.
        /// </summary>
        /// <param name="amplifierUnitNicId">Initial value of the AmplifierUnitNicId property.</param>
        /// <param name="amplifierUnitId">Initial value of the AmplifierUnitId property.</param>
        /// <param name="nicType">Initial value of the NicType property.</param>
        /// <param name="isDeleted">Initial value of the IsDeleted property.</param>
        public static CfgAmplifierUnitInfoItem CreateCfgAmplifierUnitInfoItem(global::System.Guid amplifierUnitNicId, global::System.Guid amplifierUnitId, int nicType, bool isDeleted)
        {
            // Starts from a bare instance so each required column goes through its normal setter;
            // the nullable columns stay null and the parent link stays empty.
            CfgAmplifierUnitInfoItem cfgAmplifierUnitInfoItem = new CfgAmplifierUnitInfoItem();
            // Setting the key here is on a detached object, so the tracked-key rule does not
            // apply. Example: CreateCfgAmplifierUnitInfoItem(nicGuid, unitGuid, 1, false) yields
            // an item with NicType 1, IsDeleted false and every nullable column null, not yet
            // known to any context.
            cfgAmplifierUnitInfoItem.AmplifierUnitNicId = amplifierUnitNicId;
            cfgAmplifierUnitInfoItem.AmplifierUnitId = amplifierUnitId;
            cfgAmplifierUnitInfoItem.NicType = nicType;
            cfgAmplifierUnitInfoItem.IsDeleted = isDeleted;
            return cfgAmplifierUnitInfoItem;
        }

    }
}
