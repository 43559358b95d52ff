using System;
using System.Collections.Generic;

namespace Toolbox.Utils
{
    /// <summary>
    /// Application-wide service locator: one instance per contract type; a later AddService for
    /// the same contract replaces the earlier one. GetService returns null when nothing is added.
    /// </summary>
    public class ServiceContainer
    {
        private static readonly ServiceContainer _current = new ServiceContainer();
        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        public static ServiceContainer Current
        {
            get { return _current; }
        }

        public void AddService<TServiceContract>(TServiceContract implementation)
        {
            lock (_services)
            {
                _services[typeof(TServiceContract)] = implementation;
            }
        }

        public TServiceContract GetService<TServiceContract>()
        {
            lock (_services)
            {
                object service;
                return _services.TryGetValue(typeof(TServiceContract), out service) ? (TServiceContract)service : default(TServiceContract);
            }
        }
    }
}
