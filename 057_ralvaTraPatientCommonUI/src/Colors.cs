/*
 * Supplies the main background colour key, typed on the Color struct.
 */
using System.Windows;
using System.Windows.Media;

namespace ralvaTra.Patient.CommonUI
{
	public class Colors
	{
		public static ComponentResourceKey MainBackgroundColorKey => new ComponentResourceKey(typeof(Color), "MainBackgroundColor");
	}
}
