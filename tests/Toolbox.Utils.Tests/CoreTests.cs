/*
 * Tests the general utility code: range overlap and ordering, Triple DES round trips, MD5 hashing,
 * service lookup, data-contract cloning and serialization, equality and time helpers, IO retry,
 * periodic tasks, camera stream strings and Code 39 barcodes. ServiceContainer.Current,
 * UnityResolver and TimeTools are static, so whatever one test sets there stays visible to the
 * later tests in the process.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Toolbox.Utils;
using Toolbox.Utils.BarCodes;
using Toolbox.Utils.Interfaces;
using Unity;
using Xunit;

namespace Toolbox.Utils.Tests
{
    public class RangeTests
    {
        [Fact]
        public void OverlapMinMax()
        {
            Assert.True(Range.Overlap(new Range<int>(1, 5), new Range<int>(4, 8)));
            // Ranges that only touch at an end, such as 1-3 and 3-5, do not overlap. A range lying
            // inside another does.
            Assert.False(Range.Overlap(new Range<int>(1, 3), new Range<int>(3, 5)));
            Assert.True(Range.Overlap(new Range<int>(2, 9), new Range<int>(2, 3)));
            Assert.Equal(3, Range.Min(3, 7));
            Assert.Equal(7, Range.Max(3, 7));
        }

        [Fact]
        public void ConstructorOrdersEndsAndMakeKeepsThem()
        {
            // Make(9, 2) orders the ends to 2-9. UpdateStart(5) then leaves the start at 2 while
            // UpdateEnd(12) moves the end out, which gives 2-12.
            var range = Range<int>.Make(9, 2);
            Assert.Equal(2, range.Start);
            Assert.Equal(9, range.End);
            range.UpdateStart(5);
            range.UpdateEnd(12);
            Assert.Equal("2-12", range.ToString());
        }
    }

    public class EncryptionTests
    {
        // The key and IV RecorderBuilder (part 006) encrypts the recorder license with.
        private static readonly byte[] _iv = Encoding.UTF8.GetBytes("IV_PLHLD");
        private static readonly byte[] _key = Encoding.UTF8.GetBytes("KEY_PLACEHOLDER_24_BYTES");

        [Fact]
        public void TripleDesRoundTrip()
        {
            string encrypted = Encryption.TripleDESEncrypt("license: 4 beds, Acquire", _key, _iv);
            Assert.NotEqual("license: 4 beds, Acquire", encrypted);
            Assert.Equal("license: 4 beds, Acquire", Encryption.TripleDESDecrypt(encrypted, _key, _iv));
        }

        [Fact]
        public void SerializedInfoSurvivesEncryption()
        {
            var info = new Sample { Name = "bed 1", Values = new List<int> { 1, 2 } };
            byte[] decrypted = Encryption.TripleDESDecrypt(Encryption.TripleDESEncrypt(Tools.DataContractSerialize(info, info.GetType(), false), _key, _iv), _key, _iv);
            // Any trailing NUL characters left after decryption are trimmed before the text goes
            // back to the deserializer.
            string text = Encoding.UTF8.GetString(decrypted).TrimEnd('\0');
            var back = (Sample)Tools.DataContractDeserialize(Encoding.UTF8.GetBytes(text), typeof(Sample), false);
            Assert.Equal("bed 1", back.Name);
        }
    }

    public class Md5HashTests
    {
        [Fact]
        public void HashIsLowerCaseHexAndVerifiesIgnoringCase()
        {
            // This is the well-known MD5 digest of "abc", written as 32 lower-case hex digits.
            // Verification accepts the upper-case form but rejects the digest of different input.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Md5Hash.GetMd5Hash("abc"));
            Assert.Equal(Md5Hash.GetMd5Hash("abc"), Md5Hash.GetMd5Hash(Encoding.ASCII.GetBytes("abc")));
            Assert.True(Md5Hash.VerifyMd5Hash("abc", "900150983CD24FB0D6963F7D28E17F72"));
            Assert.False(Md5Hash.VerifyMd5Hash("abd", "900150983cd24fb0d6963f7d28e17f72"));
        }
    }

    public class ServiceLocatorTests
    {
        /// <summary>
        /// A minimal IErrorHandler whose only use is as an object identity the containers must hand
        /// back.
        /// </summary>
        private class ErrorHandler : IErrorHandler
        {
            public event EventHandler<ErrorHandlerEventArgs> ExceptionCaught;
            public Exception Error { get; set; }
        }

        [Fact]
        public void ServiceContainerReturnsLastAddedAndNullForUnknown()
        {
            var first = new ErrorHandler();
            var second = new ErrorHandler();
            ServiceContainer.Current.AddService<IErrorHandler>(first);
            ServiceContainer.Current.AddService<IErrorHandler>(second);
            // Adding a second service for the same interface replaces the first. An interface
            // never added gives null rather than an exception.
            Assert.Same(second, ServiceContainer.Current.GetService<IErrorHandler>());
            Assert.Null(ServiceContainer.Current.GetService<IFileDialogService>());
        }

        [Fact]
        public void UnityResolverResolvesRegisteredInstance()
        {
            var handler = new ErrorHandler();
            UnityResolver.UnityContainer.RegisterInstance<IErrorHandler>(handler);
            Assert.Same(handler, UnityResolver.UnityContainer.Resolve<IErrorHandler>());
            // The static container property returns the same instance each time, so a registration
            // made through it is seen on every later access.
            Assert.Same(UnityResolver.UnityContainer, UnityResolver.UnityContainer);
        }
    }

    /// <summary>
    /// Values is a list, which gives the deep-clone check something to share or copy.
    /// </summary>
    [DataContract]
    public class Sample
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public List<int> Values { get; set; }
    }

    public class ToolsTests
    {
        [Fact]
        public void CloneIsDeepAndGenericAndTypedSerializationMatch()
        {
            var original = new Sample { Name = "a", Values = new List<int> { 1, 2, 3 } };
            var clone = Tools.Clone(original);
            // The original still has three items after the clone's list grows, so the list was
            // copied, not shared.
            clone.Values.Add(4);
            Assert.Equal(3, original.Values.Count);
            var typed = (Sample)Tools.DataContractDeserialize(Tools.DataContractSerialize(original), typeof(Sample), false);
            Assert.Equal(original.Values, typed.Values);
        }

        [Fact]
        public void IsEqualHelperComparesNullsAndSequences()
        {
            Assert.True(Tools.IsEqualHelper(null, null));
            Assert.False(Tools.IsEqualHelper(null, "x"));
            // A list and an array with the same items in the same order, nulls included, compare
            // equal. The same items in another order do not.
            Assert.True(Tools.IsEqualHelper(new List<string> { "a", null }, new[] { "a", null }));
            Assert.False(Tools.IsEqualHelper(new List<int> { 1, 2 }, new List<int> { 2, 1 }));
            Assert.True(Tools.IsEqualOrdinalIgnoreCaseHelper("Fp1", "FP1"));
        }

        [Fact]
        public void FromSecondsKeepsTicksThatTimeSpanRounds()
        {
            // 1.2345678 s is 12,345,678 ticks of 100 ns, and FromSeconds keeps every one of them.
            Assert.Equal(TimeSpan.FromTicks(12345678), Tools.FromSeconds(1.2345678));
            Assert.Equal(TimeSpan.FromSeconds(5), Tools.Mult(TimeSpan.FromSeconds(10), .5));
        }

        [Fact]
        public void PerformIOActionWithRetryGivesUpAfterGiveupTime()
        {
            int calls = 0;
            // The action fails on every call, so the helper retries until the 50 ms give-up time
            // passes and then lets the IOException out. More than one call shows that it did
            // retry.
            Assert.Throws<System.IO.IOException>(() => Tools.PerformIOActionWithRetry(() => { calls++; throw new System.IO.IOException(); },
                TimeSpan.FromMilliseconds(10), "retry", "fail", TimeSpan.FromMilliseconds(50)));
            Assert.True(calls > 1);
            // Both the '/' and the NUL character become '_'.
            Assert.Equal("a_b_.txt", Tools.MakeValidFileName("a/b\0.txt"));
        }

        [Fact]
        public void TimeToolsCountsFromInitializedTime()
        {
            var start = new DateTime(2020, 1, 1, 8, 0, 0);
            TimeTools.Initialize(start);
            long counter;
            var now = TimeTools.GetTimeAndCounter(out counter);
            // Time is counted forward from the initialized base, so a reading taken right after
            // Initialize falls within seconds of it.
            Assert.True(now >= start && now < start.AddSeconds(5));
            Assert.True(TimeTools.Now >= now);
            // Resetting to the real clock keeps the fixed base time from reaching other tests that
            // read TimeTools.
            TimeTools.Initialize(DateTime.Now);
        }

        [Fact]
        public async Task PeriodicTaskRunsUntilCancelled()
        {
            var cts = new CancellationTokenSource();
            int ticks = 0;
            // Interlocked keeps the count exact if ticks run on different threads. The third tick
            // cancels the token.
            var task = PeriodicTask.Run(() => { if (Interlocked.Increment(ref ticks) == 3) cts.Cancel(); }, TimeSpan.FromMilliseconds(5), cts.Token);
            // WhenAny returns the periodic task only if it ended before the 5 s delay. A count of
            // exactly 3 shows no tick ran after cancellation.
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(5000)));
            Assert.Equal(3, ticks);
        }
    }

    public class CameraAndBarcodeTests
    {
        [Fact]
        public void StreamStringsSwitchChannelPerCameraType()
        {
            Assert.Equal("HikVision", CameraStreamConnections.GetCameraTypeFromString("rtsp://10.0.0.5:554/Streaming/Channels/101"));
            // In the Channels path the last digit is the stream, so stream 2 turns 101 into 102.
            // In the realmonitor form the subtype is the index, and the other stream flips subtype
            // 1 to 0.
            Assert.Equal("rtsp://h/Streaming/Channels/102", CameraStreamConnections.GetStreamStringForChannel("rtsp://h/Streaming/Channels/101", 2));
            Assert.Equal(1, CameraStreamConnections.GetStreamIndex("rtsp://h/cam/realmonitor?channel=1&subtype=1"));
            Assert.Equal("rtsp://h/cam/realmonitor?channel=1&subtype=0", CameraStreamConnections.GetOtherCameraStream("rtsp://h/cam/realmonitor?channel=1&subtype=1"));
            Assert.Equal("usb", CameraStreamConnections.GetCameraTypeFromString("USB2.0 HD UVC WebCam"));
        }

        [Fact]
        public void Code39EncodesStartStopAndCheckCharacter()
        {
            var bc = new Barcodes { BarcodeType = Barcodes.BarcodeEnum.Code39, Data = "A1", CheckDigit = Barcodes.YesNoEnum.Yes };
            bc.encode();
            // A = 10, 1 = 1, check (11 % 43) = B.
            Assert.Equal("*A1B*", bc.HumanText);
            // Each of the five symbols *, A, 1, B, * has 9 elements, t narrow and w wide, and a
            // narrow gap separates neighbours, so the length is 5·9 + 4 = 49.
            Assert.Equal(5 * 9 + 4, bc.EncodedData.Length);
            Assert.StartsWith("twttwtwttt" + "wttttwttw", bc.EncodedData);
            Assert.Throws<ArgumentException>(() => new Barcodes { Data = "a_b" }.encode());
        }
    }
}
