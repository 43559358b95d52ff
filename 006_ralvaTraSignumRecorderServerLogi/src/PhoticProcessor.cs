/*
 * Routes photic info through a PhoticHelper that is created on demand: photic commands create or
 * free the helper, recording commands are remembered, and every incoming info is then forwarded to
 * the helper if one exists. The helper reports back through SendPacket, which pushes its packets
 * on to the post-processors. The last recording command is replayed into a newly created helper so
 * it starts with the current recording state.
 */
using System;
using System.Linq;

using log4net;

using ralvaTra.Signum.Data;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Server.Processors;

using Toolbox.Utils;


namespace ralvaTra.Signum.RecorderServer.Logics
{
    internal class PhoticProcessor : AInfoPacketProcessor, IPhoticPacketCallBack
    {
        private string _assemblyName;
        private string _className;
        private static readonly ILog _logger = LogManager.GetLogger(typeof(PhoticProcessor));

        private PhoticHelper _photicHelper;
        private RecordingCommandInfo _lastRecordingCommandInfo;

        protected override void _OnNewInfo(IInfoBase info)
        {
            // A photic command is handled before the forwarding below, so a helper created here
            // also receives the command that created it.
            if (info.InfoType == InfoTypes.PhoticCommandInfo)
                _OnPhoticSetup(info as PhoticCommandInfo);
            else if (info.InfoType == InfoTypes.RecorderCommandInfo)
                _lastRecordingCommandInfo = info as RecordingCommandInfo;

            if (_photicHelper != null)
                _photicHelper.SetInfo(info);
        }

        private void _OnPhoticSetup(PhoticCommandInfo setup)
        {
            try
            {
                // Commands are used for creation only while no helper exists; once one exists,
                // only FreePhoticDevice has any effect and other actions are ignored.
                if (_photicHelper == null)
                {
                    // Setups naming these assemblies are dropped without creating a helper or
                    // changing the stored names.
                    if (!string.IsNullOrEmpty(setup.AssemblyName) && (setup.AssemblyName.Contains("EBNeuro") || setup.AssemblyName.Contains("StratusAmpPhotic")))
                    {
                        //Not supported by the RecorderServer;
                        return;
                    }

                    if ((!string.IsNullOrEmpty(setup.AssemblyName)) && (!string.IsNullOrEmpty(setup.ClassName)))
                    {
                        _assemblyName = setup.AssemblyName;
                        _className = setup.ClassName;
                    }

                    // Names from an earlier setup stay in the fields, so a later setup without
                    // names can still create the helper from them. With no names at all, a
                    // CreatePhoticDevice action is ignored quietly, while any other action throws
                    // into the catch below and is only logged.
                    if ((!string.IsNullOrEmpty(_assemblyName)) && (!string.IsNullOrEmpty(_className)))
                    {
                        _CreatePhotic(new PhoticCommandInfo() { AssemblyName = _assemblyName, ClassName = _className });
                    }
                    else if (setup.Action != PhoticCommandAction.CreatePhoticDevice)
                        throw new ArgumentException("Photic Device setup error, Assembly Name or Class Name missing");
                }
                else if (setup.Action == PhoticCommandAction.FreePhoticDevice && _photicHelper != null)
                {
                    _photicHelper.Dispose();
                    _photicHelper = null;
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        public void Stop()
        {
            _photicHelper?.Stop();
        }

        private void _CreatePhotic(PhoticCommandInfo setup)
        {
            if (string.IsNullOrEmpty(setup.AssemblyName) || string.IsNullOrEmpty(setup.ClassName))
            {
                throw new ArgumentException("The AssemblyName and ClassName properties must not be null", nameof(setup));
            }

            // Passing this registers the processor as the helper's packet callback.
            _photicHelper = new PhoticHelper(setup.AssemblyName, setup.ClassName, this);
            if (_lastRecordingCommandInfo != null)
            {
                _photicHelper.SetInfo(_lastRecordingCommandInfo);
            }
        }

        protected override ILog _GetLogger()
        {
            return _logger;
        }

        protected override void Dispose(bool disposing)
        {
            // The helper is stopped before it is disposed, and the base disposal runs last whether
            // or not disposing is true.
            if (disposing)
                if (_photicHelper != null)
                {
                    _photicHelper.Stop();
                    _photicHelper.Dispose();
                    _photicHelper = null;
                }

            base.Dispose(disposing);
        }

        public void SendPacket(IPacket packet)
        {
            _PushToPostProcessors(packet);
        }
    }
}
