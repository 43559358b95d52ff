/*
 * Plain status record for one camera: its URL, PTZ capability, connection state and current PTZ
 * action, with a GUID string as its id.
 */
using ralvaTra.Patient.Extensions;
using System;
using System.Windows;
using Toolbox.Utils;

namespace ralvaTra.Signum.Data
{
    public class CameraDeviceStatus : IInfoBase
    {
        public string CameraUrl { get; set; }
        public bool HasPTZCapabilities { get; set; }
        public bool IsConnected { get; set; }
        public CameraPTZCommandAction CameraPTZAction { get; set; }

        public CameraDeviceStatus() 
        {
            // Each instance gets a new id, and only the constructor assigns it.
            this.UniqueId = Guid.NewGuid().ToString();
        }

        public Guid InfoType
        {
            get { return InfoTypes.CameraDeviceStatus; }
        }

        public string UniqueId { get; private set; }
    }
}
