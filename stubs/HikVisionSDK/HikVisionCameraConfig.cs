// Stand-in for the HikVision device SDK wrapper (namespace Toolbox.Utils.HikVisionSDK, over the
// native HCNetSDK library), which is not in the repository. Only what the recorder's camera
// settings (part 006) call. There is no camera SDK here: the configuration call throws, which the
// caller logs as a HikVisionCameraConfig error and goes on.
using System;

namespace Toolbox.Utils.HikVisionSDK
{
    public class HikVisionCameraConfig
    {
        private readonly string _host;

        public HikVisionCameraConfig(string host, int port, string username, string password)
        {
            _host = host;
        }

        public void SetAudioEncodeToMp2L2()
        {
            throw new NotSupportedException("HikVision SDK is not available in this build; audio encoding of " + _host + " was not changed.");
        }
    }
}
