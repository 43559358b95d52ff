/*
 * One alarm bit per condition, so several alarms OR together into one int.
 */
namespace FSoximeter_Data
{
    public enum FSoximeterAlarm
    {
        LowCh1Alarm = 1<<0,
        HighCh1Alarm = 1<<1,
        LowCh2Alarm = 1<<2,
        HighCh2Alarm = 1<<3,
        DifferentialAlarm = 1<<4,
    }
}
