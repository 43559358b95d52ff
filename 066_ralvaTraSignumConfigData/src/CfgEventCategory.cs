/*
 * Holds an event category row for the Entity Framework, keyed by an integer id and carrying a
 * required name, and converts it to the EventCategory settings object. CreateCfgEventCategory sets
 * both mapped values, and ConvertToInfo copies them across, moving the key into CategoryId.
 */
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.Config.Data
{
    [global::System.Serializable()]
    [EdmEntityTypeAttribute(NamespaceName = "ConfigModel", Name = "CfgEventCategory")]
    [DataContract(IsReference = true)]
    public class CfgEventCategory : EntityObject, ICfgBase
    {
        /// <summary>
        /// Returns a new object on each call, so edits made to it do not flow back into this
        /// entity.
        /// </summary>
        public ISettingsInfo ConvertToInfo()
        {
            var eventCategory = new EventCategory
                                    {
                CategoryId = this.EventCategoryId,
                Name = this.Name
            };

            return eventCategory;
        }

        public static CfgEventCategory CreateCfgEventCategory(global::System.Int32 eventCategoryId, global::System.String name)
        {
            CfgEventCategory cfgEventCategory = new CfgEventCategory();
            cfgEventCategory.EventCategoryId = eventCategoryId;
            cfgEventCategory.Name = name;
            return cfgEventCategory;
        }

        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember()]
        public global::System.Int32 EventCategoryId
        {
            get
            {
                return _EventCategoryId;
            }
            set
            {
                // Reassigning the same id raises no change notification, which keeps key reports
                // away from the change tracker when nothing changed.
                if (_EventCategoryId != value)
                {
                    ReportPropertyChanging("EventCategoryId");
                    _EventCategoryId = StructuralObject.SetValidValue(value, "EventCategoryId");
                    ReportPropertyChanged("EventCategoryId");
                }
            }
        }
        private global::System.Int32 _EventCategoryId;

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
