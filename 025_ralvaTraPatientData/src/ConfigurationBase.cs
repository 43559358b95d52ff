/*
 * Tracks edits to a configuration object, keyed by T. Property-change callbacks record each edited
 * key's previous value in Changes and set PendingChanges. Apply or Save then raise ConfigChanged
 * with a copy of those changes and clear them. Event handlers are queued on the current thread's
 * WPF dispatcher at ApplicationIdle priority when the thread has one; otherwise they are called at
 * once. The _reverting flag stops recording while a revert is under way and is cleared after the
 * Reverted handlers have finished.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows.Threading;
using Toolbox.Utils;

namespace ralvaTra.Patient.Data
{
    public class BaseConfigChangedEventArgs<T> : EventArgs
    {
        public Dictionary<T, Object> Changes { get; private set; }

        /// <summary>
        /// Copies the dictionary so the event args keep the changes after the source is cleared.
        /// Apply, for example, clears Changes right after raising the event, possibly before a
        /// queued handler runs.
        /// </summary>
        public BaseConfigChangedEventArgs(Dictionary<T,Object> changes) {
            Changes = new Dictionary<T, object>();
            foreach(T key in changes.Keys) {
                Changes.Add( key, changes[key] );
            }
        }        
    }

    [DataContract]
    public class ConfigurationBase<T> : INotifyPropertyChanged
    {
        /// <summary>
        /// While true, UnitPropertyChanged records nothing; _NotifyReverted is what sets it back to
        /// false.
        /// </summary>
        protected volatile bool
            _reverting;
        private bool
            _pendingChanges;
        private Dictionary<T, Object>
            _changes;

        public ConfigurationBase() {}

        public void UnitPropertyChanged(object sender, ExtendedPropertyChangedEventArgs e, T c) {
            if (_reverting || e == null)
                return;

            // A repeated edit overwrites the stored value, so the entry holds the value from
            // before the latest edit: editing 1 to 2 to 3 leaves 2, not 1.
            if (!Changes.ContainsKey(c))
                Changes.Add(c, e.OldValue);
            else
                Changes[c] = e.OldValue;

            PendingChanges = true;        
        }

        public virtual void Revert() {
        }

        public bool PendingChanges {
            get {
                return _pendingChanges;
            }
            set {
                _pendingChanges = value;
                this.LocalSendPropertyChanged("PendingChanges");

                // Setting false clears the recorded changes after the notification has been raised
                // or queued.
                if (!_pendingChanges)
                    Changes.Clear();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void LocalSendPropertyChanged(string propertyName) {
            if (PropertyChanged != null)
            {
                var args = new PropertyChangedEventArgs(propertyName);
                // Handlers are queued at ApplicationIdle on the calling thread's dispatcher, so
                // they run later and never inside this setter; a thread without a dispatcher
                // runs them synchronously.
                var dispatcher = Dispatcher.FromThread(System.Threading.Thread.CurrentThread);
                if (dispatcher == null)
                    PropertyChanged(this, args);
                else
                    dispatcher.BeginInvoke(PropertyChanged, DispatcherPriority.ApplicationIdle, this, args);
            }
        }

        public Dictionary<T,Object> Changes {
            get {
                if (_changes == null)
                    _changes = new Dictionary<T, object>();
                return _changes;
            }
        }

        /// <summary>
        /// An exception thrown here is swallowed; if it comes from raising ConfigChanged,
        /// PendingChanges and Changes stay as they were.
        /// </summary>
        public virtual void Apply() {
            try {
                this._NotifyConfigChanged();
                this.PendingChanges = false;
            }
            catch {}
        }

        public virtual void Save() {
            try {
                this._NotifyConfigChanged();
                this.PendingChanges = false;
            }
            catch {}
        }

        public event EventHandler<BaseConfigChangedEventArgs<T>>
            ConfigChanged;
        public event EventHandler
            Reverted;

        protected void _NotifyConfigChanged() {
            if (ConfigChanged != null) {
                // The args take their snapshot of Changes here, so Apply and Save can clear
                // PendingChanges right after this call.
                var arg = new BaseConfigChangedEventArgs<T>(Changes);
                var dispatcher = Dispatcher.FromThread(System.Threading.Thread.CurrentThread);
                if (dispatcher == null)
                    ConfigChanged(this, arg);
                else
                    dispatcher.BeginInvoke(ConfigChanged, DispatcherPriority.ApplicationIdle, this, arg);
            }
        }

        /// <summary>
        /// Clears _reverting only after the Reverted handlers have run. Without a dispatcher this
        /// happens at once; otherwise it happens when the queued operation completes. As a result,
        /// property changes raised by those handlers are not recorded as edits.
        /// </summary>
        protected void _NotifyReverted() {
            if (Reverted != null) {
                var dispatcher = Dispatcher.FromThread(System.Threading.Thread.CurrentThread);
                if (dispatcher == null) {
                    Reverted(this, EventArgs.Empty);
                    _reverting = false;
                }
                else {
                    var op = dispatcher.BeginInvoke(Reverted, DispatcherPriority.ApplicationIdle, this,
                        EventArgs.Empty);
                    op.Completed += (sender, e) => { _reverting = false; };
                }
            }
            else {
                _reverting = false;
            }
        }
    }
}
