using System;
using System.Collections.Generic;
using ralvaTra.Signum.Data;
using Toolbox.Utils;
using Xunit;

namespace ralvaTra.Signum.Server.Tests
{
    public class ReaderEventTests
    {
        private class RecordingReader : ralvaTra.Signum.Server.Reader.Reader
        {
            public readonly List<EventMarker> Events = new List<EventMarker>();
            private class State : SessionStateBase { public State() : base(null) { } }
            public RecordingReader() : base(Guid.NewGuid()) { }
            // No patient service here: a plain session state
            protected override SessionStateBase _GetSessionState() => new State();
            /// <summary>
            /// The reader allows modification, which setting an event counts as.
            /// </summary>
            public override bool CanModify() => true;
            /// <summary>
            /// The marker is captured instead of being written, so the test can read back what
            /// arrived.
            /// </summary>
            protected override void _WriteEvent(EventMarker marker) => Events.Add(marker);
        }

        /// <summary>
        /// An event a client sets goes through _WriteEvent, which a recording reader (006) overrides.
        /// </summary>
        [Fact]
        public void EventSetByTheClientGoesThroughWriteEvent()
        {
            var reader = new RecordingReader();
            var marker = new EventMarker(new DateTime(2026, 1, 2, 3, 4, 5), TimeSpan.FromSeconds(1), Guid.NewGuid(), "eyes closed");

            // The marker arrives the way a client sends it: serialized as a data contract,
            // together with its info type.
            reader.SetExamData(Tools.DataContractSerialize(marker, marker.GetType()), marker.InfoType);

            Assert.Equal("eyes closed", Assert.Single(reader.Events).Annotation);
        }
    }
}
