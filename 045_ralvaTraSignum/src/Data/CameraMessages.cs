/*
 * Two enums for camera pan-tilt-zoom control: the four pan/tilt directions, and the command
 * actions, which include a Get/Got pair for capability requests.
 */
using System.Xml.Serialization;
using ralvaTra.Signum.Data.Packets;

namespace ralvaTra.Signum.Data
{
    public enum CameraPTDirection
    {
        Up,
        Down,
        Left,
        Right
    }

    public enum CameraPTZCommandAction
    {
        NoAction,
        GetPTZCapabilities,
        GotPTZCapabilities,
        SetupCameraPTZ,
        SetSpeed,
        StopMoveZoom,
        StartContinousMove,
        StartZoomIn,
        StartZoomOut,
        // The names the Acquire camera view models use.
        GetPTZStatus = GetPTZCapabilities, PtzStatus = GetPTZCapabilities, Zoom = SetSpeed,
        /// <summary>
        /// Aliases share their targets' values, so Stop equals StopMoveZoom and can read back under
        /// either name.
        /// </summary>
        Start = StartContinousMove, Stop = StopMoveZoom, ZoomIn = StartZoomIn, ZoomOut = StartZoomOut,
    }
}
