/*
 * The base transformation item for general trends; it offers the widest range of block sizes,
 * which subclasses narrow or widen.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels.Settings;
using Toolbox.Utils;

namespace ralvaTra.Signum.ViewModels.Transformations
{
    /// <summary>
    /// Transformation items for general trends.
    /// </summary>
     public class GeneralTrendViewModel : TransformationItem
     {
         public GeneralTrendViewModel(SignumStateManager state, PatientStateManager patientState)
             : base(state, patientState)
         {
         }

         public override ValueWithUnit[] BlockSizes
         {
             get 
             {
                 // There are eleven choices from 0.1 to 128 seconds, doubling from 1 second
                 // upward.
                 return new ValuesWithUnit(new double[] { 0.1, 0.3, 0.5, 1, 2, 4, 8, 16, 32, 64, 128 }, "sec", 1, "BlockSizes", "BlockSize").Items;
             }
         }
     }
}
