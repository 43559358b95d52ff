/*
 * Checks that the command line built for starting an acquisition from a thumbnail carries the exam
 * id, the remote-control endpoint and the tile instance id. It does so by parsing that command
 * line back the way the launched program reads its arguments.
 */
using System;
using System.Linq;
using ralvaTra.Monitoring.TeamMonitor.ViewModels.Thumbnails;
using ralvaTra.Patient.Data;
using Xunit;

namespace TeamMonitor.Tests
{
    public class RoutineCommandLineTests
    {
        /// <summary>
        /// The command line is split on single spaces, and each piece is lower-cased only for the
        /// prefix match. SingleOrDefault gives null when no piece matches and throws when two do.
        /// </summary>
        static string _Argument(string arguments, string prefix)
        {
            // As the Acquire Routine (051 App) reads its command line: one argument per prefix.
            return arguments.Split(' ').Where(a => a.ToLower().StartsWith(prefix)).Select(a => a.Substring(prefix.Length)).SingleOrDefault();
        }

        [Fact]
        public void ArgumentsForAnExam_CarryExamRemoteControlEndpointAndTileId()
        {
            var examId = Guid.NewGuid();
            var instanceId = Guid.NewGuid();
            var connection = new Connection { Host = "127.0.0.1", Port = 7100, ConnectionScheme = Scheme.NetTcp };

            var arguments = ThumbnailViewModel.GetAcquireArguments(connection, examId, instanceId);

            Assert.Equal(examId, Guid.Parse(_Argument(arguments, "/r")));
            Assert.Equal("net.tcp://127.0.0.1:7100/RemoteClient2", _Argument(arguments, "/m"));
            Assert.Equal(instanceId, Guid.Parse(_Argument(arguments, "/cm")));
        }
    }
}
