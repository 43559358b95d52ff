/*
 * Outcome of comparing amplifier serial numbers, where zero means no mismatch.
 */
namespace TelviTra
{
	public enum CompareSerial
	{
		NoError = 0,
		NumberOfAmplifiers = 1,
		SerialNumberMisMatch = 2
	}
}
