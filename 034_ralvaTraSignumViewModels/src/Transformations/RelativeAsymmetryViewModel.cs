/*
 * A power spectrum variant that draws with the asymmetry colour palette and, like brain symmetry,
 * needs a non-zero, even number of montage traces before it can be applied or saved.
 */
using System;
using System.Windows.Media.Imaging;
using ralvaTra.Signum.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.ViewModels.ColorMap;
using ralvaTra.Signum.ViewModels.Settings;

namespace ralvaTra.Signum.ViewModels.Transformations
{
    public class RelativeAsymmetryViewModel : PowerSpectrumViewModel
    {
        public RelativeAsymmetryViewModel(SignumStateManager state, PatientStateManager patientState)
            : base(state, patientState)
        {
        }

        public override BitmapPalette BitmapPalette
        {
            get
            {
                try
                {
                    // The palette is read from an embedded resource on every get.
                    return new BitmapPalette(ColormapFile.GetFromResource("ColorMap.Asymmetry.txt").ColorPalette);
                }
                catch (Exception e)
                {
                    // When loading fails, the error is stored on the state and a null palette is
                    // returned instead of throwing.
                    State.Error = e;
                    return null;
                }
            }
        }

        protected override bool _CanSaveToCache()
        {
            if (!base._CanSaveToCache())
                return false;

            // Saving needs both the base checks and the even trace count.
            return _CanApplyToCache();
        }

        protected override bool _CanApplyToCache()
        {
            try
            {
                // For example, 6 traces pass, while 5 traces or 0 traces fail.
                if(MontageViewModel.SelectedMontage.Traces.Count > 0 && MontageViewModel.SelectedMontage.Traces.Count % 2 ==0)
                    return true;
            }
            catch (Exception ex)
            {
                // An exception, such as one from a missing montage, is logged and treated as not
                // applicable.
                _Logger.Error(ex);
            }
            return false;
        }
    }
}
