/*
 * Builds fixed color palettes once, in the static constructor, and exposes them as arrays and
 * brushes for display code. Each palette is turned into an array of solid brushes. A lookup groups
 * the 24 LauraColors in runs of three and maps each run to one of the eight OverviewColors. The
 * arrays are shared and can be changed by callers.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace ralvaTra.Signum.ViewModels
{
	public static class SignumColors
	{
		static SignumColors()
		{
			LauraColors = new Color[] {
				Color.FromRgb(151, 40, 48)	,	Color.FromRgb(189, 73, 66)	,	Color.FromRgb(207, 109, 88),
				Color.FromRgb(60, 75, 153)	,	Color.FromRgb(71, 105, 170)	,	Color.FromRgb(113, 145, 190),
				Color.FromRgb(150, 55, 111)	,	Color.FromRgb(180, 101, 147),	Color.FromRgb(190, 133, 171),
				Color.FromRgb(69, 109, 105)	,	Color.FromRgb(99, 149, 143)	,	Color.FromRgb(127, 184, 170),
				Color.FromRgb(143, 95, 59)	,	Color.FromRgb(181, 126, 70)	,	Color.FromRgb(199, 155, 98),
				Color.FromRgb(78, 129, 81)	,	Color.FromRgb(117, 173, 111),	Color.FromRgb(129, 193, 117),
				Color.FromRgb(145, 125, 70)	,	Color.FromRgb(181, 162, 82)	,	Color.FromRgb(207, 186, 88),
				Color.FromRgb(113, 69, 125)	,	Color.FromRgb(136, 106, 153)	,	Color.FromRgb(164, 130, 185)
			};

			GardarColors = new Color[] {
				Color.FromRgb(0, 0, 0)		,	Color.FromRgb(123, 125, 123)	,	Color.FromRgb(0, 0, 127),
				Color.FromRgb(0, 0, 255)	,	Color.FromRgb(255, 0, 0)		,	Color.FromRgb(255, 125, 0),
				Color.FromRgb(0, 125, 0)	,	Color.FromRgb(127, 0, 0 )		,	Color.FromRgb(123, 0, 123),
				Color.FromRgb(123, 125, 0)	,	Color.FromRgb(255, 0, 255)
			};


			OverviewColors = new Color[] {
				Color.FromRgb(234, 0, 0)  ,	Color.FromRgb(0, 0, 255),	Color.FromRgb(255, 0, 255),
				Color.FromRgb(0, 179, 179),	Color.FromRgb(255, 125,  0),	Color.FromRgb(0, 201, 0),
				Color.FromRgb(255, 243,  0),	Color.FromRgb(120,  0, 255)
			};

			TraceBrushes = GardarColors.Select(c => new SolidColorBrush(c)).ToArray();

			EventBrushes = LauraColors.Select(c => new SolidColorBrush(c)).ToArray();
			// The red brush comes first, so EventBrushes[i + 1] holds LauraColors[i].
			EventBrushes = new SolidColorBrush[] { new SolidColorBrush(Color.FromRgb(234, 0, 0)) }.Union(EventBrushes).ToArray();

			OverviewBrushes = OverviewColors.Select(c => new SolidColorBrush(c)).ToArray();
			// Index i maps to OverviewColors[i / 3]. For example, index 4 (71,105,170) gives 4 / 3
			// = 1, which is (0,0,255). OverviewColors needs at least one entry per three
			// LauraColors. ToDictionary throws on a repeated key, so a duplicate LauraColors entry
			// would make this static constructor fail.
			OverviewColorLookup = LauraColors.Select((c, i) => new { Key = c, Value = OverviewColors[i / 3] }).ToDictionary((v) => v.Key, (v) => v.Value);
		}

		public static SolidColorBrush[] TraceBrushes { get; private set; }
		public static SolidColorBrush[] EventBrushes { get; private set; }
		public static SolidColorBrush[] OverviewBrushes { get; private set; }

		/// <summary>
		/// Keys are LauraColors values, and each value is the overview color of that key's group of
		/// three.
		/// </summary>
		public static Dictionary<Color, Color> OverviewColorLookup { get; private set; }

		public static Color[] LauraColors { get; private set; }
		public static Color[] GardarColors { get; private set; }
		public static Color[] OverviewColors { get; private set; }
		public static Color[] Colors { get; private set; }
	}
}
