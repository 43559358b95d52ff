/*
 * Keeps a registry of vital-signs device objects and answers lookups against it by device type,
 * slot or serial port name. GetOrCreate is the only path that adds to the list, creating a new
 * object only when no listed device reports the requested type. Every read and write of the shared
 * list happens under one lock. The Get methods find nothing until GetOrCreate has registered a
 * matching device, and then return null.
 */
using System.Collections.Generic;
using System.Linq;
using VitalSignsCommon;

namespace ralvaTra.Signum.RecorderServer.Logics
{
	public class VitalSignsObjectFactory
	{
		public IVitalSignsDevice GetOrCreate(VitalSignsDeviceType deviceType)
		{
			lock (_lockThis)
			{
				// Lookup and creation share the same lock, so two threads requesting the same type
				// cannot both create an instance.
				IVitalSignsDevice foundDevice = _vitalSignsDevices.FirstOrDefault(d => d.DeviceType == deviceType);
				if (foundDevice == null)
				{
					// A type with no case here leaves foundDevice null, so nothing is added and
					// the caller receives null.
					switch (deviceType)
					{
						case VitalSignsDeviceType.VSDT_CMS:
							foundDevice = new CMSData.CMS_Comms();
							break;
						case VitalSignsDeviceType.VSDT_MDS:
							foundDevice = new MDS_Data.MDS_Comms();
							break;
						case VitalSignsDeviceType.VSDT_GiraffeIncubator:
							foundDevice = new GiraffeIncubator_Interface.GiraffeIncubator_SerialIO();
							break;
						case VitalSignsDeviceType.VSDT_NIRS:
							foundDevice = new NIRS_Data.NIRS_SerialIO();
							break;
						case VitalSignsDeviceType.VSDT_FSoximeter:
							foundDevice = new FSoximeter_Data.FSoximeter_SerialIO();
							break;
                        case VitalSignsDeviceType.VSDT_CaminoICP:
                            foundDevice = new CaminoICP_Data.CaminoICP_SerialIO();
                            break;
                        case VitalSignsDeviceType.VSDT_EGOS600:
                            foundDevice = new EGOS600_Data.EGOS600_SerialIO();
                            break;
                        case VitalSignsDeviceType.VSDT_ArticSun:
                            foundDevice = new ArticSun_Data.ArticSun_SerialIO();
                            break;

                    }
					if (foundDevice != null)
					{
						_vitalSignsDevices.Add(foundDevice);
					}
                }
				return foundDevice;
			}
		}

		public IVitalSignsDevice Get(VitalSignsDeviceType deviceType)
		{
			lock (_lockThis)
			{
				return _vitalSignsDevices.FirstOrDefault(d => d.DeviceType == deviceType);
			}
		}

		public IVitalSignsDevice Get(VitalSignsDeviceSlot deviceSlot)
		{
			lock (_lockThis)
			{
				// If several devices share a slot, the earliest added one is returned.
				return _vitalSignsDevices.FirstOrDefault(d => d.DeviceSlot == deviceSlot);
			}
		}

		public List<IVitalSignsDevice> GetAll()
		{
			lock (_lockThis)
			{
				List<IVitalSignsDevice> deviceList = new List<IVitalSignsDevice>();
				// Returns a new list so callers can iterate without holding the lock while other
				// threads add devices.
				deviceList.AddRange(_vitalSignsDevices);
				return deviceList;
			}
		}

		public IVitalSignsDevice GetVSdeviceUsingStratusPort(int serial_port)
		{
			lock (_lockThis)
			{
				// Port 3 gives the base name followed by "3", which must equal a device's ComPort
				// exactly.
				string comPort = StratusVS.StratusCM1_SerialPortBaseName + serial_port;
				return _vitalSignsDevices.FirstOrDefault(d => d.ComPort == comPort);
			}
		}


		#region Variable declarations
		private object _lockThis = new object();
		private List<IVitalSignsDevice> _vitalSignsDevices = new List<IVitalSignsDevice>();
		#endregion
	}
}
