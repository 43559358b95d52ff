/*
 * A transformation item that offers only two block sizes and keeps the transformation montage
 * read-only.
 */
using ralvaTra.Signum.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.ViewModels.Settings;
using Toolbox.Utils;

namespace ralvaTra.Signum.ViewModels.Transformations
{
    public class BSNViewModel : TransformationItem
    {
        public BSNViewModel(SignumStateManager state, PatientStateManager patientState)
            : base(state, patientState)
        {
        }

        public override ValueWithUnit[] BlockSizes
        {
            get
            {
                // There are two choices, 60 and 120 seconds, and the array is rebuilt on every
                // read.
                return new ValuesWithUnit(new double[] { 60, 120 }, "sec", 1, "BlockSizes", "BlockSize").Items;
            }
        }

        public override bool CanEditTransFormationMontage
        {
            get
            {
                // The montage cannot be edited for this transformation.
                return false;
            }
        }
    }
}
