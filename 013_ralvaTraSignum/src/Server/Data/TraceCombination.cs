/*
 * Defines the persisted weight of one label within a trace. The key is made of two parts, the
 * owning trace id and the label name, so a trace can hold each label only once. The conversion
 * constructor copies the label and weight from the shared data model. The caller then has to set
 * TraceId, as the Trace conversion constructor does. ToTraceCombination makes the reverse
 * conversion and leaves out the trace id.
 */
using System;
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
    [EdmEntityTypeAttribute(NamespaceName="SignumFENVEZADataModel", Name="TraceCombination")]
    public class TraceCombination : EntityObject
    {
        /// <summary>
        /// Fills both key parts and the weight. A null labelName may pass without error here,
        /// because of the equality check in the LabelName setter.
        /// </summary>
        public static TraceCombination CreateTraceCombination(global::System.Guid traceId, global::System.String labelName, global::System.Double weight)
        {
            TraceCombination traceCombination = new TraceCombination();
            traceCombination.TraceId = traceId;
            traceCombination.LabelName = labelName;
            traceCombination.Weight = weight;
            return traceCombination;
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
                // Skips equal values, so assigning the current TraceId again to a tracked
                // combination raises no key-change notification.
                if (_TraceId != value)
                {
                    ReportPropertyChanging("TraceId");
                    _TraceId = StructuralObject.SetValidValue(value, "TraceId");
                    ReportPropertyChanged("TraceId");
                }
            }
        }
    
        private global::System.String _LabelName;
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String LabelName
        {
            get
            {
                return _LabelName;
            }
            set
            {
                // A new instance starts with a null _LabelName, so assigning null matches it. The
                // null check inside SetValidValue is then skipped and the key part stays null
                // without an exception.
                if (_LabelName != value)
                {
                    ReportPropertyChanging("LabelName");
                    _LabelName = StructuralObject.SetValidValue(value, false, "LabelName");
                    ReportPropertyChanged("LabelName");
                }
            }
        }
    
        private global::System.Double _Weight;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Double Weight
        {
            get
            {
                return _Weight;
            }
            set
            {
                ReportPropertyChanging("Weight");
                _Weight = StructuralObject.SetValidValue(value, "Weight");
                ReportPropertyChanged("Weight");
            }
        }

        /// <summary>
        /// Required by Entity Framework and by the static factory, since a second constructor is
        /// declared.
        /// </summary>
        public TraceCombination()
        { 
        }
        /// <summary>
        /// Creates a <c>TraceCombination</c> that can be stored in the data base from a <see cref="Signum.Data.TraceCombination" />.
        /// </summary>
        /// <param name="comb">The <see cref="Signum.Data.TraceCombination" /> where the information is stored.</param>
        public TraceCombination(ralvaTra.Signum.Data.TraceCombination comb)
        {
            // TraceId is not copied here and stays at its default until the owner assigns it.
            this.LabelName = comb.LabelName;
            this.Weight = comb.Weight;
        }
        /// <summary>
        /// Converts the instance to a <see cref="Signum.Data.TraceCombination" />.
        /// </summary>
        /// <returns>The corresponding <see cref="Signum.Data.TraceCombination" />.</returns>
        public ralvaTra.Signum.Data.TraceCombination ToTraceCombination()
        {
            // Only the label name and the weight go back to the model; the trace id is dropped.
            return new ralvaTra.Signum.Data.TraceCombination(this.LabelName, this.Weight);
        }
    }
}
