/*
 * Aux channel view model with a fixed reference: ReferenceName always reads "Gnd" and assigning it
 * throws.
 */
namespace ralvaTra.Signum.Amplifier.Trackit.ViewModels
{
    public class SetupAuxChannelViewModel : SetupChannelViewModel
    {
        public override string ReferenceName
        {
            get { return "Gnd"; }
            set { throw new System.NotSupportedException(); }
        }
    }
}
