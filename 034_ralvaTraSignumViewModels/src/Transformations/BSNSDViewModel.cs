/*
 * A transformation item that offers four block sizes and keeps the transformation montage
 * read-only.
 */
using ralvaTra.Signum.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.ViewModels.Settings;
using Toolbox.Utils;

namespace ralvaTra.Signum.ViewModels.Transformations
{
    public class BSNSDViewModel : TransformationItem
    {
        public BSNSDViewModel(SignumStateManager state, PatientStateManager patientState)
            : base(state, patientState)
        {
        }
        public override ValueWithUnit[] BlockSizes
        {
            get
            {
                // A new array is built on each read: 16, 32, 64 and 128 seconds, each double the
                // one before.
                return new ValuesWithUnit(new double[] { 16, 32, 64, 128 }, "sec", 1, "BlockSizes", "BlockSize").Items;
            }
        }

        public override bool CanEditTransFormationMontage
        {
            get
            {
                // The fixed false means the montage of this transformation can never be edited
                // through this item.
                return false;
            }
        }
    }
}
