/*
 * Keeps one ClientLogics per username in a process-wide dictionary. GetInstance creates an
 * instance on the first request for a name and returns that same instance afterwards, and
 * CloseInstance removes an instance and logs it out.
 */
namespace ralvaTra.Patient.Client.Logics
{
    using System.Collections.Generic;
    using System.Linq;

    public class ClientLogicsFactory
    {
        public ClientLogics GetInstance(string username)
        {
            lock (_lock)
            {
                // The dictionary and lock are static, so every factory object shares them. An
                // overridden _CreateClientLogicsInstance is used only when the name is not cached
                // yet.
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
                if (!_clientLogicsDictionary.ContainsValue(instance))
                {
                    return;
                }

                var pairInDictionary = _clientLogicsDictionary.Single(i => i.Value == instance);

                _clientLogicsDictionary.Remove(pairInDictionary.Key);
                instance.Logout(true, true);
            }
        }

        protected virtual ClientLogics _CreateClientLogicsInstance()
        {
            return new ClientLogics(true);
        }

        private static readonly object _lock = new object();

        private static readonly Dictionary<string, ClientLogics> _clientLogicsDictionary =
            new Dictionary<string, ClientLogics>();
    }
}
