/*
 * Maps the settings of one montage trace (MontageTrace) to and from an entity of the ConfigModel,
 * together with its weighted combinations, its display parameter and an optional filter group. The
 * constructor and Initialize build a new entity graph from a trace. Update brings an already
 * tracked entity in line with changed trace settings, and uses the supplied context to delete
 * filter rows and the filter group when a trace is no longer special. ConvertToInfo rebuilds a
 * MontageTrace from the stored values. Scalar setters report changes through the EntityObject
 * base, and navigation properties are resolved by relationship name through the relationship
 * manager.
 */
#pragma warning disable CS1591

namespace ralvaTra.Signum.Config.Data
{
    using System;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Data.Objects.DataClasses;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using ralvaTra.Signum.Data;
    
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="ConfigModel", Name="CfgTrace")]
    public partial class CfgTrace : EntityObject, ICfgBase, IConvertToCfg
    {
        /// <summary>
        /// Parameterless constructor, used by CreateCfgTrace and needed by the entity framework to
        /// materialize rows.
        /// </summary>
        public CfgTrace() { }

        /// <summary>
        /// Builds a complete graph for the montage identified by montageId. TraceId is taken over
        /// from the trace, whereas Initialize generates a fresh one.
        /// </summary>
        public CfgTrace(MontageTrace trace, Guid montageId)
        {
            MontageId = montageId;
            TraceId = trace.TraceId;
            Name = trace.Name;
            Index = trace.Index;
            // FilterGroupId starts out null and is assigned below only for special traces.
            FilterGroupId = null;
            // Kept as int because the column is Int32; ConvertToInfo casts it back to uint.
            Color = (int)trace.Color;
            DisplayOn = trace.On;
            VisibleOn = trace.Visible;
            AudioOn = trace.Audio;
            Special = trace.Special;

            // Each combination becomes a child entity keyed by this trace's id and the
            // combination's label name. Adding it to the EntityCollection links it to this trace.
            foreach (TraceCombination comb in trace.Combinations)
            {
                var c = new CfgTraceCombination(comb, TraceId);
                CfgTraceCombinations.Add(c);
            }

            // A trace without display parameters gets a default set, tied to this trace through
            // TraceId. Otherwise the trace's parameters are copied under this TraceId.
            if (trace.MontageDisplayParameter == null)
            {
                CfgMontageDisplayParameter = new CfgMontageDisplayParameter();
                CfgMontageDisplayParameter.CreateDefault();
                CfgMontageDisplayParameter.TraceId = TraceId;
            }
            else
            {
                CfgMontageDisplayParameter = new CfgMontageDisplayParameter(trace.MontageDisplayParameter, TraceId);
            }

            // FilterGroupId is generated before the group is built so that the group is created
            // with the same key this trace refers to.
            if (trace.Special)
            {
                FilterGroupId = Guid.NewGuid();
                CfgFilterGroup = new CfgFilterGroup(trace.SpecialFilters, FilterGroupId.Value);
            }
        }

        /// <summary>
        /// Copies the trace's values onto this tracked entity so that the context records the
        /// edits. The context is used only to delete filter and filter group rows. MontageId is not
        /// touched.
        /// </summary>
        public void Update(MontageTrace trace, ConfigEntities context)
        {

            TraceId = trace.TraceId;
            Name = trace.Name;
            Index = trace.Index;
            Color = (int)trace.Color;
            DisplayOn = trace.On;
            VisibleOn = trace.Visible;
            AudioOn = trace.Audio;

            // When the trace carries no display parameters, any stored parameter entity is kept
            // unchanged rather than removed.
            if (trace.MontageDisplayParameter != null)
            {
                if (CfgMontageDisplayParameter == null)
                {
                    CfgMontageDisplayParameter = new CfgMontageDisplayParameter();
                }
                CfgMontageDisplayParameter.Initialize(trace.MontageDisplayParameter);
            }

            // Removes each stored combination whose name is not among the trace's label names.
            // ToList takes the names up front, so the collection can change inside the loop.
            // Except compares the names exactly, while the lookup picks the first entity that
            // matches ignoring case. For example, stored "Fp1" and "Cz" against a trace with only
            // "Fp1" removes "Cz".
            foreach (string labelName in this.CfgTraceCombinations.Select(c => c.Name).Except(trace.Combinations.Select(c => c.LabelName)).ToList())
            {
                this.CfgTraceCombinations.Remove(CfgTraceCombinations.FirstOrDefault(c => c.Name.Equals(labelName, StringComparison.OrdinalIgnoreCase)));
            }
            // A stored combination that matches on trace id and label (ignoring case) gets its
            // name and weight overwritten, so its name takes on the trace's casing. A label with
            // no match is added as a new child entity.
            foreach (TraceCombination comb in trace.Combinations)
            {
                var x = CfgTraceCombinations.FirstOrDefault(c => c.TraceId == trace.TraceId && c.Name.Equals(comb.LabelName, StringComparison.OrdinalIgnoreCase))
                ;

                if (x == null)
                {
                    x = new CfgTraceCombination(comb, trace.TraceId);
                    CfgTraceCombinations.Add(x);
                }
                else
                {
                    x.Name = comb.LabelName;
                    x.Weight = comb.Weight;
                }
            }

            // A special trace either updates its existing group from the trace's filters through
            // the context, or gets a new group built from those filters.
            if (trace.Special)
            {
                if (CfgFilterGroup != null)
                {
                    CfgFilterGroup.Update(trace.SpecialFilters, context);
                }
                else
                {
                    CfgFilterGroup = new CfgFilterGroup(trace.SpecialFilters);
                }
            }
            else
            {
                // The trace is not special but still owns a group. Each filter is unlinked from
                // the group and its row is deleted, then the group row is deleted and the key is
                // cleared. ToList snapshots the filters so the loop can remove from the collection
                // it walks.
                if (CfgFilterGroup != null)
                {
                    foreach (CfgFilter filter in CfgFilterGroup.CfgFilters.ToList())
                    {
                        CfgFilterGroup.CfgFilters.Remove(filter);
                        // Looks the filter up in the context's set by FilterId, so the instance
                        // that gets deleted is the one the context tracks.
                        context.CfgFilters.DeleteObject(context.CfgFilters.SingleOrDefault(f => f.FilterId == filter.FilterId));
                    }
                    // Single throws if the context holds no group, or more than one, with this
                    // FilterGroupId.
                    var group = context.CfgFilterGroups.Single(g => g.FilterGroupId == FilterGroupId);
                    context.CfgFilterGroups.DeleteObject(group);
                    FilterGroupId = null;
                }
            }
            // Special is written last, after the filter group has been brought in line with the
            // new value.
            Special = trace.Special;

        }

        /// <summary>
        /// Rebuilds a MontageTrace from the backing fields and related entities. A trace with no
        /// filter group yields an empty filter array, and one with no combinations yields an empty
        /// combination array.
        /// </summary>
        public ISettingsInfo ConvertToInfo()
        {

            MontageDisplayParameter displayParams = null;
            // Stored parameters win. A non-special trace without them gets defaults. A special
            // trace without them passes null.
            if (CfgMontageDisplayParameter != null)
            {
                displayParams = CfgMontageDisplayParameter.ConvertToInfo() as MontageDisplayParameter;
            }
            else if (!Special)
            {
                // Default display parameters of 70 and 100, used only for non-special traces with
                // no stored parameter entity.
                displayParams = new MontageDisplayParameter(70d, 100d);
            }
                
            List<Filter> filter = new List<Filter>();
            if (CfgFilterGroup != null)
            {
                foreach (var item in CfgFilterGroup.CfgFilters)
                {
                    // The as cast yields null for any item whose info is not a Filter, so the
                    // array can contain null entries.
                    filter.Add(item.ConvertToInfo() as Filter);
                }
            }

            List<TraceCombination> combs = new List<TraceCombination>();
            if (CfgTraceCombinations != null)
            {
                foreach (var item in CfgTraceCombinations)
                {
                    // Only name and weight are carried back; the link to a label entity is not
                    // used here.
                    combs.Add(new TraceCombination(item.Name, item.Weight));
                }
            }

            // The stored Color is cast back to uint. Under the default unchecked conversion, a
            // stored -1 comes back as 4294967295.
            return new MontageTrace(_TraceId, _Index, _Name, _Special, (uint)_Color, _DisplayOn, _VisibleOn, _AudioOn, displayParams, filter.ToArray(), combs.ToArray());
        }

        public void DeleteSubItems(ref ConfigEntities context)
        {
            throw new NotImplementedException();
        }
        
        /// <summary>
        /// Works like the constructor, but it generates a new TraceId and takes the montage id from
        /// extraInfo[0]. That element is read before the type check, so an empty extraInfo throws
        /// IndexOutOfRangeException. A null or non-Montage first element makes montage null, so
        /// MontageId throws NullReferenceException. If info is not a MontageTrace, the entity is
        /// left unchanged.
        /// </summary>
        public void Initialize(ISettingsInfo info, params object[] extraInfo)
        {
            var montage = extraInfo[0] as Montage;
            if (info is MontageTrace)
            {
                var trace = info as MontageTrace;
                TraceId = Guid.NewGuid();
                MontageId = montage.MontageId;
                Name = trace.Name;
                Index = trace.Index;
                Color = (int)trace.Color;
                DisplayOn = trace.On;
                VisibleOn = trace.Visible;
                AudioOn = trace.Audio;
                Special = trace.Special;

                foreach (TraceCombination comb in trace.Combinations)
                {
                    var c = new CfgTraceCombination(comb, TraceId);
                    CfgTraceCombinations.Add(c);
                }
                FilterGroupId = null;
                // The display parameter is fully prepared before it is attached. Only the default
                // branch sets param.TraceId explicitly; assigning CfgMontageDisplayParameter then
                // links it to this trace.
                var param = new CfgMontageDisplayParameter();
                if (trace.MontageDisplayParameter == null)
                {
                    param.CreateDefault();
                    param.TraceId = TraceId;
                }
                else
                {
                    param.Initialize(trace.MontageDisplayParameter);
                }
                CfgMontageDisplayParameter = param;
                // As in the constructor, the new group id is generated before the group is built
                // so that both share the key.
                if (trace.Special)
                {
                    FilterGroupId = Guid.NewGuid();
                    CfgFilterGroup = new CfgFilterGroup(trace.SpecialFilters, FilterGroupId.Value);
                }
            }
        }


        /// <summary>
        /// Create a new CfgTrace object.
        /// </summary>
        /// <param name="traceId">Initial value of the TraceId property.</param>
        /// <param name="montageId">Initial value of the MontageId property.</param>
        /// <param name="index">Initial value of the Index property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="special">Initial value of the Special property.</param>
        /// <param name="color">Initial value of the Color property.</param>
        /// <param name="displayOn">Initial value of the DisplayOn property.</param>
        /// <param name="audioOn">Initial value of the AudioOn property.</param>
        /// <param name="visibleOn">Initial value of the VisibleOn property.</param>
        public static CfgTrace CreateCfgTrace(global::System.Guid traceId, global::System.Guid montageId, global::System.Int32 index, global::System.String name, global::System.Boolean special, global::System.Int32 color, global::System.Boolean displayOn, global::System.Boolean audioOn, global::System.Boolean visibleOn)
        {
            // Sets only the non-nullable scalar values. FilterGroupId stays null, and no
            // combinations, display parameter or filter group are created.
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
        #region Primitive Properties
        /// <summary>
        /// No Metadata Documentation available.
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
                // As the entity key, TraceId raises change notifications only when the value
                // really differs. The setters below report on every assignment.
                if (_TraceId != value)
                {
                    this.ReportPropertyChanging("TraceId");
                    _TraceId = StructuralObject.SetValidValue(value, "TraceId");
                    this.ReportPropertyChanged("TraceId");
                }
            }
        }
        private global::System.Guid _TraceId;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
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
                // Reported even when the same value is assigned again.
                this.ReportPropertyChanging("MontageId");
                _MontageId = StructuralObject.SetValidValue(value, "MontageId");
                this.ReportPropertyChanged("MontageId");
            }
        }
        private global::System.Guid _MontageId;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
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
                this.ReportPropertyChanging("Index");
                _Index = StructuralObject.SetValidValue(value, "Index");
                this.ReportPropertyChanged("Index");
            }
        }
        private global::System.Int32 _Index;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                this.ReportPropertyChanging("Name");
                // Passing false for nullability makes SetValidValue throw on a null name.
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                this.ReportPropertyChanged("Name");
            }
        }
        private global::System.String _Name;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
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
                this.ReportPropertyChanging("Special");
                _Special = StructuralObject.SetValidValue(value, "Special");
                this.ReportPropertyChanged("Special");
            }
        }
        private global::System.Boolean _Special;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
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
                this.ReportPropertyChanging("Color");
                _Color = StructuralObject.SetValidValue(value, "Color");
                this.ReportPropertyChanged("Color");
            }
        }
        private global::System.Int32 _Color;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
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
                this.ReportPropertyChanging("FilterGroupId");
                // Null means the trace refers to no filter group. Update clears it when the group
                // is deleted.
                _FilterGroupId = StructuralObject.SetValidValue(value, "FilterGroupId");
                this.ReportPropertyChanged("FilterGroupId");
            }
        }
        private Nullable<global::System.Guid> _FilterGroupId;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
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
                this.ReportPropertyChanging("DisplayOn");
                _DisplayOn = StructuralObject.SetValidValue(value, "DisplayOn");
                this.ReportPropertyChanged("DisplayOn");
            }
        }
        private global::System.Boolean _DisplayOn;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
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
                this.ReportPropertyChanging("AudioOn");
                _AudioOn = StructuralObject.SetValidValue(value, "AudioOn");
                this.ReportPropertyChanged("AudioOn");
            }
        }
        private global::System.Boolean _AudioOn;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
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
                this.ReportPropertyChanging("VisibleOn");
                _VisibleOn = StructuralObject.SetValidValue(value, "VisibleOn");
                this.ReportPropertyChanged("VisibleOn");
            }
        }
        private global::System.Boolean _VisibleOn;

        #endregion

        #region Navigation Properties

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_Trace_FilterGroup", "CfgFilterGroup")]
        public CfgFilterGroup CfgFilterGroup
        {
            get
            {
                // Returns the related group through the FK_Trace_FilterGroup reference. Update and
                // ConvertToInfo treat null as the trace having no group.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgFilterGroup>("ConfigModel.FK_Trace_FilterGroup", "CfgFilterGroup").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgFilterGroup>("ConfigModel.FK_Trace_FilterGroup", "CfgFilterGroup").Value = value;
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<CfgFilterGroup> CfgFilterGroupReference
        {
            get
            {
                // Exposes the reference object itself, so callers can load it or test whether it
                // is loaded.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgFilterGroup>("ConfigModel.FK_Trace_FilterGroup", "CfgFilterGroup");
            }
            set
            {
                // Assigning null is ignored and leaves the existing reference in place.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<CfgFilterGroup>("ConfigModel.FK_Trace_FilterGroup", "CfgFilterGroup", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_Tracecombination_Trace", "CfgTraceCombination")]
        public EntityCollection<CfgTraceCombination> CfgTraceCombinations
        {
            get
            {
                // The collection of combinations related through FK_Tracecombination_Trace. The
                // constructor, Initialize and Update add and remove through it.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<CfgTraceCombination>("ConfigModel.FK_Tracecombination_Trace", "CfgTraceCombination");
            }
            set
            {
                // Assigning null is ignored; a non-null collection is attached to this entity's
                // relationship.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<CfgTraceCombination>("ConfigModel.FK_Tracecombination_Trace", "CfgTraceCombination", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_MontageDisplayParameter_Trace", "CfgMontageDisplayParameter")]
        public CfgMontageDisplayParameter CfgMontageDisplayParameter
        {
            get
            {
                // Returns the display parameter related through FK_MontageDisplayParameter_Trace.
                // ConvertToInfo falls back to defaults or null when it is absent.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgMontageDisplayParameter>("ConfigModel.FK_MontageDisplayParameter_Trace", "CfgMontageDisplayParameter").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgMontageDisplayParameter>("ConfigModel.FK_MontageDisplayParameter_Trace", "CfgMontageDisplayParameter").Value = value;
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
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
                // Assigning null is ignored and leaves the existing reference in place.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<CfgMontageDisplayParameter>("ConfigModel.FK_MontageDisplayParameter_Trace", "CfgMontageDisplayParameter", value);
                }
            }
        }

        #endregion

    }
}
