/*
 * Amplifier models stored as byte values; TELLERA64_32_G1 shares TELLERA_64's value, so the two
 * compare equal.
 */
using TelviTra;
using SelraLor.Packets;

namespace SelraLor
{
	public enum SDKAmplifiers : byte
	{
		M10,
		M48,
		StatX24,
		EE225,
		EE411,
		Morpheus,
		TELLERA_64,
		TELLERA64_32_G1 = TELLERA_64
	};
}
