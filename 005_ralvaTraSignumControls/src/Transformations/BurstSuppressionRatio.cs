/*
 * Runs a trend display whose unit label and maximum value are taken from the XML parameters of the
 * chosen transformation. Both _SetSignalUnit and a change of the Overview property deserialize
 * those parameters into BurstSuppressionParameters and inspect CalculateFlags. The last matching
 * bit among 1, 2, 4, 8 and 16 decides the unit text and the value written to Overview.MaxValue.
 * The resulting _signalUnitText is then passed to the item or shown by the label header.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;

using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;
using CommonControls = ralvaTra.Signum.Controls.CommonControls;

using System.Xml.Serialization;
using log4net;
using Toolbox.Utils;
using ralvaTra.Signum.Data.TransformationParams;

namespace ralvaTra.Signum.Controls.Transformations
{
    public class BurstSuppressionRatio : GeneralTrend
    {
        /* Fields */
		private BurstSuppressionParameters _parameters;

		/* Functions */
		static BurstSuppressionRatio()
        {

            DefaultStyleKeyProperty.OverrideMetadata(typeof(BurstSuppressionRatio),
                new FrameworkPropertyMetadata(typeof(BurstSuppressionRatio)));
        }

        public BurstSuppressionRatio()
		{
			double[] array = new double[] {5, 10, 30, 50, 100 };
			MaxAmplitudes = new ValuesWithUnit(array, "%", 0, "Ratios", "Ratio");
			MaxAmplitudes.Select(100);
			array = new double[] {0, 5, 10, 30, 50};
			MinAmplitudes = new ValuesWithUnit(array, "%", 0, "Ratios", "Ratio");
			MinAmplitudes.Select(0);
		}

        protected override void _SetSignalUnit(TransformationItem item)
        { 
            // The unit is reset to percent before parsing, so flags that match none of the checked
            // bits still report percent.
            _signalUnitText = "%";
			if (item != null) {
				_SetUnitAndMaxValue(item.SelectedTransformation);
				item.SignalUnit = _signalUnitText; 
			}
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        protected override void text_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) 
        {
            try {
                // Only an Overview change re-reads the parameters. Any exception, including a
                // failed deserialization or a failure in the base handler, is stored in
                // State.Error instead of propagating.
                if (e.Property == TransformationDisplay.OverviewProperty) {
                    if (this.Overview == null) return;
                    Transformation transformation = Overview.Transformation;
                    _SetUnitAndMaxValue(transformation);
                }
                base.OnPropertyChanged(e);
            } catch (Exception ex) {
                State.Error = ex;
            }
        }

		private void _SetUnitAndMaxValue(Transformation trans) {

            // get the method params to know what we should display
			XmlSerializer serializer = new XmlSerializer(typeof(BurstSuppressionParameters));
			using (StringReader reader = new StringReader(trans.Parameters)) {
				_parameters = (BurstSuppressionParameters)serializer.Deserialize(reader);
			}

			// Later checks overwrite earlier ones. For example, CalculateFlags 6 (bits 2 and 4)
			// ends as bpm with a maximum of 10.
			double scale = double.NaN;
			if ((_parameters.CalculateFlags & 1) == 1) {
				scale = 100;
				_signalUnitText = "%";
			}
			if ((_parameters.CalculateFlags & 2) == 2) {
				scale = 100;
				_signalUnitText = "sec";
			}
			if ((_parameters.CalculateFlags & 4) == 4) {
				scale = 10;
				_signalUnitText = "bpm";
			}
			if ((_parameters.CalculateFlags & 8) == 8) {
				_signalUnitText = "";
				scale = 2;
			}
			if ((_parameters.CalculateFlags & 16) == 16) {
				_signalUnitText = "";
				scale = 500;
			}
			// NaN means no known bit was set, and in that case the current maximum is left
			// unchanged.
			if (this.Overview != null && !double.IsNaN(scale)) {
				this.Overview.MaxValue = scale;
			}
		}
	} /* BurstSuppressionRatio */
} /* ralvaTra.Signum.Controls.Transformations */
