using ralvaTra.Signum.Data;
using ralvaTra.Patient.ViewModels;
using Toolbox.Utils;

namespace ralvaTra.Signum.ViewModels.Transformations
{
    /// <summary>
    /// Option to not allow amplitutde transformation, even though is has the <see cref="GeneralTrendViewModel"/> base.
    /// </summary>
    internal class PanTompkinsTrendViewModel :GeneralTrendViewModel
	{
        public PanTompkinsTrendViewModel(SignumStateManager state, PatientStateManager patientState) : base(state, patientState)
        {
        }

        /// <summary>
        /// Always false, so the AC transformation inherited from GeneralTrendViewModel is turned
        /// off for this trend.
        /// </summary>
        protected override bool _GetACTransformation()
        {
            return false;
        }
    }
}
