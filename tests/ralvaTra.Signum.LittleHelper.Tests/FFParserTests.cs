using ralvaTra.Signum.LittleHelper.Video;
using Xunit;

namespace ralvaTra.Signum.LittleHelper.Tests
{
	public class FFParserTests
	{
		[Fact]
		public void MatroskaVideoStreamDurationComesFromItsTags()
		{
			// Matroska streams carry no "duration" key, only a DURATION tag.
			const string json = "{\"streams\":[{\"codec_type\":\"video\",\"codec_name\":\"h264\",\"tags\":{\"DURATION\":\"00:01:02.500000000\"}}]}";
			Assert.Equal(62.5, FFParser.ConvertStreamJsonToDuration(json), 6);
		}
	}
}
