/*
 * Supplies FTDIConnection with the description text "Lifelines" and an opening rate of 230400
 * baud, which T4FTDIConnection and T4AFTDIConnection inherit.
 */
namespace TrackIt
{
    public class R40FTDIConnection : TrackitFTDIConnection
    {
        protected override string _DeviceDescriptionContainsText
        {
            get
            {
                return "Lifelines";
            }
        }

        protected override uint _OpeningBaudRate
        {
            get
            {
                return 230400;
            }
        }
    }
}
