/*
 * Covers three pieces of the amplifier stack. It checks that StratusDataHelper turns big-endian
 * sample bytes into signed integers in a setup that mixes 16- and 24-bit inputs. It checks that
 * the Stratus connection helper gives the first address for ten calls before switching to the
 * second. It also checks that WiBNReadBuffer, reached by reflection, stops returning a packet
 * whose parse threw. The WiBN test builds its packets with WiBNDataPacket and leaves a gap of
 * block numbers between them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using SelraLor.Packets;
using ralvaTra.Signum.Amplifiers;
using ralvaTra.Signum.Data;
using WiBNAccess;
using Xunit;

namespace ralvaTra.Signum.Amplifiers.Tests
{
    public class SampleConnectionAndWiBNTests
    {
        /// <summary>
        /// A subclass is needed to set the protected setup fields and to call the protected
        /// _Convert directly.
        /// </summary>
        class MixedBitsDataHelper : StratusDataHelper
        {
            public List<int> Convert(byte[] bytes)
            {
                _stratusAmplifierSetup = new AmplifierSetupResponse();
                _stratusAmplifierSetup.inputs.Add(new InputResponseDescription { bits_data = 16 });
                _stratusAmplifierSetup.inputs.Add(new InputResponseDescription { bits_data = 24 });
                _sampleSizeBytes = 3;
                var output = new List<int>();
                // Converts the whole five-byte buffer from offset 0 into output. Per the assertion
                // below, 2 bytes go to the 16-bit input and 3 bytes to the 24-bit input.
                _Convert(bytes, 0, bytes.Length, output, 2, null);
                return output;
            }
        }

        [Fact]
        public void Negative_16bit_sample_in_a_setup_mixed_with_24bit_channels_keeps_its_value()
        {
            // 0xFFFE on the 16-bit channel is -2; 0xFFFFFF on the 24-bit channel is -1.
            var values = new MixedBitsDataHelper().Convert(new byte[] { 0xFF, 0xFE, 0xFF, 0xFF, 0xFF });
            Assert.Equal(new[] { -2, -1 }, values);
        }

        [Fact]
        public void Connection_helper_keeps_the_best_connection_for_ten_calls()
        {
            var helper = new StratusAmplifierConnectionHelper();
            var connection = new AmplifierConnection { Address1 = "10.0.0.1", Address2 = "10.0.0.2" };
            for (int i = 0; i < 10; i++)
                Assert.Equal("10.0.0.1", helper.GetIPaddress(connection));
            Assert.Equal("10.0.0.2", helper.GetIPaddress(connection));
        }

        /// <summary>
        /// Builds a 75-byte packet. Bytes 0 and 1 are fixed, the block number is stored big-endian
        /// in bytes 5 to 8, and byte 73 is the low byte of the sum of bytes 1 to 72. For block 5
        /// that sum is 2 + 5 = 7.
        /// </summary>
        static byte[] WiBNDataPacket(uint blockNum)
        {
            var p = new byte[75];
            p[0] = 1;
            p[1] = 2;
            p[5] = (byte)(blockNum >> 24);
            p[6] = (byte)(blockNum >> 16);
            p[7] = (byte)(blockNum >> 8);
            p[8] = (byte)blockNum;
            uint sum = 0;
            for (int i = 1; i <= 72; i++)
                sum += p[i];
            p[73] = (byte)sum;
            p[74] = 23;
            return p;
        }

        [Fact]
        public void WiBN_packet_that_fails_to_parse_is_dropped_instead_of_returned_again_and_again()
        {
            // The buffer and record types are looked up by name in WiBNReader's assembly and
            // created with Activator, and their members are called by reflection.
            Assembly wibn = typeof(WiBNReader).Assembly;
            Type bufferType = wibn.GetType("WiBNAccess.WiBNReadBuffer");
            object buffer = Activator.CreateInstance(bufferType);
            object record = Activator.CreateInstance(wibn.GetType("WiBNAccess.WiBNRecord"));

            // A listener that fails on the data-gap notice makes the parse of the gapped packet throw.
            var onError = bufferType.GetEvent("OnReadBufferError");
            // The handler throws only for the data-gap message, so only the gapped packet fails to
            // parse.
            onError.AddEventHandler(buffer, new SoltezaErrorEventHandler((s, e) =>
            {
                if (e.Message.StartsWith("Break in data flow"))
                    throw new InvalidOperationException("listener failed");
            }));

            MethodInfo add = bufferType.GetMethod("AddToBuffer");
            add.Invoke(buffer, new object[] { WiBNDataPacket(1), 75 });
            // Blocks 1 and then 5 leave blocks 2 to 4 missing between the two packets.
            add.Invoke(buffer, new object[] { WiBNDataPacket(5), 75 });

            MethodInfo next = bufferType.GetMethod("GetNextRecord");
            Assert.Equal(4, (int)next.Invoke(buffer, new[] { record }));

            // WiBNReader reads records while this returns more than 0; a failed packet must end that loop.
            int calls = 0;
            // Capped at 10 calls so that a buffer which keeps returning the same packet fails the
            // assertion rather than looping forever.
            while (calls < 10 && (int)next.Invoke(buffer, new[] { record }) > 0)
                calls++;
            Assert.Equal(0, calls);
        }
    }
}
