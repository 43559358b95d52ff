/*
 * Maps a montage trace between the shared data model and its stored row, and back again. The
 * conversion constructor copies the scalars and gives the trace a fresh id. It then builds the
 * child TraceCombination rows and the display parameter, and links each one to that id. For
 * special traces it also creates a filter group and Filter rows that share a new group id.
 * ToMontageTrace reverses this, turning the child arrays back into model objects. The arrays and
 * child objects are plain properties that the conversion constructor or the caller must fill
 * before ToMontageTrace is called.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.EntityClient;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
namespace ralvaTra.Signum.Server.Data
{
    [DataContract(IsReference = true)]
    [Serializable()]
    [EdmEntityTypeAttribute(NamespaceName="SignumFENVEZADataModel", Name="Trace")]
    public class Trace : EntityObject
    {
        /// <summary>
        /// Sets every scalar except the nullable FilterGroupId, which stays null. SpecialFilters,
        /// Combinations, MontageDisplayParameter and FilterGroup are also left null.
        /// </summary>
        public static Trace CreateTrace(global::System.Guid traceId, global::System.Guid contextId, global::System.Int32 index, global::System.String name, global::System.Boolean special, global::System.Int32 color)
        {
            Trace trace = new Trace();
            trace.TraceId = traceId;
            trace.ContextId = contextId;
            trace.Index = index;
            trace.Name = name;
            trace.Special = special;
            trace.Color = color;
            return trace;
        }

        private global::System.Guid _TraceId;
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
                // Reassigning the same TraceId is skipped, so a tracked trace does not see a
                // key-change notification for an unchanged value.
                if (_TraceId != value)
                {
                    ReportPropertyChanging("TraceId");
                    _TraceId = StructuralObject.SetValidValue(value, "TraceId");
                    ReportPropertyChanged("TraceId");
                }
            }
        }
    
        private global::System.Guid _ContextId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ContextId
        {
            get
            {
                return _ContextId;
            }
            set
            {
                ReportPropertyChanging("ContextId");
                _ContextId = StructuralObject.SetValidValue(value, "ContextId");
                ReportPropertyChanged("ContextId");
            }
        }
    
        private global::System.Int32 _Index;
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
                // Passing false rejects a null name with an exception when it is assigned,
                // including from the conversion constructor.
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
            }
        }
    
        private global::System.Boolean _Special;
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
    
        private global::System.Int32 _Color;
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
    
        /// <summary>
        /// FilterGroupId is the only nullable column. The conversion constructor sets it to a fresh
        /// Guid for special traces and clears it for all others.
        /// </summary>
        private Nullable<global::System.Guid> _FilterGroupId;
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
                _FilterGroupId = StructuralObject.SetValidValue(value, "FilterGroupId");
                ReportPropertyChanged("FilterGroupId");
            }
        }

        /// <summary>
        /// These four properties carry no Edm or DataMember attributes. Entity Framework therefore
        /// does not map them through attributes, and the DataContractSerializer leaves them out,
        /// because the class is marked DataContract.
        /// </summary>
        public Filter[] SpecialFilters { get; set; }

        public TraceCombination[] Combinations { get; set; }
        public MontageDisplayParameter MontageDisplayParameter { get; set; }
        public FilterGroup FilterGroup { get; set; }



        /// <summary>
        /// Creates a <c>Trace</c> that can be stored in the data base from a <see cref="Signum.Data.MontageTrace" />.
        /// </summary>
        /// <param name="trace">The <see cref="Signum.Data.MontageTrace" /> that holds the information.</param>
        public Trace(ralvaTra.Signum.Data.MontageTrace trace)
        {
            this.Special = trace.Special;
            this.Name = trace.Name;
            this.Index = trace.Index;
            // The whole 0xAARRGGBB color is stored, so its alpha byte comes back when reading.
            this.Color = (int)trace.Color;
            // A new Guid is created on every conversion, so converting the same MontageTrace twice
            // gives two distinct traces. The id must be set before the loop below, which copies it
            // into each combination. ContextId is not assigned in this constructor.
            this.TraceId = System.Guid.NewGuid();
            var combinations = new List<TraceCombination>();
            foreach (var traceCombination in trace.Combinations)
            {
                var combi = new TraceCombination(traceCombination);
                combi.TraceId = this.TraceId;
                combinations.Add(combi);
            }
            // The display parameter is built from the model's one and then stamped with this
            // trace's id, so it is linked the same way as the combinations.
            this.MontageDisplayParameter = new MontageDisplayParameter(trace.MontageDisplayParameter);
            this.MontageDisplayParameter.TraceId = this.TraceId;

            this.Combinations = combinations.ToArray();
            // Only special traces get a filter group. The group and every copied filter share one
            // newly generated FilterGroupId, which is how the filters point at their group.
            if (trace.Special)
            {
                this.FilterGroup = new FilterGroup();
                FilterGroupId = System.Guid.NewGuid();
                this.FilterGroup.FilterGroupId = FilterGroupId.Value;
                var sFilters = new List<Filter>();
                foreach (var sFilter in trace.SpecialFilters)
                {
                    var specialFilter = (new Filter(sFilter));
                    specialFilter.FilterGroupId = FilterGroupId.Value;
                    sFilters.Add(specialFilter);
                }
                this.SpecialFilters = sFilters.ToArray();
            }
            else
            {
                // Non-special traces get an empty array rather than null, so the loop over
                // SpecialFilters in ToMontageTrace still runs safely, just with nothing to do. The
                // model's own SpecialFilters are not read on this path.
                this.SpecialFilters = new Filter[] { };
                this.FilterGroup = null;
                FilterGroupId = null;
            }
        }
        /// <summary>
        /// Entity Framework and CreateTrace need a parameterless constructor, and it has to be
        /// declared explicitly because the conversion constructor exists.
        /// </summary>
        public Trace()
        {

        }
        /// <summary>
        /// Creates a <see cref="Signum.Data.MontageTrace" /> object with the corresponding information of the trace packed in a DB.Trace into a MontageTrace.
        /// </summary>
        /// <returns>The <see cref="Signum.Data.MontageTrace" /> instance with the corresponding information.</returns>
        public ralvaTra.Signum.Data.MontageTrace ToMontageTrace()
        {
            // Combinations, SpecialFilters and MontageDisplayParameter must be non-null before
            // this runs. Otherwise the loops or the display-parameter conversion throw; on an
            // instance from CreateTrace or the parameterless constructor they are null.
            var combinations = new List<ralvaTra.Signum.Data.TraceCombination>();
            foreach (var tc in this.Combinations)
            {
                combinations.Add(tc.ToTraceCombination());
            }
            // The filters are converted in array order, so the model sees them in the same order
            // they were stored.
            var specials = new List<ralvaTra.Signum.Data.Filter>();
            foreach (var s in this.SpecialFilters)
            {
                specials.Add(s.ToFilter());
            }
            // The stored Color is cast back to uint, restoring its alpha byte; rows stored without
            // one come back as before.
            var trace = new ralvaTra.Signum.Data.MontageTrace(this.TraceId, this.Index, this.Name, this.Special, (uint)this.Color,
                true, true, true,
                this.MontageDisplayParameter.ToMontageDisplayParameter(),
                specials.ToArray(), combinations.ToArray());
            // The three middle boolean arguments are always passed as true, whatever this row
            // holds. FilterGroupId itself is not passed on.
            return trace;
        }

    }
}
