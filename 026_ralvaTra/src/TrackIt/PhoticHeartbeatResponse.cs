/*
 * Names the six bytes of a photic heartbeat reply by their position in Data, 0 to 5: frequency,
 * duration, intensity, status (cast to PhoticStatus), current and version. PhoticIncomingData
 * builds each reply from exactly six bytes. ToString labels frequency in Hz and duration in ms,
 * and prints status last rather than in byte order.
 */
using System;

namespace TrackIt
{
    public class PhoticHeartbeatResponse : HeartbeatResponse
    {
        public int Frequency
        {
            get { return Data[0]; }
        }

        public int Duration
        {
            get { return Data[1]; }
        }

        public int Intensity
        {
            get { return Data[2]; }
        }

        public PhoticStatus Status
        {
            get { return (PhoticStatus)Data[3]; }
        }

        public int Current
        {
            get { return Data[4]; }
        }

        public int Version
        {
            get { return Data[5]; }
        }

        public PhoticHeartbeatResponse(byte[] data)
            : base(data)
        {
        }

        public override string ToString()
        {
            return String.Format("Frequency = {0} Hz\nDuration = {1} ms\nIntensity = {2}\nCurrent = {3}\nVersion = {4}\nStatus = {5}",
            Frequency, Duration, Intensity, Current, Version, Status);
        }
    }
}
