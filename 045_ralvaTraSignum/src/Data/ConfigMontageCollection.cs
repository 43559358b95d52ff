using System;
using Elleria.VitalSigns.Montages;
using ralvaTra.Patient.Extensions;
using System.ComponentModel;
using System.Linq;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Montage settings held as a settings info, so they can be stored and cloned like other
    /// settings.
    /// </summary>
    public class ConfigMontageCollection : ACollectionBase<Montage>, ISettingsInfo
    {
        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        public ConfigMontageCollection() {}

        /// <summary>
        /// Constructor
        /// </summary>
        public ConfigMontageCollection(System.Collections.Generic.IEnumerable<Montage> elements): base(elements) { }

        #endregion

        #region Methods

        /// <summary>
        /// This is a DO NOTHING method, the class implmenting info base is not a
        /// dependecy property and so cannot subscribe to value changed events.
        /// So this will not be called from anywhere.
        /// </summary>
        public void SubscribeToChange()
        {
            
        }

        public void PreApply()
        {
            throw new NotImplementedException();
        }
            
        #endregion

        #region INamedInfo Members


        public string Name
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        #endregion

        #region IInfoBase Members

        /// <summary>
        /// Gets type of this info data
        /// </summary>
        public Guid InfoType
        {
            get { return InfoTypes.ConfigMontageCollection; }
        }

        #endregion

        #region IUniqueIdentifier Members

        /// <summary>
        /// Gets unique id of the info data
        /// </summary>
        public string UniqueId { get; set; }

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Event is raised when a property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Get clone of object
        /// </summary>
        public object Clone()
        {
            // Each montage is cloned, so editing the copy leaves the original untouched. A clone
            // that is not a Montage becomes null in the copy. Only the montages are copied, and
            // UniqueId and LastUpdated start unset.
            return new ConfigMontageCollection(this.Select(m => m.Clone()));
        }

        #endregion

        #region ILastUpdated Members

        /// <summary>
        /// Get/Set last updated timestamp
        /// </summary>
        public Nullable<DateTime> LastUpdated { get; set; }

        #endregion
    }
}
