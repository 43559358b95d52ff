/*
 * View model for a power spectrum transformation that adds two selectable value lists to the base
 * transformation item: a maximum power in µV^2 and a frequency resolution in Hz. The maximum power
 * lives in the overview's extra parameters. Assigning an overview either restores a stored maximum
 * power or seeds the parameter from the current selection. The frequency resolution is copied into
 * the transformation only when cached parameters are set, and is read back from it on revert.
 * Setters and the palette getter put exceptions into State.Error instead of letting them
 * propagate.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using Toolbox.Utils;

namespace ralvaTra.Signum.ViewModels.Transformations
{
    public class PowerSpectrumViewModel : TransformationItem
    {
        private readonly ValuesWithUnit _MaximumPower;
        private readonly ValuesWithUnit _FrequencyResolution;
        
        public PowerSpectrumViewModel(SignumStateManager state, Patient.ViewModels.PatientStateManager patientState) : base(state, patientState)
        {
            double[] vals = { 5 , 10 , 30 , 60 , 120 , 500 , 1000, 10000};
            _MaximumPower = new ValuesWithUnit(vals, "µV^2", 0, "MaximumPowers", "MaximumPower");
            _FrequencyResolution = new ValuesWithUnit(new double[] { 0.25, 0.5, 1, 2 }, "Hz", 2, "FrequencyResolutions", "FrequencyResolution");
            // These are only initial selections; the overview setter replaces the maximum power
            // whenever the assigned overview already stores one.
            _FrequencyResolution.Select(1);
            _MaximumPower.Select(60);
        }

        public override Data.Overview Overview
        {
            get { return base.Overview; }
            set
            {
                try
                {
                    base.Overview = value;

                    // base.Overview is assigned first, so _overview here refers to the newly
                    // assigned overview.
                    if (_overview.ExtraParameters.ContainsKey("MaximumPower"))
                    {
                        _MaximumPower.Select(_overview.ExtraParameters["MaximumPower"]);
                    }
                    else
                    {
                        // With no stored value, the current selection is written in, so the
                        // overview always carries a maximum power after assignment.
                        _overview.ExtraParameters["MaximumPower"] = _MaximumPower.SelectedValue.Value;
                    }


                    _SendPropertyChanged("Overview");
                }
                catch (Exception e)
                {
                    State.Error = e;
                }
            }
        }

        public ValueWithUnit[] FrequencyResolutions
        {
            get { return _FrequencyResolution.Items; }
        }

        public ValueWithUnit FrequencyResolution
        {
            get { return _FrequencyResolution.SelectedValue; }
            set
            {
                try
                {
                    _FrequencyResolution.Select(value.Value);
                    // Only a resolution change marks the spectrum for regeneration; a maximum
                    // power change just updates the stored parameter.
                    _needToRegenerate = true;
                    _SendPropertyChanged("FrequencyResolution");
                }
                catch (Exception e)
                {
                    State.Error = e;
                }
            }
        }

        public ValueWithUnit[] MaximumPowers
        {
            get { return _MaximumPower.Items; }
        }

        public ValueWithUnit MaximumPower
        {
            get { return _MaximumPower.SelectedValue; }
            set
            {
                try
                {
                    _MaximumPower.Select(value.Value);
                    _overview.ExtraParameters["MaximumPower"] = value.Value;
                    _SendPropertyChanged("MaximumPower");
                }
                catch (Exception e)
                {
                    State.Error = e;
                }
            }
        }


        public virtual BitmapPalette BitmapPalette
        {
            get
            {
                try
                {
                    // The Jet colormap resource is read and a new palette is built on every
                    // access; on failure the error is recorded and null is returned.
                    return new BitmapPalette(ColorMap.ColormapFile.GetFromResource("ColorMap.Jet.txt").ColorPalette);
                }
                catch (Exception e)
                {
                    State.Error = e;
                    return null;
                }
            }
        }

        protected override void _SetCachedParameters()
        {
            base._SetCachedParameters();
            
            
            _selectedTransformation.FrequencyResolution = FrequencyResolution.Value;
            _overview.Transformation.FrequencyResolution = _selectedTransformation.FrequencyResolution;
        }

        protected override void _ExecuteRevertFromCache()
        {
            base._ExecuteRevertFromCache();
            // The base revert runs first, then the selection is re-synced from the overview's
            // transformation and announced so that bindings refresh.
            _FrequencyResolution.Select(_overview.Transformation.FrequencyResolution);
            _SendPropertyChanged("FrequencyResolution");
        }

        public override ValueWithUnit[] BlockSizes
        {
            get
            {
                // A new list of block sizes from 4 to 128 seconds is built on each read.
                return new ValuesWithUnit(new double[] { 4, 8, 16, 32, 64, 128 }, "sec", 1, "BlockSizes", "BlockSize").Items;
            }
        }


        /// <summary>
        /// A single shared list holding one empty string; every call returns this same instance.
        /// </summary>
        readonly List<string> _latestValues = new List<string>(new[] { "" });
        
        public override List<string> GetAllLatest()
        {
            return _latestValues;
        }

        public override string GetCurrentNumericalValue(DateTime position)
        {
            // No value is reported for any position.
            return "";
        }
    }
}
