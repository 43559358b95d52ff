/*
 * Sets up a trend display that takes drawing, templates and labels from GeneralTrend and only sets
 * its scales and background. The static constructor assigns the type identifier and the default
 * style key. Each instance offers amplitude choices in µV and uses a white background.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Toolbox.Utils;

using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;
using log4net;
using System.Windows.Threading;
using ralvaTra.Signum.Controls.CommonControls;

namespace ralvaTra.Signum.Controls.Transformations
{
	using Brushes = System.Windows.Media.Brushes;
    public class MedianAmplitude : GeneralTrend
	{
        /* Fields */
		/// <summary>
		/// Unique id for the GUI library. Used for assigning different Synchronizers for each type of TransformationDisplay
		/// </summary>
		public static Guid UniqueTypeId;

		static MedianAmplitude()
		{
			UniqueTypeId = new Guid("F1055708-D257-4EA9-B3FD-A30DBB869E72");
			DefaultStyleKeyProperty.OverrideMetadata(typeof(MedianAmplitude), 
			new FrameworkPropertyMetadata(typeof(MedianAmplitude)));
            _ = new double[] { 10, 30, 50, 100, 200, 300, 400, 500, 1000 };
        }

		public MedianAmplitude()
        {
			// The upper scale offers 10 to 1000 µV with 100 preselected, and the lower scale
			// starts at 0 with 0 preselected, so a new display opens on the 0 to 100 µV range.
			double[] array = new double[] { 10, 30, 50, 100, 200, 300, 400, 500, 1000 };
			MaxAmplitudes = new ValuesWithUnit(array, "µV", 0, "MaxAmplitudes", "MaxAmplitude");
			MaxAmplitudes.Select(100);
			array = new double[] { 0, 10, 30, 50, 100, 200, 300, 400, 500 };
			MinAmplitudes = new ValuesWithUnit(array, "µV", 0, "MinAmplitudes", "MinAmplitude");
			MinAmplitudes.Select(0);
			this.Background = Brushes.White;
        }
		public override void OnApplyTemplate()
		{
            base.OnApplyTemplate();
        }
    }
}
