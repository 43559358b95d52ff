/*
 * Supplies FTDIConnection with the photic stimulator's values: the description text "Photic
 * Stimulator PS1" and an opening rate of 9600 baud.
 */
namespace TrackIt
{
    public class PhoticFTDIConnection : FTDIConnection
    {
        protected override string _DeviceDescriptionContainsText
        {
            get
            {
                return "Photic Stimulator PS1";
            }
        }

        protected override uint _OpeningBaudRate
        {
            get
            {
                return 9600;
            }
        }
    }
}
