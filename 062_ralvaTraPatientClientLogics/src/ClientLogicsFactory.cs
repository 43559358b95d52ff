/*
 * Keeps one ClientLogics per user name in a static dictionary, so every factory object shares the
 * same instances. GetInstance creates an instance on the first request through an overridable
 * creator. CloseInstance, which ClientLogics calls when it shuts down, removes the instance and
 * logs it out, and both methods take the same static lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ralvaTra.Patient.Client.Logics
{
    public class ClientLogicsFactory
    {
        private static readonly object _lock = new object();
        private static readonly Dictionary<string, ClientLogics> _clientLogicsDictionary = new Dictionary<string, ClientLogics>();

        public ClientLogics GetInstance(string username)
        {
            lock (_lock)
            {
                // A null user name makes the dictionary throw ArgumentNullException.
                if (!_clientLogicsDictionary.ContainsKey(username))
                {
                    _clientLogicsDictionary.Add(username, _CreateClientLogicsInstance());
                }
                return _clientLogicsDictionary[username];
            }
        }

        public static void CloseInstance(ClientLogics instance)
        {
            lock (_lock)
            {
                // An instance not in the dictionary is ignored, so a second close of the same
                // instance returns early.
                if (!_clientLogicsDictionary.ContainsValue(instance))
                    return;
                KeyValuePair<string, ClientLogics> remove =
                    _clientLogicsDictionary.Single(i => i.Value == instance);
                _clientLogicsDictionary.Remove(remove.Key);
                instance.Logout();
            }
        }

        protected virtual ClientLogics _CreateClientLogicsInstance()
        {
            return new ClientLogics();
        }
    }
}
