using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Linq;

namespace ralvaTra.Signum.ViewModels.Helpers
{
	/// <summary>
	/// A serial port as offered in a port list: its system name and the text shown for it.
	/// </summary>
	public class SerialPortDescription
	{
		public string PortName { get; set; }
		public string PortDescription { get; set; }
	}

	public class SerialPortsCollection : ObservableCollection<SerialPortDescription>
	{
	}

	/// <summary>
	/// Keeps the list of this computer's serial ports (shown by name), followed by the additional
	/// ports a device brings (e.g. the amplifier bracket ports).
	/// </summary>
	public class SerialPortsHelper
	{
		private List<SerialPortDescription> _additionalPorts = new List<SerialPortDescription>();

		public SerialPortsCollection AvailableSerialPorts { get; } = new SerialPortsCollection();

		public void SetAdditionalPorts(IEnumerable<SerialPortDescription> additionalPorts)
		{
			_additionalPorts = additionalPorts?.ToList() ?? new List<SerialPortDescription>();
		}

		/// <summary>
		/// Rebuilds the list; returns false when the ports are the same as before.
		/// </summary>
		public bool UpdateSerialPortsList()
		{
			var ports = SerialPort.GetPortNames().Distinct().OrderBy(p => p)
				.Select(p => new SerialPortDescription { PortName = p, PortDescription = p })
				.Concat(_additionalPorts).ToList();

			if (ports.Select(p => p.PortName + "|" + p.PortDescription).SequenceEqual(AvailableSerialPorts.Select(p => p.PortName + "|" + p.PortDescription)))
				return false;

			AvailableSerialPorts.Clear();
			foreach (var port in ports)
				AvailableSerialPorts.Add(port);
			return true;
		}
	}
}
