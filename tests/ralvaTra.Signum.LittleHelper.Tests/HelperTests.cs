/*
 * Checks FFParser's keyframe extraction from packet JSON and a serialize-and-encrypt round trip
 * through SerializeEncryptHelper.
 */
using ralvaTra.Signum.LittleHelper.Serialization;
using ralvaTra.Signum.LittleHelper.Video;
using Xunit;

namespace ralvaTra.Signum.LittleHelper.Tests
{
	public class HelperTests
	{
		[Fact]
		public void KeyframeTimesComeOnlyFromKeyPackets()
		{
			// Of the four packets, only those at 0.000 ("K_") and 2.5 ("K") come back. The "KD"
			// packet at 3.0 is left out even though its flags start with K.
			const string json = "{\"packets\":[{\"flags\":\"K_\",\"dts_time\":\"0.000\"},{\"flags\":\"__\",\"dts_time\":\"0.040\"},{\"flags\":\"K\",\"dts_time\":\"2.5\"},{\"flags\":\"KD\",\"dts_time\":\"3.0\"}]}";
			Assert.Equal(new[] { 0.0, 2.5 }, FFParser.ConvertPacketJsonToKeyframeTime(json));
		}

		[Fact]
		public void EncryptedInfoReadsBackOnlyWithTheSameKey()
		{
			var key = new byte[32];
			var buffer = new SerializeEncryptHelper(key).DataContractSerializeEncrypt("exam info");
			// A second helper built from the same key bytes reads the buffer back.
			Assert.Equal("exam info", new SerializeEncryptHelper(key).DataContractDeserializeDecrypt<string>(buffer));
			var otherKey = new byte[32];
			otherKey[0] = 1;
			// A key differing in a single byte must make deserialization throw, whatever the
			// exception type.
			Assert.ThrowsAny<System.Exception>(() => new SerializeEncryptHelper(otherKey).DataContractDeserializeDecrypt<string>(buffer));
		}
	}
}
