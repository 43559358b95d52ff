using TrackIt;

namespace ralvaTra.Signum.Amplifiers.WiFENVEZA
{
    /// <summary>
    /// The WiFENVEZA module's serial (COMx) link that WiBNReader reads through its TxAdaptComPortV2.
    /// </summary>
    public class WiFENVEZASerialConnection : SerialConnection
    {
        public WiFENVEZASerialConnection(string port)
            : base(port)
        {
        }
    }
}
