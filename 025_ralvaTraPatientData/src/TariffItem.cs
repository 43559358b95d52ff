/*
 * Plain holder for one tariff entry: a description, channel and hour limits, and a cost in units.
 */
namespace ralvaTra.Patient.Data
{
    public class TariffItem
    {
        public string Description{get;set;}
        public int MaxChannels { get; set; }
        public int MaxHrs { get; set; }
        public int CostUnits { get; set; }
    }
}
