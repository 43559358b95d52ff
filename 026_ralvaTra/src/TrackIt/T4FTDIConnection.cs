/*
 * Repeats R40FTDIConnection's "Lifelines" text and inherits its 230400 baud opening rate.
 */
namespace TrackIt
{
    public class T4FTDIConnection : R40FTDIConnection
    {
        protected override string _DeviceDescriptionContainsText
        {
            get
            {
                return "Lifelines";
            }
        }
    }
}
