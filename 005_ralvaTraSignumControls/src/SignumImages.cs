/*
 * Exposes static ComponentResourceKey properties tied to the SignumImages type, so XAML and code
 * can look up images, icons and cursors defined in resource dictionaries. Each getter builds a
 * fresh key from that type and a string id. Nothing is cached and there is no other state.
 */
using System.Windows;
using ralvaTra.Patient.CommonUI;

namespace ralvaTra.Signum.Controls
{
	/// <summary>
	/// This class provides a number of dynamically configurable component resources.
	/// </summary>
	public class SignumImages
	{
		#region Keys

		public static ComponentResourceKey PauseVideo32ImageKey
		{
			// A new key is built on every read. ComponentResourceKey compares by type and id, so
			// separate instances still find the same resource.
			get { return new ComponentResourceKey(typeof(SignumImages), "PauseVideo32Image"); }
		}

		public static ComponentResourceKey PlayVideo32ImageKey
		{
			get { return new ComponentResourceKey(typeof(SignumImages), "PlayVideo32Image"); }
		}

		public static ComponentResourceKey HalfwavePanelImageKey
		{
			get { return new ComponentResourceKey(typeof(SignumImages), "HalfwavePanelImage"); }
		}

		public static ComponentResourceKey LeftResizeCursorKey
		{
			get { return new ComponentResourceKey(typeof(SignumImages), "LeftResizeCursor"); }
		}

		public static ComponentResourceKey RightResizeCursorKey
		{
			get { return new ComponentResourceKey(typeof(SignumImages), "RightResizeCursor"); }
		}

		public static ComponentResourceKey AnnotationIconKey
		{
			get { return new ComponentResourceKey(typeof(SignumImages), "AnnotationIcon"); }
		}

		public static ComponentResourceKey AnnotationIconHotKey
		{
			get { return new ComponentResourceKey(typeof(SignumImages), "AnnotationIconHot"); }
		}

		public static ComponentResourceKey MICIconKey
		{
			get { return new ComponentResourceKey(typeof(SignumImages), "MICIcon"); }
		}

		public static ComponentResourceKey MICIconHotKey
		{
			get { return new ComponentResourceKey(typeof(SignumImages), "MICIconHot"); }
		}

		public static ComponentResourceKey Hourglass512ImageKey
		{
			get { return new ComponentResourceKey(typeof(SignumImages), "Hourglass512Image"); }
		}

		public static ComponentResourceKey SwitchContextIconKey
		{
			// The id differs from the property name: both switch-context keys point at the
			// HotRefresh image resources.
			get { return new ComponentResourceKey(typeof(SignumImages), "HotRefresh24Image"); }
		}

		public static ComponentResourceKey SwitchContextIconHotKey
		{
			get { return new ComponentResourceKey(typeof(SignumImages), "HotRefreshHot24Image"); }
		}

		public static ComponentResourceKey ImpedanceIconKey
		{
			get { return new ComponentResourceKey(typeof(SignumImages), "ImpedanceIcon"); }
		}

		public static ComponentResourceKey ImpedanceIconHotKey
		{
			get { return new ComponentResourceKey(typeof(SignumImages), "ImpedanceIconHot"); }
		}

		public static ComponentResourceKey WindowCursorKey
		{
			get { return new ComponentResourceKey(typeof(SignumImages), "WindowCursor"); }
		}
		#endregion
	}
}
