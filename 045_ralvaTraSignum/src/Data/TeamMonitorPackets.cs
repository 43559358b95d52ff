/*
 * Declares two static lists of packet and info type GUIDs drawn from PacketTypes, InfoTypes and
 * ExtensionInfoTypes. RequiredPacketIds holds twenty ids, including the laptop plugged-in and
 * patient video coverage info types defined alongside. RemovePacketIds holds only the
 * remote-control service connection info id. Both lists are public, mutable static fields,
 * initialized once per type.
 */
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data.Packets;
using System;
using System.Collections.Generic;

namespace ralvaTra.Signum.Data
{
    public class TeamMonitorPackets
    {
        public TeamMonitorPackets() { }

        public static List<Guid> RequiredPacketIds = new List<Guid>()
        {
            PacketTypes.AmplifierStatusPacket,
            PacketTypes.RecordingStatus,
            InfoTypes.GlobalParameters,
            InfoTypes.RecorderCommandInfo,
            InfoTypes.LaptopPluggedInInfo,            
            InfoTypes.PatientVideoCoverageInfo,
            PacketTypes.TimingInfoPacket,
            InfoTypes.ConnectionInfo,
            InfoTypes.LicenseInfo,
            InfoTypes.LabelInfo,
            InfoTypes.EventTypeCollectionInfo,
            ExtensionInfoTypes.NotchFrequencyInfo,
            InfoTypes.AmplifierSetup,
            InfoTypes.MontageInfo,
            InfoTypes.VideoDescription,
            InfoTypes.CameraCommandInfo,
            InfoTypes.CameraDeviceStatus,
            ExtensionInfoTypes.ExamInfo,
            ExtensionInfoTypes.VisitInfo,
            ExtensionInfoTypes.PatientInfo
        };
    }

    public class RemoveForRemoteControlPackets
    {
        public RemoveForRemoteControlPackets() { }

        public static List<Guid> RemovePacketIds = new List<Guid>()
        {
            InfoTypes.RemoteControlServiceServerConnectionInfo
        };
    }
}
