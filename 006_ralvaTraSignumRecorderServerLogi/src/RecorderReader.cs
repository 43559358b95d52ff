using ralvaTra.Signum.Data;
using ralvaTra.Signum.Server;
using ralvaTra.Signum.Server.Video;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using Toolbox.VideoService;

namespace ralvaTra.Signum.RecorderServer.Logics
{
    /// <summary>
    /// One instance per client session, so _path, _lastActivity and _AccessCode belong to that
    /// session alone.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class RecorderReader : Standalone.StandaloneReader
    {
        /// <summary>
        /// WCF creates one per session; the exam and access code come with Open.
        /// </summary>
        public RecorderReader() : base(Guid.NewGuid())
        {
        }

        protected override void _OpenVideoStreamHost()
        {
            try
            {
                // Hosts video playback for this reader over a local named pipe; a failure is only
                // logged, so the reader still opens without video and VideoProviderLogics keeps
                // its earlier value.
                _videoInstanceProviderLogics = new VideoInstanceProviderLogics();
                _videoHost = new VideoStreamHost(_videoInstanceProviderLogics);
                Patient.Data.BindingsFactory bindingsFactory = new Patient.Data.BindingsFactory("net.pipe");
                _videoHost.AddServiceEndpoint(typeof(IVideoPlayService), bindingsFactory.CreateVideoSourceBinding(), bindingsFactory.CreateVideoSourceEndpointUri(0, null, false, true));

                _videoHost.Open();
                // Assigned only after Open succeeds, so a host that failed to open is never
                // published.
                VideoProviderLogics = _videoInstanceProviderLogics;
            }
            catch (Exception ex)
            {
                Server.Reader.Reader._logger.Error(ex);
            }
        }

        public override bool Open2(Guid accessCode)
        {
            // Open2 takes no separate path and behaves exactly like Open.
            return Open(accessCode);
        }

        public override bool Open(Guid accessCode)
        {
            // The reader always reads the file the recorder singleton is currently writing,
            // whatever path the base class would choose.
            RecorderBuilder rb = RecorderBuilder.GetInstance();
            _path = rb.GetPath();
            _lastActivity = DateTime.Now;
            _videoPath = System.IO.Path.GetDirectoryName(_path);

            // The config cache entry is moved from the previous access code to the new one before
            // _AccessCode is overwritten; swapping these lines would pass the new code twice. The
            // session state is made anew for the new code and the recorder's path.
            ConfigCache.ChangeInstanceId(accessCode, _AccessCode);
            _InitState(accessCode);
            return base.Open(accessCode);
        }

        override protected void _WriteEvent(EventMarker marker)
        {
            // Events go into the recording stream as info packets, so they land in the file being
            // written.
            RecorderBuilder.GetInstance().SetPacket(new Data.Packets.InfoPacket(marker));
        }

        protected override Data.IConfigCache _GetConfigCache()
        {
            try
            {
                return ConfigCache.GetInstance(_AccessCode, null);
            }
            catch (Exception ex)
            {
                Server.Reader.Reader._logger.Error(ex);
                // Rethrown after logging so a missing cache is not mistaken for an empty one.
                throw;
            }
        }

        public override bool CanModify()
        {
            return true;
        }

        protected override void _OnConfigApplying(Data.ISettingsInfo infoBase)
        {
        }

        /// <summary>
        /// Do nothing because the config should be written at the recorder-end
        /// </summary>
        protected override void _OnConfigSaving() { }
    }
}
