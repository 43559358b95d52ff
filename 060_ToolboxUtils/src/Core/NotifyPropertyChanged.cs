using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Toolbox.Utils
{
    /// <summary>
    /// Base for bindable classes. Every notification goes through the virtual
    /// _OnSendPropertyChanged, so subclasses can react to their own property changes.
    /// </summary>
    [Serializable]
    public class NotifyPropertyChanged : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void _SendPropertyChanged([CallerMemberName] string propertyName = null)
        {
            _OnSendPropertyChanged(propertyName);
        }

        protected void _SendPropertyChanged<T>(Expression<Func<T>> property)
        {
            _OnSendPropertyChanged(((MemberExpression)property.Body).Member.Name);
        }

        protected virtual void _OnSendPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public virtual void Dispose()
        {
        }
    }
}
