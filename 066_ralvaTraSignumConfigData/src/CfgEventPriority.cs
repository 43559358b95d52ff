/*
 * Holds an event priority row for the Entity Framework, keyed by an integer id and carrying a
 * required name, and converts it to the EventPriority settings object. CreateCfgEventPriority sets
 * both mapped values, and ConvertToInfo copies them across, moving the key into PriorityId.
 */
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.Config.Data
{
    [global::System.Serializable()]
    [DataContract(IsReference = true)]
    [EdmEntityTypeAttribute(NamespaceName = "ConfigModel", Name = "CfgEventPriority")]
    public class CfgEventPriority : EntityObject, ICfgBase
    {
        /// <summary>
        /// Returns a new object on each call, so edits made to it do not flow back into this
        /// entity.
        /// </summary>
        public ISettingsInfo ConvertToInfo()
        {
            var eventPriority = new EventPriority
                                    {
                PriorityId = this.EventPriorityId,
                Name = this.Name
            };

            return eventPriority;
        }

        public static CfgEventPriority CreateCfgEventPriority(global::System.Int32 eventPriorityId, global::System.String name)
        {
            CfgEventPriority cfgEventPriority = new CfgEventPriority();
            cfgEventPriority.EventPriorityId = eventPriorityId;
            cfgEventPriority.Name = name;
            return cfgEventPriority;
        }

        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember()]
        public global::System.Int32 EventPriorityId
        {
            get
            {
                return _EventPriorityId;
            }
            set
            {
                // Reassigning the same id raises no change notification, which keeps key reports
                // away from the change tracker when nothing changed.
                if (_EventPriorityId != value)
                {
                    ReportPropertyChanging("EventPriorityId");
                    _EventPriorityId = StructuralObject.SetValidValue(value, "EventPriorityId");
                    ReportPropertyChanged("EventPriorityId");
                }
            }
        }
        private global::System.Int32 _EventPriorityId;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public global::System.String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                ReportPropertyChanging("Name");
                // Passing false makes a null name throw, as IsNullable = false requires.
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
            }
        }
        private global::System.String _Name;
    }
}
