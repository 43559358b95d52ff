/*
 * Supplies FTDIConnection with the description text "Trackit" and an opening rate of 115200 baud;
 * R40FTDIConnection overrides both.
 */
namespace TrackIt
{
    public class TrackitFTDIConnection : FTDIConnection
    {
        protected override string _DeviceDescriptionContainsText
        {
            get
            {
                return "Trackit";
            }
        }

        protected override uint _OpeningBaudRate
        {
            get
            {
                return 115200;
            }
        }
    }
}
