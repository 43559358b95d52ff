/*
 * Renders a signed spectrum as a two-sided intensity map and labels the montage channels in two
 * colours. _GetIntensity scales each sample to a value in [-1, 1] that keeps the sample's sign.
 * _GetSpectrumIntensity then folds that value into one byte: non-negative values go to 0–127 and
 * negative ones to 128–255, so a single palette can show both directions. _DrawLabelHeader writes
 * the montage name, the unit text and the trace names, and colours the first half of the traces
 * dark red and the rest dark blue once the label has been laid out.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
namespace ralvaTra.Signum.Controls.Transformations
{
    public class RelativeAsymmetry : Signum.Controls.Transformations.PowerSpectrum
    {
        /// <summary>
        /// Points the default style key at this type, so WPF looks up a RelativeAsymmetry style
        /// rather than the base class's style.
        /// </summary>
        static RelativeAsymmetry()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(RelativeAsymmetry), new FrameworkPropertyMetadata(typeof(RelativeAsymmetry)));
        }

        /// <summary>
        /// Stays false until the coloured channel list has been built once; while it is false,
        /// every header redraw is forced.
        /// </summary>
        private bool _hasDrawnChannels;

        /// <summary>
        /// Example: v = 0 gives 127, v = 1 gives 0, v = -0.5 gives 0.5*127+128 = 191.5, cast to
        /// 191, and v = -1 gives 255.
        /// </summary>
        protected override byte _GetSpectrumIntensity(float sampleValue, Data.Overview.DisplayScalingMode scalingMode, double maximumPower)
        {
            double v = _GetIntensity(sampleValue, scalingMode, maximumPower);
            if (v >= 0)
                return (byte)((1 - v) * 127);
            // The clamp keeps the negative branch at or below 255 before the byte cast.
            v = Math.Min(1, Math.Abs(v));
            return (byte) (v*127 + 127 + 1);
        }

        /// <summary>
        /// Scales the magnitude by the chosen mode, caps it at 1, then reapplies the original sign,
        /// so the result lies in [-1, 1]. A zero sample yields 0, and a mode not listed leaves the
        /// result at 0.
        /// </summary>
        protected override double _GetIntensity(float sampleValue, Data.Overview.DisplayScalingMode scalingMode, double maximumPower)
        {
            var sign = Math.Sign(sampleValue);

            sampleValue = Math.Abs(sampleValue);

            double result = 0;
            switch (scalingMode)
            {
                case Data.Overview.DisplayScalingMode.Linear:
                    result = Math.Min(1, sampleValue/maximumPower);
                    break;
                case Data.Overview.DisplayScalingMode.Sqrt:
                    result = Math.Min(1, Math.Sqrt(sampleValue)/Math.Sqrt(maximumPower));
                    break;
                case Data.Overview.DisplayScalingMode.Db:
                    result = Math.Min(1, Math.Log10(sampleValue+1)/Math.Log10(maximumPower + 1));
                    break;
            }

            return sign*result;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }


        protected override void _DrawLabelHeader(bool force)
        {
            if (_textBlock == null || Overview == null || Overview.Montage == null)
                return;
            if (!_hasDrawnChannels)
                force = true;
            if (!force && this.Overview.Montage.Equals(_lastOverviewMontage))
                return;

         
                _lastOverviewMontage = this.Overview.Montage;
                _textBlock.Text = this.Overview.Montage.Name;
                if (_signalUnitTextBlock != null)
                    _signalUnitTextBlock.Text = _signalUnitText;
                if (_channelsLabel == null)
                    return;
                _channelsLabel.Text = "";
                foreach (var montageTrace in this.Overview.Montage.Traces)
                {
                    _channelsLabel.Text += montageTrace.Name + "\n";
                }
                // Until the label has a laid-out height, only the plain text is set and
                // _hasDrawnChannels stays false, so the next call redraws. Count/2 uses integer
                // division: with 5 traces, indices 0 and 1 are red and 2 to 4 are blue.
                if (_channelsLabel.ActualHeight > 0)
                {
                    _channelsLabel.Inlines.Clear();
                    for (int i = 0; i < this.Overview.Montage.Traces.Count; i++)
                    {
                        if (i < this.Overview.Montage.Traces.Count/2)
                        {
                            _channelsLabel.Inlines.Add(new Run(this.Overview.Montage.Traces[i].Name+"\n")
                            {
                                Foreground = new SolidColorBrush(Colors.DarkRed)
                            });    
                        }
                        else
                        {
                            _channelsLabel.Inlines.Add(new Run(this.Overview.Montage.Traces[i].Name + "\n")
                            {
                                Foreground = new SolidColorBrush(Colors.DarkBlue)
                            });
                        }
                        
                    }
                    _hasDrawnChannels = true;
                }
            
        }
    }
}
