using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows.Threading;

namespace ralvaTra.Patient.Data;

[DataContract]
public abstract class AUnit : INotifyPropertyChanged
{
    public abstract double Multiplier { get; }

    public abstract System.Guid UnitType { get; }

    public abstract string UnitString { get; }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Handlers run later, queued on the dispatcher of the calling thread, not before this method
    /// returns; if the calling thread has no dispatcher they run synchronously on it.
    /// They receive the old value in ExtendedPropertyChangedEventArgs.
    /// </summary>
    protected void _SendPropertyChanged(string propertyName, object oldValue)
    {
        if (this.PropertyChanged != null)
        {
            var ext = new ExtendedPropertyChangedEventArgs(propertyName, oldValue);
            Dispatcher dispatcher = Dispatcher.FromThread(System.Threading.Thread.CurrentThread);
            if (dispatcher != null)
            {
                dispatcher.BeginInvoke(this.PropertyChanged, this, ext);
            }
            else
            {
                this.PropertyChanged(this, ext);
            }
        }
    }

    /// <summary>
    /// Unlike the overload above, handlers run synchronously on the calling thread.
    /// </summary>
    protected void _SendPropertyChanged(string propertyName)
    {
        if (this.PropertyChanged != null)
        {
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Raises UnitString when the given setting changes. The subscription to the static
    /// configuration holds this instance only weakly, and the handler removes itself once the
    /// instance has been collected.
    /// </summary>
    protected void _RaiseUnitStringOnConfigChange(UserConfigPropertiesChanged change)
    {
        var config = UserConfiguration.CurrentConfiguration;
        var weakSelf = new WeakReference(this);
        EventHandler<BaseConfigChangedEventArgs<UserConfigPropertiesChanged>> handler = null;
        handler = (sender, e) =>
        {
            var self = weakSelf.Target as AUnit;
            if (self == null)
                config.ConfigChanged -= handler;
            else if (e.Changes.ContainsKey(change))
                self._SendPropertyChanged("UnitString");
        };
        config.ConfigChanged += handler;
    }
}

public class ExtendedPropertyChangedEventArgs : PropertyChangedEventArgs
{
    public object OldValue { get; set; }

    public ExtendedPropertyChangedEventArgs(string propertyName, object oldValue)
        : base(propertyName)
    {
        this.OldValue = oldValue;
    }
}
