using System;
using System.Linq;
using System.Runtime.Serialization;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Serialized through the data contract; only the fields marked as data members travel, so the
    /// property wrappers add nothing to the stored form.
    /// </summary>
    [DataContract]
    public class GeneratorConfiguration : SignumDataBase, ISettingsInfo
    {
        [DataMember]
        private SignalConfiguration[] _signals;

        [DataMember]
        private string _name;

        /// <summary>
        /// All signal generator configurations
        /// BEWARE -  a null value is valid - for instance when you want to reset the generator to default
        /// </summary>
        public SignalConfiguration[] Signals
        {
            get { return _signals; }
            set { _signals = value; }
        } 

        public GeneratorConfiguration()
        {

        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

    
        public void PreApply()
        {
            
        }

    
        /// <summary>
        /// if two signal configurations are equal all channels and their settings are equal
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            var gc = obj as GeneratorConfiguration;
            if (gc == null) return false;
            // A null signal array on either side makes the two configurations unequal, even when
            // both are null, so a reset configuration never equals anything, itself included.
            if (Signals == null || gc.Signals == null)
                return false;
            if (Signals.Length != gc.Signals.Length)
                return false;
            // Compares element by element in order, so the same signals in a different order count
            // as different.
            return Signals.SequenceEqual(gc.Signals);
        }

        public override int GetHashCode()
        {
            // Equality is by value but the hash comes from the base, so two equal configurations
            // are not promised the same hash in hashed collections.
            return base.GetHashCode();
        }
       
        #region INfo

        public Guid InfoType
        {
            get { return InfoTypes.GenerationConfigurationInfo; }
        }

        public string UniqueId
        {
            get
            {
                // Only one generator configuration is kept per info type, so the type id doubles
                // as its unique id.
                return InfoType.ToString();
            }
        }

        public DateTime? LastUpdated
        {
            get { return null; }
            set { }
        }
        #endregion

    }
}
