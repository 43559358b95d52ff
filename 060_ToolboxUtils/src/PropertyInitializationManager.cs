/*
 * Tracks a set of named flags and raises AllPropertiesInitialized when every registered name has
 * been activated. Callers register names first, then call Activate as each becomes ready.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Toolbox.Utils
{
    public class PropertyInitializationManager
    {
        Dictionary<string, bool> _properties;

        public PropertyInitializationManager()
        {
            _properties = new Dictionary<string, bool>();
        }

        public bool PropertiesInitialized { get; set;}

        public event EventHandler AllPropertiesInitialized;

        /// <summary>
        /// A name already registered makes Dictionary.Add throw.
        /// </summary>
        public void RegisterProperty(string propertyName)
        {
            _properties.Add(propertyName, false);
            PropertiesInitialized = false;
        }

        /// <summary>
        /// Only the per-name flags are reset; PropertiesInitialized keeps its value.
        /// </summary>
        public void Clear()
        {
            foreach (var key in _properties.Keys.ToArray())
            {
                _properties[key] = false;
            }
        }

        /// <summary>
        /// Unknown names are ignored but still trigger the completion check, so with nothing
        /// registered the first call fires the event.
        /// </summary>
        public void Activate(string propertyName)
        {
            if (_properties.Keys.Contains(propertyName))
            {
                _properties[propertyName] = true;
            }
            
            // Once set, the event is not raised again until RegisterProperty resets the flag.
            if (PropertiesInitialized == true)
            {
                return;
            }
            if (_properties.ContainsValue(false)==false)
            {
                if (PropertiesInitialized == false)
                {
                    PropertiesInitialized = true;
                    if (AllPropertiesInitialized != null)
                    {
                        AllPropertiesInitialized(this, new EventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// An unregistered name throws KeyNotFoundException.
        /// </summary>
        public bool IsReady(string property)
        {
            return _properties[property];
        }
        
    }
}
