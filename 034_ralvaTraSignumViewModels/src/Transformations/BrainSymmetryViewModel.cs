/*
 * A general trend that offers block sizes from 1 to 128 seconds and can only be applied or saved
 * when the selected montage holds a non-zero, even number of traces.
 */
using System;
using ralvaTra.Signum.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.ViewModels.Settings;
using Toolbox.Utils;

namespace ralvaTra.Signum.ViewModels.Transformations
{
    public class BrainSymmetryViewModel : GeneralTrendViewModel
    {
        public BrainSymmetryViewModel(SignumStateManager state, PatientStateManager patientState)
            : base(state, patientState)
        {
        }
        public override ValueWithUnit[] BlockSizes
        {
            get
            {
                return new ValuesWithUnit(new double[] {1, 2, 4, 8, 16, 32, 64, 128}, "sec", 1, "BlockSizes", "BlockSize").Items;
            }
        }

        /// <summary>
        /// Saving needs both the base checks and the trace-count rule below.
        /// </summary>
        protected override bool _CanSaveToCache()
        {
            if (!base._CanSaveToCache())
                return false;

            return _CanApplyToCache();
        }

        protected override bool _CanApplyToCache()
        {
            try
            {
                // For example, 4 traces pass, while 3 traces or 0 traces fail.
                if (MontageViewModel.SelectedMontage.Traces.Count > 0 && MontageViewModel.SelectedMontage.Traces.Count % 2 == 0)
                    return true;
            }
            catch (Exception ex)
            {
                // A missing montage or trace list throws here, and the error is logged and treated
                // as not applicable.
                _Logger.Error(ex);
            }
            return false;
        }
    }
}
