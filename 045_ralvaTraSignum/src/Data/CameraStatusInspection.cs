/*
 * Flags for camera inspection results: one bit per camera plus one for checked video files, each
 * with a LocalizedDescription key; Unknown is 0x1000.
 */
using System;

namespace ralvaTra.Signum.Data
{
    [Flags]
    public enum CameraStatusInspection
    {
        [LocalizedDescription("")]
        NA = 0x00,
        [LocalizedDescription("Camera1OKReportString")]
        Camera1Ok = 0x001,
        [LocalizedDescription("Camera2OKReportString")]
        Camera2Ok = 0x002,
        [LocalizedDescription("VideoFilesCheckedReportString")]
        VideoFilesChecked = 0x004,
        Unknown = 0x1000
    }
}
