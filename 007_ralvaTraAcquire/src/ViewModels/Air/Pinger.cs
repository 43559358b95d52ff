using System.Net.NetworkInformation;

namespace ralvaTra.Acquire.ViewModels.Air
{
	/// <summary>
	/// A ping that keeps the address it was sent to, so the completion handler knows who answered.
	/// </summary>
	public class Pinger : Ping
	{
		public string EndpointAddress { get; set; }
	}
}
