// Stand-in for the generated ONVIF device-management service reference
// (Toolbox.Utils.deviceservices.onvif.org, from http://www.onvif.org/ver10/device/wsdl), which is
// not in the repository. Only the operations and fields Toolbox.Utils.Onvif.OnvifDevice uses.
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Toolbox.Utils.deviceservices.onvif.org
{
    [ServiceContract(Namespace = "http://www.onvif.org/ver10/device/wsdl")]
    [XmlSerializerFormat]
    public interface Device
    {
        [OperationContract]
        GetCapabilitiesResponse GetCapabilities(GetCapabilitiesRequest request);

        [OperationContract]
        GetDeviceInformationResponse GetDeviceInformation(GetDeviceInformationRequest request);

        [OperationContract]
        SystemDateTime GetSystemDateAndTime();

        [OperationContract]
        void SetSystemDateAndTime(SetDateTimeType DateTimeType, bool DaylightSavings, TimeZone TimeZone, DateTime UTCDateTime);
    }

    public class DeviceClient : ClientBase<Device>
    {
        public DeviceClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) { }

        /// <summary>
        /// Only this operation has a public wrapper. Clients generated by WCF tooling wrap every
        /// operation of the contract, so GetCapabilities, GetDeviceInformation and
        /// SetSystemDateAndTime cannot be called through this DeviceClient.
        /// </summary>
        public SystemDateTime GetSystemDateAndTime()
        {
            return Channel.GetSystemDateAndTime();
        }
    }

    public class GetCapabilitiesRequest { }
    public class GetCapabilitiesResponse { }
    public class GetDeviceInformationRequest { }

    public class GetDeviceInformationResponse
    {
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string FirmwareVersion { get; set; }
        public string SerialNumber { get; set; }
        public string HardwareId { get; set; }
    }

    public enum SetDateTimeType
    {
        Manual,
        NTP,
    }

    public class TimeZone
    {
        public string TZ { get; set; }
    }

    public class Date
    {
        public int Year { get; set; }
        public int Month { get; set; }
        public int Day { get; set; }
    }

    public class Time
    {
        public int Hour { get; set; }
        public int Minute { get; set; }
        public int Second { get; set; }
    }

    public class DateTime
    {
        public Date Date { get; set; }
        public Time Time { get; set; }
    }

    public class SystemDateTime
    {
        public SetDateTimeType DateTimeType { get; set; }
        public TimeZone TimeZone { get; set; }
        public DateTime UTCDateTime { get; set; }
        public DateTime LocalDateTime { get; set; }
    }
}
