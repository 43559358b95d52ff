/*
 * Analog channel view model whose reference is fixed: ReferenceName always reads "Gnd" and
 * assigning it throws.
 */
namespace ralvaTra.Signum.Amplifier.Trackit.ViewModels
{
    public class SetupAnalogChannelViewModel : SetupChannelViewModel
    {
        public override string ReferenceName
        {
            get { return "Gnd"; }
            set { throw new System.NotSupportedException(); }
        }
    }
}
