using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// A named on/off option that raises property-change notices when its name or state is set.
    /// </summary>
    [DataContract]
    public class PanelItemCheckBox : SignumDataBase
    {
        [DataMember]
        private string _name;
        [DataMember]
        private bool _isOn;

        /// <summary>
        /// Name of the item
        /// </summary>
        public string Name { get { return _name; } set { _name = value; _SendPropertyChanged("Name"); } }

        /// <summary>
        /// Is checked?
        /// </summary>
        public bool IsOn { get { return _isOn; } set { _isOn = value; _SendPropertyChanged("IsOn"); } }

        /// <summary>
        /// Goes through the property so a change notice is raised during construction too.
        /// </summary>
        public PanelItemCheckBox(bool isOn = true)
        {
            IsOn = isOn;
        }

        #region Edit methods

        /// <summary>
        /// Called when begin edit mode
        /// </summary>
        public void BeginEdit()
        {
            // nothing todo here
        }

        /// <summary>
        /// Called when editing ends
        /// </summary>
        public void EndEdit()
        {
            // nothing todo here
        }

        /// <summary>
        /// Called when editing is cancelled
        /// </summary>
        public void CancelEdit()
        {
            // nothing todo here
        }

        #endregion
    }
}
