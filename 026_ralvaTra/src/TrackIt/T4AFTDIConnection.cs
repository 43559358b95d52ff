/*
 * Repeats the "Lifelines" text and keeps the inherited 230400 baud opening rate.
 */
namespace TrackIt
{
    public class T4AFTDIConnection : T4FTDIConnection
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
