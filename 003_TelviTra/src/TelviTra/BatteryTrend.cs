/*
 * Direction of battery charge change, where zero means unknown.
 */
namespace TelviTra
{
	public enum BatteryTrend
	{
		Unknown = 0,
		Steady = 1,
		Up = 2,
		Down = 3
	}
}
