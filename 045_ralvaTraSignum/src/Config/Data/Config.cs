/*
 * Holds entity classes for a configuration store and converts each one to and from the settings
 * objects in ralvaTra.Signum.Data. Incoming settings reach an entity through a constructor or
 * Initialize, which copy scalar values and build child entities. ConvertToInfo goes the other way
 * and rebuilds a settings object from the entity's fields and its loaded related collections. Each
 * scalar setter reports the change to the Entity Framework change tracker before and after writing
 * the field. The classes that implement ISyncable expose their key as a read-only UniqueId.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.Config.Data {
    /// <summary>
    /// Weighted pairing between a combination label and a label name, keyed by both strings
    /// together. It links to two CfgLabel entities through two separate associations, and converts
    /// to and from LabelCombinationItem.
    /// </summary>
    [System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ConfigModel", Name="CfgLabelCombination")]
    [System.Serializable()]
    [System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public class CfgLabelCombination : System.Data.Objects.DataClasses.EntityObject, ICfgBase, IConvertToCfg {
        #region Fields
        private string _CombinationLabelName;

        /// <summary>
        /// Backing field for both Name and LabelName, so writing either property changes what the
        /// other returns.
        /// </summary>
        private string _Name;

        private double _Weight;
        #endregion

        #region Accessors
        /// <summary>
        /// First half of the composite key; null is rejected, because IsNullable is false and
        /// SetValidValue is called with false.
        /// </summary>
        [System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CombinationLabelName {
            get {
                return _CombinationLabelName;
            }
            set {
                // Assigning an equal string returns early, so the tracker sees no change and
                // nothing is marked modified.
                if ((_CombinationLabelName != value)) {
                    this.ReportPropertyChanging("CombinationLabelName");
                    // SetValidValue with allowNull false throws a ConstraintException for null,
                    // which leaves the field and the tracker state as they were after
                    // ReportPropertyChanging.
                    _CombinationLabelName = System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "CombinationLabelName");
                    this.ReportPropertyChanged("CombinationLabelName");
                }
            }
        }

        /// <summary>
        /// Second half of the composite key. It reads and writes the same _Name field as LabelName,
        /// but through tracked, null-checked assignment.
        /// </summary>
        [System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Name {
            get {
                return _Name;
            }
            set {
                if ((_Name != value)) {
                    this.ReportPropertyChanging("Name");
                    _Name = System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Name");
                    this.ReportPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Weight is not part of the key, and unlike the key setters it has no equality check.
        /// </summary>
        [System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public double Weight {
            get {
                return _Weight;
            }
            set {
                // Change notifications are raised even when the new weight equals the old one.
                this.ReportPropertyChanging("Weight");
                _Weight = System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Weight");
                this.ReportPropertyChanged("Weight");
            }
        }

        /// <summary>
        /// Related label through the FK_LabelCombination_Label association. The getter returns the
        /// reference's Value, which is null when no related entity is attached or loaded.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        [System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_LabelCombination_Label", "CfgLabel")]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public CfgLabel CfgLabel {
            get {
                return ((System.Data.Objects.DataClasses.IEntityWithRelationships)(this)).RelationshipManager.GetRelatedReference<CfgLabel>("ConfigModel.FK_LabelCombination_Label", "CfgLabel").Value;
            }
            set {
                ((System.Data.Objects.DataClasses.IEntityWithRelationships)(this)).RelationshipManager.GetRelatedReference<CfgLabel>("ConfigModel.FK_LabelCombination_Label", "CfgLabel").Value = value;
            }
        }

        /// <summary>
        /// Raw EntityReference for the first label association, hidden from property grids. It
        /// gives access to loading and to the entity key without going through Value.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Data.Objects.DataClasses.EntityReference<CfgLabel> CfgLabelReference {
            get {
                return ((System.Data.Objects.DataClasses.IEntityWithRelationships)(this)).RelationshipManager.GetRelatedReference<CfgLabel>("ConfigModel.FK_LabelCombination_Label", "CfgLabel");
            }
            set {
                // A null assignment is ignored, so the existing reference stays in place; only a
                // non-null reference is handed to the relationship manager.
                if ((value != null)) {
                    ((System.Data.Objects.DataClasses.IEntityWithRelationships)(this)).RelationshipManager.InitializeRelatedReference<CfgLabel>("ConfigModel.FK_LabelCombination_Label", "CfgLabel", value);
                }
            }
        }

        /// <summary>
        /// Second related label, through FK_LabelCombination_Label1. Both navigations target the
        /// CfgLabel role, so they must be told apart by association name, not by target type.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        [System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_LabelCombination_Label1", "CfgLabel")]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public CfgLabel CfgLabel1 {
            get {
                return ((System.Data.Objects.DataClasses.IEntityWithRelationships)(this)).RelationshipManager.GetRelatedReference<CfgLabel>("ConfigModel.FK_LabelCombination_Label1", "CfgLabel").Value;
            }
            set {
                ((System.Data.Objects.DataClasses.IEntityWithRelationships)(this)).RelationshipManager.GetRelatedReference<CfgLabel>("ConfigModel.FK_LabelCombination_Label1", "CfgLabel").Value = value;
            }
        }

        /// <summary>
        /// Raw EntityReference for the second label association; as with the first, a null
        /// assignment does nothing.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Data.Objects.DataClasses.EntityReference<CfgLabel> CfgLabel1Reference {
            get {
                return ((System.Data.Objects.DataClasses.IEntityWithRelationships)(this)).RelationshipManager.GetRelatedReference<CfgLabel>("ConfigModel.FK_LabelCombination_Label1", "CfgLabel");
            }
            set {
                if ((value != null)) {
                    ((System.Data.Objects.DataClasses.IEntityWithRelationships)(this)).RelationshipManager.InitializeRelatedReference<CfgLabel>("ConfigModel.FK_LabelCombination_Label1", "CfgLabel", value);
                }
            }
        }
        #endregion
        #region Factory Method

        /// <summary>
        /// Create a new CfgLabelCombination object.
        /// </summary>
        /// <param name="combinationLabelName">Initial value of the CombinationLabelName property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="weight">Initial value of the Weight property.</param>
        public static CfgLabelCombination CreateCfgLabelCombination(string combinationLabelName, string name, double weight) {
            // Each value goes through its tracked setter, so a null name or combination name
            // throws here instead of creating an entity without a valid key.
            CfgLabelCombination cfgLabelCombination = new CfgLabelCombination();
            cfgLabelCombination.CombinationLabelName = combinationLabelName;
            cfgLabelCombination.Name = name;
            cfgLabelCombination.Weight = weight;
            return cfgLabelCombination;
        }
        #endregion
        #region "Non-generated code"
        public CfgLabelCombination() { }
        /// <summary>
        /// Fills the entity straight from a LabelCombinationItem, skipping the type check that
        /// Initialize performs.
        /// </summary>
        public CfgLabelCombination(ralvaTra.Signum.Data.LabelCombinationItem item) {
            _Initialize(item);
        }
        #region ICfgBase Members
        public ISettingsInfo ConvertToInfo() {
            // The item is built from CombinationLabelName, LabelName (the _Name value) and Weight.
            // For example, an entity with combination "A", name "B" and weight 0.5 yields an item
            // with the same three values.
            return new LabelCombinationItem(CombinationLabelName, LabelName, Weight);
        }

        /// <summary>
        /// Has an empty body, so the passed context is left untouched; a combination owns no child
        /// entities of its own.
        /// </summary>
        public void DeleteSubItems(ref ConfigEntities context) {

        }

        #endregion
        #region IConvertToCfg Members

        public void Initialize(ISettingsInfo info, params object[] extraInfo) {
            // An `is` test is false for null, so a null info throws NotSupportedException along
            // with every other type; extraInfo is never read.
            if (!(info is ralvaTra.Signum.Data.LabelCombinationItem)) throw new System.NotSupportedException();
            ralvaTra.Signum.Data.LabelCombinationItem item = info as ralvaTra.Signum.Data.LabelCombinationItem;

            _Initialize(item);
        }

        #endregion
        /// <summary>
        /// Shared by the constructor and Initialize. Weight and CombinationLabelName go through
        /// their tracked setters, but LabelName writes _Name directly.
        /// </summary>
        private void _Initialize(ralvaTra.Signum.Data.LabelCombinationItem item) {
            this.Weight = item.Weight;
            this.CombinationLabelName = item.CombinationLabelName;
            this.LabelName = item.LabelName;
        }
        /// <summary>
        /// Alternate accessor over _Name. Its setter raises no change notifications and does no
        /// null check, unlike Name, so a value set here is not reported to the change tracker.
        /// </summary>
        public string LabelName {
            get {
                return _Name;
            }
            set {
                _Name = value;
            }
        }
        #endregion
    }

    /// <summary>
    /// Named set of labels, keyed by a Guid, with related perspectives and labels. ConvertToInfo
    /// builds a LabelSystem from its labels, and Update copies another instance's name, timestamp
    /// and label membership into this one.
    /// </summary>
    [System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ConfigModel", Name="CfgLabelSystem")]
    [System.Serializable()]
    [System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public class CfgLabelSystem : System.Data.Objects.DataClasses.EntityObject, ICfgBase, ralvaTra.Patient.Data.ISyncable {
        #region Fields
        /// <summary>
        /// Key value; UniqueId reads it, and the constructor that takes a LabelSystem sets it.
        /// </summary>
        private global::System.Guid _LabelSystemId;

        private string _LabelSystem;

        private global::System.Nullable<System.DateTime> _LastUpdated;
        #endregion

        #region Accessors
        /// <summary>
        /// ISyncable identity mirrors LabelSystemId; assigning it always throws
        /// NotSupportedException, so the id can change only through LabelSystemId.
        /// </summary>
        public System.Guid UniqueId {
          get { return LabelSystemId; }
          set { throw new System.NotSupportedException(); }
        }

        [System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid LabelSystemId {
            get {
                return _LabelSystemId;
            }
            set {
                // Assigning the same Guid raises no notifications, so the entity is not marked
                // modified.
                if ((_LabelSystemId != value)) {
                    this.ReportPropertyChanging("LabelSystemId");
                    _LabelSystemId = System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "LabelSystemId");
                    this.ReportPropertyChanged("LabelSystemId");
                }
            }
        }

        [System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string LabelSystem {
            get {
                return _LabelSystem;
            }
            set {
                // With no equality check, every assignment, including one from Update, reports a
                // change even when the text is unchanged.
                this.ReportPropertyChanging("LabelSystem");
                _LabelSystem = System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "LabelSystem");
                this.ReportPropertyChanged("LabelSystem");
            }
        }

        [System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<System.DateTime> LastUpdated {
            get {
                return _LastUpdated;
            }
            set {
                this.ReportPropertyChanging("LastUpdated");
                _LastUpdated = System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "LastUpdated");
                this.ReportPropertyChanged("LastUpdated");
            }
        }

        /// <summary>
        /// Perspectives tied to this system through FK_CfgPerspective_CfgLabelSystem. Neither
        /// ConvertToInfo nor Update reads or changes this collection.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        [System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_CfgPerspective_CfgLabelSystem", "CfgPerspective")]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Data.Objects.DataClasses.EntityCollection<CfgPerspective> CfgPerspectives {
            get {
                return ((System.Data.Objects.DataClasses.IEntityWithRelationships)(this)).RelationshipManager.GetRelatedCollection<CfgPerspective>("ConfigModel.FK_CfgPerspective_CfgLabelSystem", "CfgPerspective");
            }
            set {
                // A null collection is ignored; a non-null one is registered with the relationship
                // manager for this association.
                if ((value != null)) {
                    ((System.Data.Objects.DataClasses.IEntityWithRelationships)(this)).RelationshipManager.InitializeRelatedCollection<CfgPerspective>("ConfigModel.FK_CfgPerspective_CfgLabelSystem", "CfgPerspective", value);
                }
            }
        }

        /// <summary>
        /// Labels belonging to the system through CfgLabelToLabelSystem; ConvertToInfo and Update
        /// work only with the entries currently in this collection.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        [System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("ConfigModel", "CfgLabelToLabelSystem", "CfgLabel")]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Data.Objects.DataClasses.EntityCollection<CfgLabel> CfgLabels {
            get {
                return ((System.Data.Objects.DataClasses.IEntityWithRelationships)(this)).RelationshipManager.GetRelatedCollection<CfgLabel>("ConfigModel.CfgLabelToLabelSystem", "CfgLabel");
            }
            set {
                if ((value != null)) {
                    ((System.Data.Objects.DataClasses.IEntityWithRelationships)(this)).RelationshipManager.InitializeRelatedCollection<CfgLabel>("ConfigModel.CfgLabelToLabelSystem", "CfgLabel", value);
                }
            }
        }
        #endregion
        #region Factory Method

        /// <summary>
        /// Create a new CfgLabelSystem object.
        /// </summary>
        /// <param name="labelSystemId">Initial value of the LabelSystemId property.</param>
        /// <param name="labelSystem">Initial value of the LabelSystem property.</param>
        public static CfgLabelSystem CreateCfgLabelSystem(global::System.Guid labelSystemId, string labelSystem) {
            CfgLabelSystem cfgLabelSystem = new CfgLabelSystem();
            cfgLabelSystem.LabelSystemId = labelSystemId;
            cfgLabelSystem.LabelSystem = labelSystem;
            return cfgLabelSystem;
        }
        #endregion
        #region "Non-generated code"
        public CfgLabelSystem() { }
        /// <summary>
        /// Copies only the name and id. Labels and LastUpdated from the source system are not
        /// carried over here.
        /// </summary>
        public CfgLabelSystem(ralvaTra.Signum.Data.LabelSystem system) {
            this.LabelSystem = system.LabelSystemName;
            this.LabelSystemId = system.LabelSystemId;
        }
        #region ICfgBase Members
        public ISettingsInfo ConvertToInfo() {
            List<ralvaTra.Signum.Data.Label> labelInfos = new List<ralvaTra.Signum.Data.Label>();
            // Each label is converted and cast with `as`, so a conversion that does not return a
            // Label adds a null entry to the array.
            foreach (CfgLabel cfg in this.CfgLabels) {
                labelInfos.Add(cfg.ConvertToInfo() as ralvaTra.Signum.Data.Label);
            }
            // LabelSystemId is read from the backing field, and LastUpdated from the property;
            // both pass into the result through the object initializer.
            return new ralvaTra.Signum.Data.LabelSystem(labelInfos.ToArray(), this.LabelSystem) {
                LabelSystemId = this._LabelSystemId,
                LastUpdated = this.LastUpdated
            };
        }
        #endregion


        /// <summary>
        /// Brings this system in line with cfg. It copies the name and LastUpdated, then makes this
        /// label set match cfg's: for example, this {A, B} with cfg {B, C} removes A and adds C,
        /// giving {B, C}. The key and the perspectives stay as they are.
        /// </summary>
        public void Update(CfgLabelSystem cfg) {
            this.LabelSystem = cfg.LabelSystem;
            this.LastUpdated = cfg.LastUpdated;

            // ToList takes a snapshot first, because removing from the collection while
            // enumerating it directly would throw.
            foreach (CfgLabel label in this.CfgLabels.ToList()) {
                if (!cfg.CfgLabels.Contains(label)) {
                    this.CfgLabels.Remove(label);
                }
            }

            // The source collection is also snapshotted, so changes that adding a label makes to
            // the related collections cannot break this loop. Membership is decided by
            // EntityCollection.Contains.
            foreach (CfgLabel label in cfg.CfgLabels.ToList()) {
                if (!this.CfgLabels.Contains(label)) {
                    this.CfgLabels.Add(label);
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Measurement tool record keyed by a Guid, holding a name, an event type id and a last-updated
    /// time. It only converts outward to a MeasurementTool settings object.
    /// </summary>
    [System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ConfigModel", Name="CfgMeasurementTool")]
    [System.Serializable()]
    [System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public class CfgMeasurementTool : System.Data.Objects.DataClasses.EntityObject, ICfgBase, ralvaTra.Patient.Data.ISyncable {
        #region Fields

        private System.Guid _MeasurementToolId;

        private string _Name;

        private System.Guid _EventTypeId;

        private global::System.Nullable<System.DateTime> _LastUpdated;
        #endregion

        #region Accessors
        /// <summary>
        /// ISyncable identity mirrors MeasurementToolId, and assigning it always throws
        /// NotSupportedException.
        /// </summary>
        public System.Guid UniqueId {
          get { return MeasurementToolId; }
          set { throw new System.NotSupportedException(); }
        }


        [System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid MeasurementToolId {
            get {
                return _MeasurementToolId;
            }
            set {
                // An unchanged key assignment is skipped, so no notifications are raised.
                if ((_MeasurementToolId != value)) {
                    this.ReportPropertyChanging("MeasurementToolId");
                    _MeasurementToolId = System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "MeasurementToolId");
                    this.ReportPropertyChanged("MeasurementToolId");
                }
            }
        }

        [System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Name {
            get {
                return _Name;
            }
            set {
                this.ReportPropertyChanging("Name");
                // Null is rejected with a ConstraintException, because allowNull is false.
                _Name = System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Name");
                this.ReportPropertyChanged("Name");
            }
        }

        [System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid EventTypeId {
            get {
                return _EventTypeId;
            }
            set {
                this.ReportPropertyChanging("EventTypeId");
                _EventTypeId = System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "EventTypeId");
                this.ReportPropertyChanged("EventTypeId");
            }
        }

        [System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<System.DateTime> LastUpdated {
            get {
                return _LastUpdated;
            }
            set {
                this.ReportPropertyChanging("LastUpdated");
                _LastUpdated = System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "LastUpdated");
                this.ReportPropertyChanged("LastUpdated");
            }
        }
        #endregion
        #region Factory Method

        /// <summary>
        /// Create a new CfgMeasurementTool object.
        /// </summary>
        /// <param name="measurementToolId">Initial value of the MeasurementToolId property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="eventTypeId">Initial value of the EventTypeId property.</param>
        public static CfgMeasurementTool CreateCfgMeasurementTool(global::System.Guid measurementToolId, string name, global::System.Guid eventTypeId) {
            // The factory sets the three required values through their tracked setters.
            // LastUpdated stays null until it is assigned separately.
            CfgMeasurementTool cfgMeasurementTool = new CfgMeasurementTool();
            cfgMeasurementTool.MeasurementToolId = measurementToolId;
            cfgMeasurementTool.Name = name;
            cfgMeasurementTool.EventTypeId = eventTypeId;
            return cfgMeasurementTool;
        }
        #endregion
        #region "NonGenerated Code"
        public CfgMeasurementTool() { }

        #region ICfgBase Members
        /// <summary>
        /// Copies id, name and event type id through the MeasurementTool constructor, and
        /// LastUpdated through the initializer.
        /// </summary>
        public ISettingsInfo ConvertToInfo() {
            return new ralvaTra.Signum.Data.MeasurementTool(this.MeasurementToolId, this.Name, this.EventTypeId) {
                LastUpdated = this.LastUpdated
            };
        }
        #endregion

        #endregion
    }

    /// <summary>
    /// Montage entity with ordered traces and links to permitted user groups. It converts to and
    /// from Montage through a constructor, Initialize and ConvertToInfo.
    /// </summary>
    [System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ConfigModel", Name="CfgMontage")]
    [System.Serializable()]
    [System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public class CfgMontage : System.Data.Objects.DataClasses.EntityObject, ICfgBase, IConvertToCfg, ralvaTra.Patient.Data.ISyncable {
        #region Fields
        private System.Guid _MontageId;

        private string _Name;

        private System.Guid _DisplayId;

        private int _Index;

        private global::System.Nullable<System.DateTime> _LastUpdated;

        /// <summary>
        /// UserId, LastUpdatedUserId and LabelSystemId are nullable Guids; the factory leaves them
        /// null, and the constructor and Initialize copy them from the source montage.
        /// </summary>
        private global::System.Nullable<System.Guid> _UserId;

        private global::System.Nullable<System.Guid> _LastUpdatedUserId;

        private global::System.Nullable<System.Guid> _LabelSystemId;
        #endregion

        #region Accessors
        /// <summary>
        /// ISyncable identity mirrors MontageId, and assigning it always throws
        /// NotSupportedException.
        /// </summary>
        public System.Guid UniqueId {
          get { return MontageId; }
          set { throw new System.NotSupportedException(); }
        }

        [System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid MontageId {
            get {
                return _MontageId;
            }
            set {
                // Equal ids skip the notifications, so setting the same key again leaves the
                // entity unmodified.
                if ((_MontageId != value)) {
                    this.ReportPropertyChanging("MontageId");
                    _MontageId = System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "MontageId");
                    this.ReportPropertyChanged("MontageId");
                }
            }
        }

        [System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Name {
            get {
                return _Name;
            }
            set {
                this.ReportPropertyChanging("Name");
                _Name = System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Name");
                this.ReportPropertyChanged("Name");
            }
        }

        [System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid DisplayId {
            get {
                return _DisplayId;
            }
            set {
                this.ReportPropertyChanging("DisplayId");
                _DisplayId = System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "DisplayId");
                this.ReportPropertyChanged("DisplayId");
            }
        }

        /// <summary>
        /// Ordering value. The same Index field on each CfgTrace sets the order of traces in
        /// ConvertToInfo and Initialize.
        /// </summary>
        [System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Index {
            get {
                return _Index;
            }
            set {
                this.ReportPropertyChanging("Index");
                _Index = System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Index");
                this.ReportPropertyChanged("Index");
            }
        }

        [System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<System.DateTime> LastUpdated {
            get {
                return _LastUpdated;
            }
            set {
                this.ReportPropertyChanging("LastUpdated");
                _LastUpdated = System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "LastUpdated");
                this.ReportPropertyChanged("LastUpdated");
            }
        }

        [System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<System.Guid> UserId {
            get {
                return _UserId;
            }
            set {
                this.ReportPropertyChanging("UserId");
                _UserId = System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "UserId");
                this.ReportPropertyChanged("UserId");
            }
        }

        [System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<System.Guid> LastUpdatedUserId {
            get {
                return _LastUpdatedUserId;
            }
            set {
                this.ReportPropertyChanging("LastUpdatedUserId");
                _LastUpdatedUserId = System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "LastUpdatedUserId");
                this.ReportPropertyChanged("LastUpdatedUserId");
            }
        }

        [System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<System.Guid> LabelSystemId {
            get {
                return _LabelSystemId;
            }
            set {
                this.ReportPropertyChanging("LabelSystemId");
                _LabelSystemId = System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "LabelSystemId");
                this.ReportPropertyChanged("LabelSystemId");
            }
        }

        /// <summary>
        /// Traces owned by the montage through FK_Trace_Montage; ConvertToInfo reads them in
        /// ascending Index order.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        [System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_Trace_Montage", "CfgTrace")]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Data.Objects.DataClasses.EntityCollection<CfgTrace> CfgTraces {
            get {
                return ((System.Data.Objects.DataClasses.IEntityWithRelationships)(this)).RelationshipManager.GetRelatedCollection<CfgTrace>("ConfigModel.FK_Trace_Montage", "CfgTrace");
            }
            set {
                if ((value != null)) {
                    ((System.Data.Objects.DataClasses.IEntityWithRelationships)(this)).RelationshipManager.InitializeRelatedCollection<CfgTrace>("ConfigModel.FK_Trace_Montage", "CfgTrace", value);
                }
            }
        }

        /// <summary>
        /// Link entities naming the user groups that may use this montage. ConvertToInfo turns them
        /// back into a sequence of ids.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        [System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_CfgMontage2UserGroup_CfgMontage", "CfgMontage2UserGroup")]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Data.Objects.DataClasses.EntityCollection<CfgMontage2UserGroup> CfgMontage2UserGroup {
            get {
                return ((System.Data.Objects.DataClasses.IEntityWithRelationships)(this)).RelationshipManager.GetRelatedCollection<CfgMontage2UserGroup>("ConfigModel.FK_CfgMontage2UserGroup_CfgMontage", "CfgMontage2UserGroup");
            }
            set {
                if ((value != null)) {
                    ((System.Data.Objects.DataClasses.IEntityWithRelationships)(this)).RelationshipManager.InitializeRelatedCollection<CfgMontage2UserGroup>("ConfigModel.FK_CfgMontage2UserGroup_CfgMontage", "CfgMontage2UserGroup", value);
                }
            }
        }
        #endregion
        #region Factory Method

        /// <summary>
        /// Create a new CfgMontage object.
        /// </summary>
        /// <param name="montageId">Initial value of the MontageId property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="displayId">Initial value of the DisplayId property.</param>
        /// <param name="index">Initial value of the Index property.</param>
        public static CfgMontage CreateCfgMontage(System.Guid montageId, string name, System.Guid displayId, int index) {
            // The factory fills only the four required fields; every nullable field stays null.
            CfgMontage cfgMontage = new CfgMontage();
            cfgMontage.MontageId = montageId;
            cfgMontage.Name = name;
            cfgMontage.DisplayId = displayId;
            cfgMontage.Index = index;
            return cfgMontage;
        }
        #endregion
        #region "Non generated code"
        public CfgMontage() { }
        /// <summary>
        /// Builds the entity, its traces and its user-group links from a Montage. MontageId is
        /// assigned before the loops because each CfgTrace and each link is created with
        /// this.MontageId.
        /// </summary>
        public CfgMontage(ralvaTra.Signum.Data.Montage montage) {
            this.Name = montage.Name;
            this.Index = montage.Index;
            this.DisplayId = montage.DisplayId;
            this.MontageId = montage.MontageId;
            this.LastUpdated = montage.LastUpdated;
            // ChangeTime has no EDM scalar attribute, so it lives only on this object;
            // ConvertToInfo does not pass it back.
            this.ChangeTime = montage.ChangeTime;
            this.UserId = montage.UserId;
            this.LabelSystemId = montage.LabelSystemId;
            this.LastUpdatedUserId = montage.LastUpdatedUserId;
            foreach (ralvaTra.Signum.Data.MontageTrace trace in montage.Traces) {
                // Traces with a null Name are skipped, so they get no CfgTrace. For example, three
                // traces with one nameless one give two CfgTrace entries.
                if (trace.Name != null) {
                    CfgTrace cfgTrace = new CfgTrace(trace, this.MontageId);
                    this.CfgTraces.Add(cfgTrace);
                }
            }
            // A null id list leaves CfgMontage2UserGroup empty; otherwise one link is created for
            // each id, with a repeated id giving a repeated link.
            if (montage.PermittedUserGroupIds != null)
            foreach (Guid userGroupId in montage.PermittedUserGroupIds) {
                this.CfgMontage2UserGroup.Add(ralvaTra.Signum.Config.Data.CfgMontage2UserGroup.CreateCfgMontage2UserGroup(this.MontageId, userGroupId));
            }
        }
        #region ICfgBase Members

        public ralvaTra.Signum.Data.ISettingsInfo ConvertToInfo() {
            List<ralvaTra.Signum.Data.MontageTrace> traceInfos = new List<ralvaTra.Signum.Data.MontageTrace>();

            // Traces are converted in ascending Index order, so the resulting array follows Index
            // and not collection order. For example, traces with indexes 2, 0 and 1 come out as 0,
            // 1, 2.
            foreach (CfgTrace cfg in this.CfgTraces.OrderBy(c => c.Index)) {
                traceInfos.Add(cfg.ConvertToInfo() as ralvaTra.Signum.Data.MontageTrace);
            }

            // Only links whose MontageId equals this montage's key give up their UserGroupId. The
            // Where/Select query is deferred, so it runs when the sequence is enumerated.
            return new ralvaTra.Signum.Data.Montage(_Name, _MontageId, _DisplayId, traceInfos.ToArray(), _Index, this.CfgMontage2UserGroup.Where((w) => { return w.MontageId == _MontageId; }).Select((u) => { return u.UserGroupId; })) {
                UserId = this.UserId,
                LabelSystemId = this.LabelSystemId,
                LastUpdated = this.LastUpdated,
                LastUpdatedUserId = this.LastUpdatedUserId
            };
        }

        #endregion
        #region IConvertToCfg Members

        /// <summary>
        /// Refills the entity from a Montage. Any other info type, including null, makes the `is`
        /// test false, and the method returns without changing anything or throwing.
        /// </summary>
        public void Initialize(ralvaTra.Signum.Data.ISettingsInfo info, params object[] extraInfo) {
            if (info is ralvaTra.Signum.Data.Montage) {
                ralvaTra.Signum.Data.Montage montage = info as ralvaTra.Signum.Data.Montage;
                this.MontageId = montage.MontageId;
                this.Name = montage.Name;
                // Index is copied from the settings object, as in the constructor that takes a
                // Montage, which also keeps montage.Index.
                this.Index = montage.Index;
                this.DisplayId = montage.DisplayId;
                // The user ids, label system id and timestamp are copied, but ChangeTime and the
                // permitted user-group ids are not, so CfgMontage2UserGroup keeps its current
                // links.
                this.UserId = montage.UserId;
                this.LabelSystemId = montage.LabelSystemId;
                this.LastUpdated = montage.LastUpdated;
                this.LastUpdatedUserId = montage.LastUpdatedUserId;
                // Traces are gathered into a list first so they can be sorted by Index before
                // going into the collection.
                List<CfgTrace> traces = new List<CfgTrace>();
                foreach (ralvaTra.Signum.Data.MontageTrace trace in montage.Traces) {
                    // A trace is kept only when it has at least one combination; a null or empty
                    // Combinations skips it. This filter differs from the constructor's, which
                    // tests Name.
                    if (trace.Combinations != null && trace.Combinations.Count > 0) {
                        CfgTrace cft = new CfgTrace();
                        // The whole montage is passed as extraInfo so the trace can read
                        // montage-level values while it initializes.
                        cft.Initialize(trace, montage);
                        traces.Add(cft);
                    }
                }
                // Assigning a new, non-null collection goes through the setter's
                // InitializeRelatedCollection call before the sorted traces are added.
                this.CfgTraces = new System.Data.Objects.DataClasses.EntityCollection<CfgTrace>();
                // Adding in ascending Index order puts, for example, indexes 3, 1 and 2 into the
                // collection as 1, 2, 3.
                foreach (CfgTrace trace in traces.OrderBy(c => c.Index)) {
                    this.CfgTraces.Add(trace);
                }
            }
        }


        #endregion

        /// <summary>
        /// Plain auto-property with no change tracking; it is set only by the constructor that
        /// takes a Montage.
        /// </summary>
        public DateTime ChangeTime { get; set; }
        #endregion
    }
}
