/*
 * A general trend whose maximum amplitude is stored in the overview as a base-10 exponent but
 * selected and shown as the rounded power of ten. Assigning Overview copies its filters, block
 * size, transformation, amplitudes and montage into the view model's selections. Both SetMaxValue
 * and the MaxAmplitude setter write the overview's MaxValue in the same exponent form.
 */
using System;
using System.Linq;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;
using Toolbox.Utils;

namespace ralvaTra.Signum.ViewModels.Transformations
{
    public class aFENVEZAViewModel : GeneralTrendViewModel
    {
        public aFENVEZAViewModel(SignumStateManager state, PatientStateManager patientState) : base(state, patientState)
        {
        }

        public override ralvaTra.Signum.Data.Overview Overview
        {
            get 
            { 
                return _overview; 
            }
            set
            {
                try
                {
                    _overview = value;
                    // Fields are applied one by one, so a failure part way through leaves the
                    // earlier ones changed.
                    _HPFItems.Select(_overview.HighPass);
                    _LPFItems.Select(_overview.LowPass);
                    _blockSize = _overview.BlockSize;
                    _selectedTransformation = _overview.Transformation;
                    // The stored exponent becomes the displayed value; for example, a MaxValue of
                    // 2 selects 100, and 2.5 selects 316.
                    _MaxAmplitudes.Select(Math.Round(Math.Pow(10, _overview.MaxValue)));
                    // The minimum is selected as stored, with no exponent conversion.
                    _MinAmplitudes.Select(_overview.MinValue);
                    // The montage model works on a clone of the overview's montage.
                    MontageViewModel.SelectedMontage = _overview.Montage.Clone();
                    // The backing fields are set directly, so notifications are raised here by
                    // hand for the overview and both amplitudes.
                    _SendPropertyChanged("Overview");
                    _SendPropertyChanged("MaxAmplitude");
                    _SendPropertyChanged("MinAmplitude");
                }
                catch (Exception e)
                {
                    // Any failure, including a null value, is logged rather than rethrown.
                    _logger.Error(e);
                }

            }
        }

        /// <summary>
        /// Setter for max value
        /// </summary>
        /// <param name="value"></param>
        /// <returns>if min value is less than max value.</returns>
        public override bool SetMaxValue(double value)
        {
            // When the value is not above the displayed minimum, nothing changes and false is
            // returned.
            if (value > MinAmplitude.DisplayedValue)
            {
                try
                {
                    // The value is an exponent: passing 3 selects 1000 and stores 3 on the
                    // overview.
                    _MaxAmplitudes.Select(Math.Round(Math.Pow(10, value)));
                    _overview.MaxValue = value;
                    _SendPropertyChanged("Overview");
                    return true;
                }
                catch (Exception e)
                {
                    // A failure is recorded on the state, and false is returned.
                    State.Error = e;
                }
            }
            return false;
        }

        public override ValueWithUnit MaxAmplitude
        {
            get
            {
                // This returns the displayed (power of ten) value, not the stored exponent.
                return _MaxAmplitudes.SelectedValue;
            }
            set
            {
                try
                {
                    _MaxAmplitudes.Select(value.Value);
                    // This is the reverse of the conversion in the Overview setter: selecting 1000
                    // stores 3. Zero or negative values give a non-finite logarithm.
                    _overview.MaxValue = Math.Log10(value.Value);
                    _SendPropertyChanged("Overview");
                }
                catch (Exception e)
                {
                    State.Error = e;
                }
            }
        }
    }
}
