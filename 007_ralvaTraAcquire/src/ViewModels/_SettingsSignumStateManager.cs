/*
 * Configures a SignumStateManager for settings use: it opens a net.tcp reader channel, authorizes
 * it with an access code requested from the patient data, and wraps that channel in a read proxy
 * with a configuration cache. The refresh and event overrides do nothing, so the instance serves
 * only configuration reads. After construction, either InitializeConfigCache or
 * InitializeWithCache has to be called before the cache is marked as loaded.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;
using ralvaTra.Signum.ViewModels.Logics;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace ralvaTra.Acquire.ViewModels
{
    public class _SettingsSignumStateManager : SignumStateManager
    {
        public _SettingsSignumStateManager(IPatientData data,
            PatientStateManager patientStateProxy)
            : base(data, patientStateProxy, (PerspectiveSelector)null)
        {
            // The base constructor receives a null selector, so the selector is built here from
            // this type's perspective types.
            _perspectiveSelector = new PerspectiveSelector(_GetPerspectiveTypesForPerspectiveSelector());
            var accessCode = data.RequestAccess(Guid.Empty, 0);

            var bindingsFactory = new BindingsFactory(BindingsFactory.Schemes.NetTcp, true, false);
            var uri = bindingsFactory.CreateReaderEndpointUri(0, null);
            var uriString = uri.ToString();

            _AccessCode = accessCode;

            var channel = _CreateReaderChannel(uriString, "desktop");

            // Headers added inside the OperationContextScope apply only to calls made within it,
            // so the ping is the call that carries the access code; a channel that isn't an
            // IContextChannel is not pinged.
            var icc = (channel as IContextChannel);
            if (icc != null)
            {
                using (new OperationContextScope(icc))
                {
                    OperationContext.Current.OutgoingMessageHeaders.Add(
                        MessageHeader.CreateHeader("AccessCode", "http://ieeg.fenmerio.com", accessCode));
                    channel.Ping();
                }
            }

            // The version callback returns false for any version given to it.
            var crp = new ConfigCacheProxy(() => data.GetUserGroups(), (int version, int minor, int build) => false, false);

            Reader = new ReadServiceProxy(channel, this);
            ConfigCache = crp;
        }

        public override LicenseClient LicenseClient
        {
            get { throw new System.NotImplementedException(); }
        }
        /// <summary>
        /// Loads the cache through the reader proxy created in the constructor, then marks loading
        /// as complete.
        /// </summary>
        public void InitializeConfigCache()
        {
            ConfigCache.Initialize(Reader, false);
            _PostLoaded(true);
        }

        /// <summary>
        /// Takes a cache that already exists instead of loading one; the cast throws if the proxy
        /// is not a ConfigCacheProxy.
        /// </summary>
        public void InitializeWithCache(IConfigCacheProxy prox)
        {
            this.ConfigCache = (ConfigCacheProxy) prox;
            _PostLoaded(true);
        }

        public override void RefreshExamData(ReaderRefreshHint hint) { }
        protected override void RefreshExamData2(ReaderRefreshHint hint) { }
        protected override void _PreRefreshSegmentProperty() { }

        /// <summary>
        /// Returns a task started on a no-op delegate, so callers that await a refresh finish
        /// straight away.
        /// </summary>
        protected override System.Threading.Tasks.Task _OnRefreshEvents()
        {
            return System.Threading.Tasks.Task.Factory.StartNew(() => { });
        }
        protected override void _OnUpdateEvents(EventMarker[] eventMarkers, bool delete) { }
    }
}
