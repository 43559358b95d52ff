/*
 * Exposes the shared resource key for the default control style.
 */
using System.Windows;

namespace ralvaTra.Patient.CommonUI
{
	public class Controls 
	{
		public static ComponentResourceKey DefaultControlStyleKey => new ComponentResourceKey(typeof(Controls), "DefaultControlStyle");
	}
}
