using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Base of the info and settings classes: property-change notice, a deep Clone through the
    /// DataContract serializer, and Duplicate (a copy that subclasses give a new identity).
    /// </summary>
    [DataContract]
    public abstract class SignumDataBase : INotifyPropertyChanged, ICloneable, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private int _propertyChangedDisabled;

        protected void _SendPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null && _propertyChangedDisabled == 0)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Holds back property-change notices until the returned object is disposed.
        /// </summary>
        public IDisposable DisablePropertyChanged()
        {
            _propertyChangedDisabled++;
            return new _Enabler(this);
        }

        private class _Enabler : IDisposable
        {
            private SignumDataBase _owner;

            public _Enabler(SignumDataBase owner)
            {
                _owner = owner;
            }

            public void Dispose()
            {
                if (_owner != null)
                    _owner._propertyChangedDisabled--;
                _owner = null;
            }
        }

        /// <summary>
        /// Hooks the change notices of contained items again, e.g. after a copy or a transfer.
        /// </summary>
        public virtual void SubscribeToChange() { }

        /// <summary>
        /// An exact deep copy of the data members; no event handlers are copied.
        /// </summary>
        public object Clone()
        {
            DataContractSerializer serializer = new DataContractSerializer(GetType());
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.WriteObject(stream, this);
                stream.Position = 0;
                return serializer.ReadObject(stream);
            }
        }

        public virtual object Duplicate()
        {
            return Clone();
        }

        public virtual void Dispose() { }
    }
}
