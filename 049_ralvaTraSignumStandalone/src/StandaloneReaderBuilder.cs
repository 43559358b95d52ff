/*
 * Builds reader state managers for standalone mode. It keeps the proxy typed as
 * StandalonePatientStateManager, so each StandaloneReaderStateManager it creates receives that
 * manager rather than the base type.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Signum.ViewModels;
using System;

namespace ralvaTra.Signum.Standalone
{
    public class StandaloneReaderBuilder : ReaderBuilder
    {

        protected StandalonePatientStateManager _Proxy { get; set; }

        public StandaloneReaderBuilder(IPatientData data, StandalonePatientStateManager proxy) : base(data, proxy)
        {
            _Proxy = proxy;
        }

        protected override ReaderStateManager _CreateStateManager(Guid instanceId)
        {
            return new StandaloneReaderStateManager(_Data, _Proxy, instanceId);
        }
    }
}
