using System;

namespace ralvaTra.Signum.HomeRecorder.Streaming.Server.Logics
{
    /// <summary>
    /// Job for TransferMethod.FENVEZAStreamer: the online transfer through IRecorder, which the newer
    /// code does in FENVEZAFileMonitorRecorderNic1.
    /// </summary>
    public class FENVEZAFileMonitorRecorder : FENVEZAFileMonitorRecorderNic1
    {
        public FENVEZAFileMonitorRecorder(Guid accessCode) : base(accessCode)
        {
        }
    }
}
