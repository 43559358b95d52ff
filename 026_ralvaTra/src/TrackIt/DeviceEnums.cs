/*
 * Enums of the Trackit link: connection states sent with status messages, device modes, and the
 * kinds of device messages.
 */
namespace TrackIt
{
    public enum DeviceConnectionStatus
    {
        Disconnected,
        Connecting,
        Connected,
        AmplifierConnecting,
        AmplifierConnected
    }

    public enum DeviceModes
    {
        Stop,
        FENVEZA,
        Impedance,
        Calibration
    }

    public enum DeviceMessageType
    {
        Info,
        Debug,
        Error,
        Status,
        Button,
        ConnectedAmpInfo
    }
}
