/*
 * Tests acquisition view-model logic against fakes and real helpers. RecorderProxy talks to
 * FakeRecorderServer, which keeps the packets it receives and hands out queued packets as one
 * batch when asked. The proxy's non-public _Pull is run by reflection so that each incoming batch
 * is handled at a known step. A PIN test points PinViewModel's static file path at a temporary
 * file and restores it afterwards. A licence test checks how the schema update helpers combine the
 * chosen variant with the selected features.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Patient.Data.License;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.Server.Logics.License;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using Xunit;

namespace ralvaTra.Acquire.ViewModels.Tests
{
    public class AcquireViewModelsTests
    {
        /// <summary>
        /// The recorder service as the proxy sees it: packets it is sent, the exam it is told to start, and a queue of
        /// serialized packets it hands out on GetData.
        /// </summary>
        private class FakeRecorderServer : IRecorderServer
        {
            /// <summary>
            /// SetPacket deserializes each byte array it is sent, so the test can inspect typed
            /// packets.
            /// </summary>
            public readonly List<IPacket> Received = new List<IPacket>();
            public readonly Queue<IPacket> ToSend = new Queue<IPacket>();
            public ExamInfo StartedExam;

            public void StartNewExam(PatientInfo patient, VisitInfo visit, ExamInfo exam) { StartedExam = exam; }
            public void StartNewExamWithAccess(PatientInfo patient, VisitInfo visit, ExamInfo exam, string access = null) { StartedExam = exam; }
            public void StopAll(bool continueAmbulatoryRecording) { }
            /// <summary>
            /// Reports an exam once either StartNewExam overload has stored one.
            /// </summary>
            public bool IsExam() => StartedExam != null;
            public byte[] GetInfo(Guid infoType) => null;
            public bool IsAmplifier() => true;
            public void SetPacket(byte[] info) { Received.AddRange(PacketSerializer.Deserialize(info)); }
            public byte[] GetData()
            {
                // An empty queue yields null instead of an empty batch.
                if (ToSend.Count == 0)
                    return null;
                // Everything queued goes out in one serialized batch, and the queue is then empty.
                var packets = ToSend.ToArray();
                ToSend.Clear();
                return PacketSerializer.Serialize(packets);
            }
            public bool Ping() => true;
            public byte[] PushAndPull(byte[] packets) => null;
            public void SetRemoteClientType(RemoteClientType remoteClientType) { }
            public IEnumerable<Guid> GetRequiredPacketIds() => new Guid[0];
            public RemoteClientType GetRemoteClientTypes() => default(RemoteClientType);
            public void Dispose() { }
        }

        private static void _Pull(RecorderProxy proxy)
        {
            // GetMethod returns null if no such non-public instance method exists, so Invoke would
            // then throw.
            typeof(RecorderProxy).GetMethod("_Pull", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(proxy, null);
        }

        [Fact]
        public void StartingARecordingSendsTheExamAndARecordCommandAndFollowsTheRecorderUntilItFinishes()
        {
            var server = new FakeRecorderServer();
            // Null is passed as the first constructor argument, so only the fake server is in
            // play.
            var proxy = new RecorderProxy(null, server);
            var exam = new ExamInfo { ExamId = Guid.NewGuid() };

            proxy.StartRecording(new PatientInfo(), new VisitInfo(), exam, RecordingModes.FENVEZAData);

            Assert.Equal(exam.ExamId, server.StartedExam.ExamId);
            // Single requires that starting sent exactly one InfoPacket, and that its Info is a
            // RecordingCommandInfo.
            var command = Assert.IsType<RecordingCommandInfo>(server.Received.OfType<InfoPacket>().Single().Info).RecordingCommand;
            Assert.True(command.Record);
            Assert.Equal(RecordingModes.FENVEZAData, command.RecordingMode);
            // The not-recording overlay stays up until the recorder reports its status.
            Assert.True(proxy.DisplayNotRecordingOverlay);

            // A status packet saying it is recording (true, with one second) turns the proxy into
            // a properly recording state and hides the overlay.
            server.ToSend.Enqueue(new RecordingStatusPacket(true, TimeSpan.FromSeconds(1)));
            _Pull(proxy);
            Assert.True(proxy.IsProperlyRecording);
            Assert.False(proxy.DisplayNotRecordingOverlay);

            // A recording-finished notification ends the proxy's started state.
            server.ToSend.Enqueue(new NotifyInfoPacket(InfoTypes.NotifyRecordingFinished));
            _Pull(proxy);
            Assert.False(proxy.HasStartedRecording);
        }

        [Fact]
        public void AnEventEnteredIsSentToTheRecorderAsAPacket()
        {
            var server = new FakeRecorderServer();
            var proxy = new RecorderProxy(null, server);

            proxy.InsertEvent(new InfoPacket(new EventMarker(DateTime.Now, TimeSpan.FromSeconds(1), Guid.NewGuid(), "eyes open")));

            // The annotation text arrives unchanged in a single InfoPacket.
            Assert.Equal("eyes open", Assert.IsType<EventMarker>(server.Received.OfType<InfoPacket>().Single().Info).Annotation);
        }

        private static SecureString _Secure(string text)
        {
            var secure = new SecureString();
            // Built one character at a time because SecureString takes no string.
            foreach (var c in text)
                secure.AppendChar(c);
            return secure;
        }

        [Fact]
        public void APinIsValidOnlyWhenItMatchesTheStoredOneAndNoneIsValidWithoutAStoredPin()
        {
            // The PIN file location is a non-public static field, so it is swapped by reflection
            // and put back in the finally block.
            var pinFile = typeof(PinViewModel).GetField("PinFilePath", BindingFlags.NonPublic | BindingFlags.Static);
            var oldPath = pinFile.GetValue(null);
            var path = Path.GetTempFileName();
            // GetTempFileName creates the file, so it is deleted to leave only an unused path.
            File.Delete(path);
            pinFile.SetValue(null, path);
            try
            {
                var pin = new PinViewModel();
                pin.CreateDefaultPinFile();
                // With only the default file, neither an empty PIN nor 1234 validates.
                Assert.False(pin.ValidatePin(_Secure("")));
                Assert.False(pin.ValidatePin(_Secure("1234")));

                Assert.True(pin.AreEqual(_Secure("2580"), _Secure("2580")));
                pin.SetPin(_Secure("2580"));
                // New instances read the stored PIN back, so the value set by one dialog is
                // checked from a fresh one.
                Assert.True(new PinViewModel().ValidatePin(_Secure("2580")));
                Assert.False(new PinViewModel().ValidatePin(_Secure("2581")));

                // Entries that stop matching clear the PIN the dialog held.
                pin.SetPin(null);
                Assert.False(new PinViewModel().ValidatePin(_Secure("2580")));
            }
            finally
            {
                File.Delete(path);
                pinFile.SetValue(null, oldPath);
            }
        }

        /// <summary>
        /// The activation step orders the chosen system variant and the selected features by writing them into the licence schema.
        /// </summary>
        [Fact]
        public void TheSchemaSentForActivationNamesTheChosenVariantAndSwitchesOnTheSelectedFeatures()
        {
            var schema = "<License><SystemVariant ProductCode=\"VideoAcquisition\" /><Features><Sleep>false</Sleep><Bsn>true</Bsn></Features></License>";

            schema = LicenseSchemaLogic.GetUpdatedLicenseSchemaSystemVariant(schema, "ClinicalAcquisition");
            // Starting from Sleep false and Bsn true, selecting Sleep and Trends leaves Sleep,
            // Trends and Bsn on. ExtNirsMonitor, which appears nowhere, stays off.
            schema = LicenseSchemaLogic.GetUpdatedLicenseSchema(schema, new[] { "Sleep", "Trends" });

            var licence = new LicenseHelper();
            licence.LoadLicense(schema);
            Assert.Equal("ClinicalAcquisition", licence.GetSystemVariantProductCode());
            Assert.True(licence.IncludesFeature("Sleep"));
            Assert.True(licence.IncludesFeature("Trends"));
            Assert.True(licence.IncludesFeature("Bsn"));
            Assert.False(licence.IncludesFeature("ExtNirsMonitor"));
        }
    }
}
