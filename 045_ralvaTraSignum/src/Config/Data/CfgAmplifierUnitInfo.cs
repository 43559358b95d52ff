/*
 * Maps one amplifier unit and its network-interface rows between the Entity Framework store (an
 * EntityObject with change tracking) and the AmplifierUnitInfo transfer object. Every scalar
 * setter wraps the write in partial Changing/Changed hooks and
 * ReportPropertyChanging/ReportPropertyChanged. The item rows live in an EntityCollection that is
 * reached through the RelationshipManager. ConvertToInfo copies the entity and its rows into a new
 * AmplifierUnitInfo. UpdateOrAdd goes the other way: it overwrites the unit fields, drops rows
 * whose NIC id is no longer sent, adds new rows and rewrites only the rows that changed.
 */
using System;
using System.ServiceModel;

namespace ralvaTra.Signum.Config.Data
{
    using System;
    using System.Collections.Generic;
    using System.Data.Objects.DataClasses;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.Xml.Serialization;

    using ralvaTra.Patient.Data;
    using ralvaTra.Signum.Data;

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName = "ConfigModel", Name = "CfgAmplifierUnitInfo")]
    [Serializable()]
    [DataContractAttribute(IsReference = true)]
    public partial class CfgAmplifierUnitInfo : EntityObject, ICfgBase, ISyncable
    {
        #region Factory Method

        /// <summary>
        /// Create a new CfgAmplifierUnitInfo object.
        /// </summary>
        /// <param name="amplifierUnitId">Initial value of the AmplifierUnitId property.</param>
        /// <param name="serialNumber">Initial value of the SerialNumber property.</param>
        public static CfgAmplifierUnitInfo CreateCfgAmplifierUnitInfo(global::System.Guid amplifierUnitId, string serialNumber)
        {
            // Only the two non-nullable columns are set here, the key and SerialNumber; Type,
            // FirmwareVersion and LastUpdated stay null until assigned.
            return new CfgAmplifierUnitInfo
            {
                AmplifierUnitId = amplifierUnitId,
                SerialNumber = serialNumber
            };
        }
        #endregion
        #region Primitive Properties

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Guid AmplifierUnitId
        {
            get
            {
                return this._AmplifierUnitId;
            }
            set
            {
                // Unlike the other setters, the key setter only runs the hooks and change reports
                // when the value actually differs, so assigning the same Guid does nothing.
                if (this._AmplifierUnitId != value)
                {
                    this.OnAmplifierUnitIdChanging(value);
                    this.ReportPropertyChanging("AmplifierUnitId");
                    // SetValidValue on a Guid passes the value through unchanged; a Guid cannot be
                    // null, so there is nothing to reject.
                    this._AmplifierUnitId = StructuralObject.SetValidValue(value, "AmplifierUnitId");
                    this.ReportPropertyChanged("AmplifierUnitId");
                    this.OnAmplifierUnitIdChanged();
                }
            }
        }

        /// <summary>
        /// Backing field for the entity key; UniqueId below reads this value through
        /// AmplifierUnitId.
        /// </summary>
        private global::System.Guid _AmplifierUnitId;
        partial void OnAmplifierUnitIdChanging(global::System.Guid value);
        partial void OnAmplifierUnitIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string Type
        {
            get
            {
                return this._Type;
            }
            set
            {
                this.OnTypeChanging(value);
                this.ReportPropertyChanging("Type");
                // The true argument marks the column nullable, so null is stored as is.
                this._Type = StructuralObject.SetValidValue(value, true, "Type");
                this.ReportPropertyChanged("Type");
                this.OnTypeChanged();
            }
        }

        private string _Type;
        partial void OnTypeChanging(string value);
        partial void OnTypeChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public string SerialNumber
        {
            get
            {
                return this._SerialNumber;
            }
            set
            {
                this.OnSerialNumberChanging(value);
                this.ReportPropertyChanging("SerialNumber");
                // The false argument marks the column non-nullable, so assigning null is rejected
                // with an exception instead of being stored; UpdateOrAdd passes the incoming
                // serial number through this check.
                this._SerialNumber = StructuralObject.SetValidValue(value, false, "SerialNumber");
                this.ReportPropertyChanged("SerialNumber");
                this.OnSerialNumberChanged();
            }
        }

        private string _SerialNumber;
        partial void OnSerialNumberChanging(string value);
        partial void OnSerialNumberChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string FirmwareVersion
        {
            get
            {
                return this._FirmwareVersion;
            }
            set
            {
                this.OnFirmwareVersionChanging(value);
                this.ReportPropertyChanging("FirmwareVersion");
                this._FirmwareVersion = StructuralObject.SetValidValue(value, true, "FirmwareVersion");
                this.ReportPropertyChanged("FirmwareVersion");
                this.OnFirmwareVersionChanged();
            }
        }

        private string _FirmwareVersion;
        partial void OnFirmwareVersionChanging(string value);
        partial void OnFirmwareVersionChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> LastUpdated
        {
            get
            {
                return this._LastUpdated;
            }
            set
            {
                this.OnLastUpdatedChanging(value);
                this.ReportPropertyChanging("LastUpdated");
                // A nullable DateTime is passed through, so null clears the timestamp.
                this._LastUpdated = StructuralObject.SetValidValue(value, "LastUpdated");
                this.ReportPropertyChanged("LastUpdated");
                this.OnLastUpdatedChanged();
            }
        }

        private Nullable<global::System.DateTime> _LastUpdated;
        partial void OnLastUpdatedChanging(Nullable<global::System.DateTime> value);
        partial void OnLastUpdatedChanged();

        #endregion

        #region Navigation Properties

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_CfgAmplifierUnitInfoItem_CfgAmplifierUnitInfo", "CfgAmplifierUnitInfoItem")]
        public global::System.Data.Objects.DataClasses.EntityCollection<CfgAmplifierUnitInfoItem> CfgAmplifierUnitItems
        {
            get
            {
                // The collection is fetched from the RelationshipManager on each read, keyed by
                // the relationship name and the target role, so every caller works on the same
                // tracked set.
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<CfgAmplifierUnitInfoItem>("ConfigModel.FK_CfgAmplifierUnitInfoItem_CfgAmplifierUnitInfo", "CfgAmplifierUnitInfoItem");
            }
            set
            {
                // Assigning null is ignored, and a non-null collection is attached only through
                // InitializeRelatedCollection.
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<CfgAmplifierUnitInfoItem>("ConfigModel.FK_CfgAmplifierUnitInfoItem_CfgAmplifierUnitInfo", "CfgAmplifierUnitInfoItem", value);
                }
            }
        }
        #endregion
        #region ICfgBase interface Implementation
        public Guid UniqueId
        {
            // Exposes the entity key as the ICfgBase identity, so UniqueId and AmplifierUnitId
            // always agree.
            get { return AmplifierUnitId; }
            // Identity can only change through AmplifierUnitId; writing UniqueId always throws
            // NotSupportedException.
            set { throw new NotSupportedException(); }
        }

        public ISettingsInfo ConvertToInfo()
        {
            // Type on the entity becomes AmplifierType on the transfer object; all other unit
            // fields keep their names.
            var info = new AmplifierUnitInfo
                       {
                           AmplifierUnitId = this.AmplifierUnitId,
                           AmplifierType = this.Type,
                           SerialNumber = this.SerialNumber,
                           FirmwareVersion = this.FirmwareVersion,
                           LastUpdated = this.LastUpdated
                       };
            // A new list is built, so the returned object never shares a collection with the
            // entity; changing it leaves the tracked rows alone.
            info.UnitInfoItems = new AmplifierUnitInfoItems();
            // Each tracked row becomes one AmplifierUnitInfoItem with the same eight values, in
            // collection order.
            foreach (CfgAmplifierUnitInfoItem ufi in this.CfgAmplifierUnitItems)
            {
                var item = new AmplifierUnitInfoItem
                           {
                               AmplifierUnitId = ufi.AmplifierUnitId,
                               AmplifierUnitNicId = ufi.AmplifierUnitNicId,
                               NicType = ufi.NicType,
                               IPV4 = ufi.IPV4,
                               NicName = ufi.NicName,
                               WifiSSID = ufi.WifiSSID,
                               WifiForgotten = ufi.WifiForgotten,
                               IsDeleted = ufi.IsDeleted
                           };
                info.UnitInfoItems.Add(item);
            }
            return info;
        }

        /// <summary>
        /// Merges a transfer object into this entity. ampUnit and its UnitInfoItems must be
        /// non-null, because both queries below enumerate them. AmplifierUnitId on the unit is
        /// never changed here.
        /// </summary>
        public void UpdateOrAdd(AmplifierUnitInfo ampUnit)
        {
            this.Type = ampUnit.AmplifierType;
            this.SerialNumber = ampUnit.SerialNumber;
            this.FirmwareVersion = ampUnit.FirmwareVersion;
            this.LastUpdated = ampUnit.LastUpdated;

            // Except yields the distinct NIC ids held by the entity but absent from the input.
            // Example: stored {A, B, C} and incoming {B, D} give {A, C}, which are removed.
            IEnumerable<Guid> listOfUnitItems = (from i in CfgAmplifierUnitItems select i.AmplifierUnitNicId).Except(from ui in ampUnit.UnitInfoItems select ui.AmplifierUnitNicId);
            // ToList takes the ids before any removal, because the lazy query reads
            // CfgAmplifierUnitItems, and removing during that enumeration would fail with a
            // modified-collection error.
            foreach (var nicId in listOfUnitItems.ToList())
                this.CfgAmplifierUnitItems.Remove(this.CfgAmplifierUnitItems.Single(u => u.AmplifierUnitNicId == nicId));

            // Continuing the example, B is found and compared, while D is not found and is added.
            foreach (var item in ampUnit.UnitInfoItems)
            {
                // SingleOrDefault returns null for a new NIC id and throws if more than one stored
                // row matches. A row added earlier in this loop is already in the collection, so a
                // repeated incoming id updates that row and the last occurrence wins.
                CfgAmplifierUnitInfoItem cfgitem = this.CfgAmplifierUnitItems.SingleOrDefault(u => u.AmplifierUnitNicId == item.AmplifierUnitNicId);
                if (cfgitem == null)
                {
                    // New rows take every field from the incoming item, including its
                    // AmplifierUnitId.
                    this.CfgAmplifierUnitItems.Add(new CfgAmplifierUnitInfoItem
                                                   {
                                                       AmplifierUnitNicId = item.AmplifierUnitNicId,
                                                       AmplifierUnitId = item.AmplifierUnitId,
                                                       NicType = item.NicType,
                                                       IPV4 = item.IPV4,
                                                       NicName = item.NicName,
                                                       WifiSSID = item.WifiSSID,
                                                       WifiForgotten = item.WifiForgotten,
                                                       IsDeleted = item.IsDeleted
                                                   });
                }
                else if (
                    cfgitem.NicType != item.NicType ||
                    cfgitem.IPV4 != item.IPV4 ||
                    cfgitem.NicName != item.NicName ||
                    cfgitem.WifiSSID != item.WifiSSID ||
                    cfgitem.WifiForgotten != item.WifiForgotten ||
                    cfgitem.IsDeleted != item.IsDeleted)
                {
                    // These writes run only when at least one of the six compared fields differs,
                    // so unchanged rows raise no change reports. AmplifierUnitId on an existing
                    // row is neither compared nor copied.
                    cfgitem.NicType = item.NicType;
                    cfgitem.IPV4 = item.IPV4;
                    cfgitem.NicName = item.NicName;
                    cfgitem.WifiSSID = item.WifiSSID;
                    cfgitem.WifiForgotten = item.WifiForgotten;
                    cfgitem.IsDeleted = item.IsDeleted;
                }
            }
        }
        #endregion
    }
}
