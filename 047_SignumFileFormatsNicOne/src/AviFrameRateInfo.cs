/// <summary>
/// Exposes the value Module1.AviFrameRate returns for a native wrapper pointer that starts null.
/// </summary>
public class AviFrameRateInfo
{
	private unsafe AviFileWrapper* m_aviFileWrapper;

	public unsafe AviFrameRateInfo()
	{
		m_aviFileWrapper = null;
	}

	public unsafe uint GetFrameRate()
	{
		return Module1.AviFrameRate(m_aviFileWrapper);
	}
}
