using System;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels.Logics;
using Toolbox.Utils;

namespace ralvaTra.Signum.ViewModels
{
    public abstract partial class SignumStateManager
    {
        /// <summary>
        /// Opens the exam on the connected reader service (ConnectToReaderService comes first):
        /// sets the packet compression, reads through a new ReadServiceProxy (which takes that
        /// compression from the reader when it is built), loads the config cache from it, then announces
        /// the configuration and the opened exam (the displays open their suppliers) before the
        /// exam data is fetched, so the first page is read as soon as the segments are in.
        /// A refused access code is released and false returned.
        /// </summary>
        protected bool _Open(Guid accessCode)
        {
            _AccessCode = accessCode;

            nk.Debug("_Reader.Open()");
            if (!_Reader.Open(accessCode))
            {
                _ReleaseAccess(accessCode);
                Reader = null;
                return false;
            }
            _SetCompression();
            Reader = _CreateReadServiceProxy();

            if (_UseAbsoluteVideoPath())
            {
                _Reader.SetInfo(Tools.DataContractSerialize(new UseAbsoluteVideoPathInfo()), InfoTypes.UseAbsoluteVideoPath, Guid.Empty);
            }

            var configCache = new ConfigCacheProxy(_Proxy.GetUserGroups, _Proxy.IsServerVersionLessThan, IsPreview);
            ((IConfigCacheProxy)configCache).Initialize(_GetConfigCache(), false);
            ConfigCache = configCache;

            IsOpen = true;
            _PostLoaded(false);
            _PostExamOpened();
            RefreshExamData(ReaderRefreshHint.All);
            _StartAutoSaveTimer();
            _StartInfoUpdateTimer();
            return IsOpen;
        }
    }
}
