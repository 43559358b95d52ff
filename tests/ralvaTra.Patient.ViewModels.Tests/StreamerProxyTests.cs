using ralvaTra.Patient.Client.Logics;
using Xunit;

namespace ralvaTra.Patient.ViewModels.Tests
{
    public class StreamerProxyTests
    {
        /// <summary>
        /// Without a reachable exam data streamer the ping answers false (it does not throw).
        /// </summary>
        [Fact]
        public void PingWithoutAStreamerIsFalse()
        {
            Assert.False(new StreamerProxy().PingExamDataStreamer());
        }
    }
}
