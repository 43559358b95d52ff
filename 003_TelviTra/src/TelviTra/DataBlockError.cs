/*
 * Reason a data block is faulty, where zero means none.
 */
namespace TelviTra
{
	public enum DataBlockError
	{
		None = 0,
		NumberOfSamples = 1,
		SampleCounter = 2
	}
}
