using System;
using ralvaTra.Signum.Data;
using Toolbox.FFWrapperCLI;

namespace ralvaTra.Signum.RecorderServer.Logics
{
    partial class VideoProcessor
    {
        /// <summary>
        /// Opens the camera stream in a new engine, routes the engine's events to a callback holder
        /// kept per camera address and wraps both in a video service for the stream. Null when the
        /// engine can't be created.
        /// </summary>
        private VideoWcfServiceLogics _CreateVideoService(CameraDescription cameraDescription, int streamNo, bool delayStart)
        {
            try
            {
                var ffWrap = new FFFileServerWrapper("FF");
                if (!ffWrap.OpenSource(cameraDescription.CameraAddress))
                {
                    _logger.Warn("Could not open video source " + cameraDescription.CameraAddress);
                }

                var callbackDude = new FFCallbackDude(streamNo, cameraDescription.CameraAddress, _PushToPostProcessors,
                    _cameraOnvifDeviceDict, _ReplaceVideoServices, cameraDescription.Protocol == "usb");
                ffWrap.RegisterFFEventCallback(callbackDude.OnFFEvent);
                _callbackDudes[cameraDescription.CameraAddress] = callbackDude;

                return new VideoWcfServiceLogics(ffWrap, cameraDescription, delayStart) { StreamId = streamNo };
            }
            catch (Exception e)
            {
                _logger.Error("Could not create video service for " + cameraDescription.CameraAddress, e);
                return null;
            }
        }
    }
}
