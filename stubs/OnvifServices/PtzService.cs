// Stand-in for the generated ONVIF PTZ service reference (Toolbox.Utils.ptz.onvif.org, from
// http://www.onvif.org/ver20/ptz/wsdl), which is not in the repository. Only the operations and
// fields Toolbox.Utils.Onvif.OnvifDevice uses.
using System.ServiceModel;

namespace Toolbox.Utils.ptz.onvif.org
{
    [ServiceContract(Namespace = "http://www.onvif.org/ver20/ptz/wsdl")]
    [XmlSerializerFormat]
    public interface PTZ
    {
        [OperationContract]
        GetConfigurationsResponse GetConfigurations(GetConfigurationsRequest request);

        [OperationContract]
        PTZConfigurationOptions GetConfigurationOptions(string ConfigurationToken);

        [OperationContract]
        ContinuousMoveResponse ContinuousMove(ContinuousMoveRequest request);

        [OperationContract]
        void Stop(string ProfileToken, bool PanTilt, bool Zoom);
    }

    /// <summary>
    /// ONVIF's PTZ configuration has many more fields, such as node token, default speed and
    /// limits; this stub keeps only token and DefaultPTZTimeout.
    /// </summary>
    public class PTZConfiguration
    {
        public string token { get; set; }
        public string DefaultPTZTimeout { get; set; }
    }

    /// <summary>
    /// ONVIF's space descriptions also carry an XRange (plus a YRange for 2D); only the URI is kept
    /// here.
    /// </summary>
    public class Space1DDescription { public string URI { get; set; } }
    public class Space2DDescription { public string URI { get; set; } }

    public class PTZSpaces
    {
        public Space2DDescription[] ContinuousPanTiltVelocitySpace { get; set; }
        public Space1DDescription[] ContinuousZoomVelocitySpace { get; set; }
    }

    public class PTZConfigurationOptions
    {
        public PTZSpaces Spaces { get; set; }
    }

    public class Vector2D
    {
        public float x { get; set; }
        public float y { get; set; }
        public string space { get; set; }
    }

    public class Vector1D
    {
        public float x { get; set; }
        public string space { get; set; }
    }

    public class PTZSpeed
    {
        public Vector2D PanTilt { get; set; }
        public Vector1D Zoom { get; set; }
    }

    public class GetConfigurationsRequest { }

    public class GetConfigurationsResponse
    {
        public PTZConfiguration[] PTZConfiguration { get; set; }
    }

    public class ContinuousMoveRequest
    {
        public string ProfileToken { get; set; }
        public PTZSpeed Velocity { get; set; }
        public string Timeout { get; set; }

        public ContinuousMoveRequest() { }

        public ContinuousMoveRequest(string ProfileToken, PTZSpeed Velocity, string Timeout)
        {
            this.ProfileToken = ProfileToken;
            this.Velocity = Velocity;
            this.Timeout = Timeout;
        }
    }

    public class ContinuousMoveResponse { }
}
