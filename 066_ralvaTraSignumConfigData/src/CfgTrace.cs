/*
 * Maps one trace's settings between the runtime MontageTrace object and an Entity Framework entity
 * in the ConfigModel. The MontageTrace constructor and Initialize build a new entity together with
 * its child combinations and display parameter. The constructor also creates a filter group for
 * special traces. Update brings an already stored entity in line with a changed MontageTrace,
 * using the passed ConfigEntities context to delete filters and filter groups that are no longer
 * needed. ConvertToInfo goes the other way and assembles a MontageTrace from the scalar fields and
 * the related entities. Scalar setters report changes to the change tracker, and navigation
 * properties go through the RelationshipManager.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.Config.Data
{
    /// <summary>
    /// Ein Modell das die Einstellungen für eine Spur speichert
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="ConfigModel", Name="CfgTrace")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class CfgTrace : EntityObject, ICfgBase, IConvertToCfg
    {
        #region Felder

        /// <summary>
        /// Backing fields for the scalar properties; ConvertToInfo reads these fields directly
        /// instead of going through the getters.
        /// </summary>
        private global::System.Guid _TraceId;
        private global::System.Guid _MontageId;
        private global::System.Int32 _Index;
        private global::System.String _Name;
        private global::System.Boolean _Special;
        /// <summary>
        /// Stored as Int32. The constructor and Update cast trace.Color with (int), and
        /// ConvertToInfo casts back to uint; in the default unchecked context a stored -1 comes
        /// back as 4294967295.
        /// </summary>
        private global::System.Int32 _Color;
        /// <summary>
        /// Null while the trace has no filter group; it is set only for special traces and cleared
        /// again when Update removes the group.
        /// </summary>
        private Nullable<global::System.Guid> _FilterGroupId;
        private global::System.Boolean _DisplayOn;
        private global::System.Boolean _AudioOn;
        private global::System.Boolean _VisibleOn;

        #endregion

        #region Factory-Methode
    
        /// <summary>
        /// Erstellt ein neues CfgTrace-Objekt.
        /// </summary>
        /// <param name="traceId">Eindeutige ID der Spur.</param>
        /// <param name="montageId">Zugehöriges Montageschema.</param>
        /// <param name="index">Position der Spur im Montageschema.</param>
        /// <param name="name">Spurinformationen.</param>
        /// <param name="color">Anzeigefarbe der Spur.</param>
        /// <param name="displayOn">Legt fest ob die Spur angezeigt werden soll.</param>
        /// <param name="audioOn">Legt fest ob für die Spur die AudioPostprozessierung aktiviert ist.</param>
        public static CfgTrace CreateCfgTrace(global::System.Guid traceId, global::System.Guid montageId, global::System.Int32 index, global::System.String name, global::System.Boolean special, global::System.Int32 color, global::System.Boolean displayOn, global::System.Boolean audioOn, global::System.Boolean visibleOn)
        {
            // Sets only the scalar values; FilterGroupId stays null and no combinations, display
            // parameter or filter group are attached.
            CfgTrace cfgTrace = new CfgTrace();
            cfgTrace.TraceId = traceId;
            cfgTrace.MontageId = montageId;
            cfgTrace.Index = index;
            cfgTrace.Name = name;
            cfgTrace.Special = special;
            cfgTrace.Color = color;
            cfgTrace.DisplayOn = displayOn;
            cfgTrace.AudioOn = audioOn;
            cfgTrace.VisibleOn = visibleOn;
            return cfgTrace;
        }

        #endregion

        #region Konstruktoren

        /// <summary>
        /// Standard-Konstruktor
        /// </summary>
        public CfgTrace()
        {

        }
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="trace">MontageTrace aus der die Daten auf die Config-Klasse gemappt werden.</param>
        public CfgTrace(MontageTrace trace, Guid montageId)
        {
            // Copies the scalar settings; TraceId must be set before the loop below, because every
            // combination is created with it as its owning key.
            MontageId = montageId;
            TraceId = trace.TraceId;
            Name = trace.Name;
            Index = trace.Index;
            // Reset explicitly; it only gets a value in the special branch below.
            FilterGroupId = null;
            Color = (int)trace.Color;
            DisplayOn = trace.On;
            VisibleOn = trace.Visible;
            AudioOn = trace.Audio;
            Special = trace.Special;
            
            // Each TraceCombination becomes a CfgTraceCombination keyed by this trace's TraceId
            // and the combination's label name.
            foreach (var comb in trace.Combinations)
            {

                CfgTraceCombination cfgComb = new CfgTraceCombination(comb,TraceId);
                CfgTraceCombinations.Add(cfgComb);
            }
            // The display parameter is linked to this trace through the same TraceId.
            CfgMontageDisplayParameter = new CfgMontageDisplayParameter(trace.MontageDisplayParameter, TraceId);

            if (trace.Special)
            {
                // A fresh id is generated here and passed to the new group, so FilterGroupId and
                // the group's key hold the same value.
                FilterGroupId = Guid.NewGuid();

                CfgFilterGroup = new CfgFilterGroup(trace.SpecialFilters, (Guid)FilterGroupId);
            }
        }
            

        #endregion
        #region Methoden
        /// <summary>
        /// Refreshes this entity in place from a changed MontageTrace. It updates the scalars and
        /// the existing display parameter, then brings the combination collection in line by label
        /// name. Finally it rebuilds, creates or deletes the filter group depending on Special. The
        /// display parameter is expected to be attached already, since Initialize is called on it
        /// directly. The context is needed so that removed filters and groups are deleted from the
        /// store, not just unlinked.
        /// </summary>
        public void Update(MontageTrace trace, ConfigEntities context)
        {
            // TraceId is the entity key; its setter skips notification when the value is
            // unchanged, so reassigning the same id is harmless.
            TraceId = trace.TraceId;

            Name = trace.Name;
            Index = trace.Index;

            Color = (int)trace.Color;
            DisplayOn = trace.On;
            VisibleOn = trace.Visible;
            AudioOn = trace.Audio;

            // The existing display parameter entity is reinitialised rather than replaced, so its
            // identity and link stay the same.
            CfgMontageDisplayParameter.Initialize(trace.MontageDisplayParameter);

            //Synchronisieren der Combinations
            var remainingCfgLabelName = (from c in CfgTraceCombinations select c.Name).Except(from c in trace.Combinations select c.LabelName).ToList();
            // Removes stored combinations whose Name no longer appears among the trace's label
            // names. Example: stored A, B, C and trace B, C, D gives the remaining list [A], so A
            // is removed, while the loop below updates B and C and adds D. Unlike the filters
            // further down, no DeleteObject is issued for these.
            foreach (var labelName in remainingCfgLabelName)
            {
                CfgTraceCombinations.Remove(CfgTraceCombinations.FirstOrDefault(c => c.Name == labelName));
            }


            // Matches on both TraceId and Name, the two key parts of a combination.
            foreach (var comb in trace.Combinations)
            {
                //Combination von der MontageTrace
                var cfgComb = CfgTraceCombinations.FirstOrDefault(c => c.TraceId == trace.TraceId && c.Name == comb.LabelName);

                if (cfgComb == null) //Wenn sie nicht gefunden wird, hinzufügen
                {
                    cfgComb = new CfgTraceCombination(comb,trace.TraceId);
                    CfgTraceCombinations.Add(cfgComb);
                }
                else //oder updaten, falls die Kombination schon vorhanden ist
                {
                    // Name already equals LabelName after the match, and its setter skips
                    // unchanged values, so in effect only Weight is refreshed.
                    cfgComb.Name = comb.LabelName;
                    cfgComb.Weight = comb.Weight;
                }
            }

            // Four cases follow. A special trace with a group has its filters replaced, and a
            // special trace without one gets a new group. A non-special trace with a group has its
            // filters and the group deleted and FilterGroupId cleared. A non-special trace without
            // a group is left alone.
            if (trace.Special)
            {

                if (CfgFilterGroup != null)
                {
                    // The filters are copied to a list first, because removing items from the
                    // collection while enumerating it would throw.
                    var filters = CfgFilterGroup.CfgFilters.ToList();
                    foreach (var filter in filters)
                    {
                        CfgFilterGroup.CfgFilters.Remove(filter);
                        // Besides unlinking the filter, the matching entity is looked up by
                        // FilterId in the context and marked for deletion, so it disappears from
                        // the store on save.
                        context.CfgFilters.DeleteObject(context.CfgFilters.SingleOrDefault(f => f.FilterId == filter.FilterId));
                    }

                    foreach (var filter in trace.SpecialFilters)
                    {
                        // New filters are created with the existing group's FilterGroupId, so the
                        // group itself keeps its identity.
                        CfgFilterGroup.CfgFilters.Add(new CfgFilter(filter, CfgFilterGroup.FilterGroupId));
                    }
                }
                else
                {
                    CfgFilterGroup = new CfgFilterGroup(trace.SpecialFilters);
                }

            }
            else
            {
                if (CfgFilterGroup != null)
                {
                    var filters = CfgFilterGroup.CfgFilters.ToList();
                    foreach (var filter in filters)
                    {
                        CfgFilterGroup.CfgFilters.Remove(filter);
                        context.CfgFilters.DeleteObject(context.CfgFilters.SingleOrDefault(f => f.FilterId == filter.FilterId));
                    }


                    // The group is fetched through the context by the current FilterGroupId;
                    // Single throws if there is no match or more than one.
                    CfgFilterGroup cfgFilterGroup = context.CfgFilterGroups.Single(g => g.FilterGroupId == FilterGroupId);
                    context.CfgFilterGroups.DeleteObject(cfgFilterGroup);
                    // Cleared so the trace no longer refers to the deleted group.
                    FilterGroupId = null;
                }
            }
            // Assigned last; the branches above decide from trace.Special, not from the stored
            // flag.
            Special = trace.Special;
        }



        #endregion

        #region ICfgBase Members

        /// <summary>
        /// Builds a MontageTrace from this entity. A missing display parameter yields null, and a
        /// missing filter group yields an empty filter array; combinations are rebuilt from Name
        /// and Weight.
        /// </summary>
        public ISettingsInfo ConvertToInfo()
        {
            MontageDisplayParameter param = null;
            if (CfgMontageDisplayParameter != null)
                param = CfgMontageDisplayParameter.ConvertToInfo() as MontageDisplayParameter;

            List<ralvaTra.Signum.Data.Filter> filters = new List<ralvaTra.Signum.Data.Filter>();
            if (CfgFilterGroup != null)
            {
                foreach (var filter in CfgFilterGroup.CfgFilters)
                {
                    // The as cast adds a null entry if a filter converts to some other type.
                    filters.Add(filter.ConvertToInfo() as ralvaTra.Signum.Data.Filter);
                }
            }

            List<TraceCombination> combinations = new List<TraceCombination>();
            if (CfgTraceCombinations != null)
            {
                foreach (var comb in CfgTraceCombinations)
                {
                    // Only Name and Weight are carried over; the combination's CfgLabel link is
                    // not used.
                    combinations.Add(new TraceCombination(comb.Name, comb.Weight));
                }
            }


            // Reads the backing fields directly, and Color is reinterpreted as uint here.
            MontageTrace traceInfo = new MontageTrace(this._TraceId, this._Index, this._Name, this._Special, (uint)this._Color, this._DisplayOn, this._VisibleOn, this._AudioOn, param, filters.ToArray(), combinations.ToArray());

            return traceInfo;
        }

        #endregion

        #region Implementation of IConvertToCfg

        /// <summary>
        /// Fills a new entity from a MontageTrace, taking the owning Montage from extraInfo[0],
        /// which must therefore hold at least one element. A new TraceId is generated instead of
        /// copying the info's id. Only Name, Special, the combinations and the display parameter
        /// are copied. Index, Color and the on flags keep their current values, no filter group is
        /// built and FilterGroupId is null.
        /// </summary>
        public void Initialize(ISettingsInfo info, params object[] extraInfo)
        {
            Montage montage = extraInfo[0] as Montage;

            // Any other info type leaves the entity unchanged.
            if (info is MontageTrace)
            {
                MontageTrace trace = info as MontageTrace;

                // Generated before the combinations are created, so each of them is keyed to the
                // new id.
                TraceId = Guid.NewGuid();
                MontageId = montage.MontageId;
                Name = trace.Name;
                Special = trace.Special;

                foreach (TraceCombination comb in trace.Combinations)
                {
                    CfgTraceCombination cfgComb = new CfgTraceCombination(comb,TraceId);
                    CfgTraceCombinations.Add(cfgComb);
                }

                FilterGroupId = null;


                // The display parameter is built and initialised as a separate entity before being
                // attached to this trace.
                CfgMontageDisplayParameter cfgDisp = new CfgMontageDisplayParameter();
                cfgDisp.Initialize(trace.MontageDisplayParameter);

                CfgMontageDisplayParameter = cfgDisp;
            }
        }

        #endregion

        #region Primitive Eigenschaften

        /// <summary>
        /// Entity key. The equality check means that assigning the current value, as Update does
        /// first, raises no change notification.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid TraceId
        {
            get
            {
                return _TraceId;
            }
            set
            {
                if (_TraceId != value)
                {
                    ReportPropertyChanging("TraceId");
                    _TraceId = StructuralObject.SetValidValue(value, "TraceId");
                    ReportPropertyChanged("TraceId");
                }
            }
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid MontageId
        {
            get
            {
                return _MontageId;
            }
            set
            {
                // Unlike TraceId, this and the remaining scalar setters report a change on every
                // assignment, even when the value is the same.
                ReportPropertyChanging("MontageId");
                _MontageId = StructuralObject.SetValidValue(value, "MontageId");
                ReportPropertyChanged("MontageId");
            }
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 Index
        {
            get
            {
                return _Index;
            }
            set
            {
                ReportPropertyChanging("Index");
                _Index = StructuralObject.SetValidValue(value, "Index");
                ReportPropertyChanged("Index");
            }
        }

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
                // The false argument marks the value as non-nullable, so SetValidValue rejects a
                // null name.
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
            }
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean Special
        {
            get
            {
                return _Special;
            }
            set
            {
                ReportPropertyChanging("Special");
                _Special = StructuralObject.SetValidValue(value, "Special");
                ReportPropertyChanged("Special");
            }
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 Color
        {
            get
            {
                return _Color;
            }
            set
            {
                ReportPropertyChanging("Color");
                _Color = StructuralObject.SetValidValue(value, "Color");
                ReportPropertyChanged("Color");
            }
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Guid> FilterGroupId
        {
            get
            {
                return _FilterGroupId;
            }
            set
            {
                ReportPropertyChanging("FilterGroupId");
                // Nullable; null means the trace has no filter group.
                _FilterGroupId = StructuralObject.SetValidValue(value, "FilterGroupId");
                ReportPropertyChanged("FilterGroupId");
            }
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean DisplayOn
        {
            get
            {
                return _DisplayOn;
            }
            set
            {
                ReportPropertyChanging("DisplayOn");
                _DisplayOn = StructuralObject.SetValidValue(value, "DisplayOn");
                ReportPropertyChanged("DisplayOn");
            }
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean AudioOn
        {
            get
            {
                return _AudioOn;
            }
            set
            {
                ReportPropertyChanging("AudioOn");
                _AudioOn = StructuralObject.SetValidValue(value, "AudioOn");
                ReportPropertyChanged("AudioOn");
            }
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean VisibleOn
        {
            get
            {
                return _VisibleOn;
            }
            set
            {
                ReportPropertyChanging("VisibleOn");
                _VisibleOn = StructuralObject.SetValidValue(value, "VisibleOn");
                ReportPropertyChanged("VisibleOn");
            }
        }

        #endregion

        #region Navigationseigenschaften

        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_Trace_FilterGroup", "CfgFilterGroup")]
        public CfgFilterGroup CfgFilterGroup
        {
            get
            {
                // Returns the group linked through FK_Trace_FilterGroup, or null when none is
                // linked; assigning sets or replaces that link.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgFilterGroup>("ConfigModel.FK_Trace_FilterGroup", "CfgFilterGroup").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgFilterGroup>("ConfigModel.FK_Trace_FilterGroup", "CfgFilterGroup").Value = value;
            }
        }

        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<CfgFilterGroup> CfgFilterGroupReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgFilterGroup>("ConfigModel.FK_Trace_FilterGroup", "CfgFilterGroup");
            }
            set
            {
                // A null assignment is ignored; only a non-null reference is installed through
                // InitializeRelatedReference.
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<CfgFilterGroup>("ConfigModel.FK_Trace_FilterGroup", "CfgFilterGroup", value);
                }
            }
        }

        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_Tracecombination_Trace", "CfgTraceCombination")]
        public EntityCollection<CfgTraceCombination> CfgTraceCombinations
        {
            get
            {
                // Returns the relationship's collection; Add and Remove on it change which
                // combinations belong to this trace, as the constructor and Update do.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<CfgTraceCombination>("ConfigModel.FK_Tracecombination_Trace", "CfgTraceCombination");
            }
            set
            {
                // A null assignment is ignored, just like the reference setters.
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<CfgTraceCombination>("ConfigModel.FK_Tracecombination_Trace", "CfgTraceCombination", value);
                }
            }
        }

        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_MontageDisplayParameter_Trace", "CfgMontageDisplayParameter")]
        public CfgMontageDisplayParameter CfgMontageDisplayParameter
        {
            get
            {
                // Returns the display parameter linked through FK_MontageDisplayParameter_Trace,
                // or null; ConvertToInfo checks for null, while Update calls it directly.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgMontageDisplayParameter>("ConfigModel.FK_MontageDisplayParameter_Trace", "CfgMontageDisplayParameter").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgMontageDisplayParameter>("ConfigModel.FK_MontageDisplayParameter_Trace", "CfgMontageDisplayParameter").Value = value;
            }
        }

        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<CfgMontageDisplayParameter> CfgMontageDisplayParameterReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgMontageDisplayParameter>("ConfigModel.FK_MontageDisplayParameter_Trace", "CfgMontageDisplayParameter");
            }
            set
            {
                // A null assignment is ignored here as well.
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<CfgMontageDisplayParameter>("ConfigModel.FK_MontageDisplayParameter_Trace", "CfgMontageDisplayParameter", value);
                }
            }
        }

        #endregion
    }
}
