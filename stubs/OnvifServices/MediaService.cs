// Stand-in for the generated ONVIF media service reference (Toolbox.Utils.media.onvif.org, from
// http://www.onvif.org/ver10/media/wsdl), which is not in the repository. Only the operations and
// fields Toolbox.Utils.Onvif.OnvifDevice uses.
using System.ServiceModel;
using System.Xml;

namespace Toolbox.Utils.media.onvif.org
{
    [ServiceContract(Namespace = "http://www.onvif.org/ver10/media/wsdl")]
    [XmlSerializerFormat]
    public interface Media
    {
        [OperationContract]
        GetVideoSourcesResponse GetVideoSources(GetVideoSourcesRequest request);

        [OperationContract]
        GetVideoSourceConfigurationsResponse GetVideoSourceConfigurations(GetVideoSourceConfigurationsRequest request);

        [OperationContract]
        GetProfilesResponse GetProfiles(GetProfilesRequest request);

        [OperationContract]
        Profile GetProfile(string ProfileToken);

        [OperationContract]
        MediaUri GetStreamUri(StreamSetup StreamSetup, string ProfileToken);

        [OperationContract]
        GetVideoEncoderConfigurationsResponse GetVideoEncoderConfigurations(GetVideoEncoderConfigurationsRequest request);

        [OperationContract]
        VideoEncoderConfiguration GetVideoEncoderConfiguration(string ConfigurationToken);

        [OperationContract]
        VideoEncoderConfigurationOptions GetVideoEncoderConfigurationOptions(string ConfigurationToken, string ProfileToken);

        [OperationContract]
        void SetVideoEncoderConfiguration(VideoEncoderConfiguration Configuration, bool ForcePersistence);

        [OperationContract]
        void AddPTZConfiguration(string ProfileToken, string ConfigurationToken);

        [OperationContract]
        GetOSDsResponse GetOSDs(GetOSDsRequest request);

        [OperationContract]
        GetOSDResponse GetOSD(GetOSDRequest request);

        [OperationContract]
        SetOSDResponse SetOSD(SetOSDRequest request);

        [OperationContract]
        CreateOSDResponse CreateOSD(CreateOSDRequest request);
    }

    public enum VideoEncoding
    {
        JPEG,
        MPEG4,
        H264,
    }

    public enum OSDType
    {
        Text,
        Image,
        Extended,
    }

    public class VideoResolution
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public class VideoRateControl
    {
        public int FrameRateLimit { get; set; }
        public int EncodingInterval { get; set; }
        public int BitrateLimit { get; set; }
    }

    public class VideoEncoderConfiguration
    {
        public string token { get; set; }
        public string Name { get; set; }
        public VideoEncoding Encoding { get; set; }
        public VideoResolution Resolution { get; set; }
        public float Quality { get; set; }
        public VideoRateControl RateControl { get; set; }
    }

    /// <summary>
    /// An ONVIF profile also holds source, audio, PTZ, analytics and metadata configurations; this
    /// stub keeps only the video encoder one.
    /// </summary>
    public class Profile
    {
        public string token { get; set; }
        public string Name { get; set; }
        public VideoEncoderConfiguration VideoEncoderConfiguration { get; set; }
    }

    public class H264Options
    {
        public VideoResolution[] ResolutionsAvailable { get; set; }
    }

    public class VideoEncoderOptionsExtension
    {
        public XmlElement[] Any { get; set; }
    }

    public class VideoEncoderConfigurationOptions
    {
        public H264Options H264 { get; set; }
        public VideoEncoderOptionsExtension Extension { get; set; }
    }

    /// <summary>
    /// Empty here, whereas ONVIF's Transport carries a Protocol and an optional nested Tunnel.
    /// </summary>
    public class Transport { }

    /// <summary>
    /// ONVIF's StreamSetup also carries a Stream type (unicast or multicast); this stub has only
    /// Transport.
    /// </summary>
    public class StreamSetup
    {
        public Transport Transport { get; set; }
    }

    public class MediaUri
    {
        public string Uri { get; set; }
    }

    public class OSDReference
    {
        public string Value { get; set; }
    }

    /// <summary>
    /// ONVIF's OSD position also has a Pos vector for custom placement; only the Type string is
    /// kept here.
    /// </summary>
    public class OSDPosConfiguration
    {
        public string Type { get; set; }
    }

    public class OSDTextConfiguration
    {
        public string Type { get; set; }
        public string PlainText { get; set; }
    }

    public class OSDConfiguration
    {
        public string token { get; set; }
        public OSDReference VideoSourceConfigurationToken { get; set; }
        public OSDType Type { get; set; }
        public OSDPosConfiguration Position { get; set; }
        public OSDTextConfiguration TextString { get; set; }
    }

    public class GetVideoSourcesRequest { }
    /// <summary>
    /// Empty in this stub, while the ONVIF response carries the VideoSources array.
    /// </summary>
    public class GetVideoSourcesResponse { }
    public class GetVideoSourceConfigurationsRequest { }
    public class GetVideoSourceConfigurationsResponse { }
    public class GetProfilesRequest { }
    public class GetProfilesResponse { public Profile[] Profiles { get; set; } }
    public class GetVideoEncoderConfigurationsRequest { }
    public class GetVideoEncoderConfigurationsResponse { public VideoEncoderConfiguration[] Configurations { get; set; } }
    public class GetOSDsRequest { }
    public class GetOSDsResponse { public OSDConfiguration[] OSDs { get; set; } }
    public class GetOSDRequest { public string OSDToken { get; set; } }
    public class GetOSDResponse { public OSDConfiguration OSD { get; set; } }
    public class SetOSDRequest { public OSDConfiguration OSD { get; set; } }
    public class SetOSDResponse { }
    public class CreateOSDRequest { public OSDConfiguration OSD { get; set; } }
    public class CreateOSDResponse { public string OSDToken { get; set; } }
}
