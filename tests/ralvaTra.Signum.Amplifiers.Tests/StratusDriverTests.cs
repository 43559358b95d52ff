using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using SelraLor;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Amplifiers;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using MissingData = SelraLor.Packets.MissingData;
using Toolbox.Utils;
using Xunit;

namespace ralvaTra.Signum.Amplifiers.Tests
{
    public class StratusDriverTests
    {
        /// <summary>
        /// A 4-input M48 setup whose connection is SybeTix's StratusConnection (the setup names the connection class,
        /// as the configured Stratus amplifiers do).
        /// </summary>
        static AmplifierSetup MockM48Setup()
        {
            // A single 256 Hz input type with resolution 1 is shared by all four inputs.
            var fenveza = new AmplifierInputType { AmplifierInputTypeId = AmplifierInputTypes.FENVEZA, Name = "FENVEZA", Resolution = 1, SamplingRate = new SamplingRate(256) };
            var inputs = new AmplifierInput[4];
            for (int i = 0; i < inputs.Length; i++)
                inputs[i] = new AmplifierInput { AmplifierInputId = Guid.NewGuid(), AmplifierInputIndex = i, HardwareChannel = 16 + i, Type = fenveza, AmplifierInputName = "E" + i };
            var description = new AmplifierDescription
            {
                AmplifierDescriptionId = AmplifierConstants.M48,
                AmplifierInputs = inputs,
                CommonSamplingRate = 256,
                AmplifierAssemblyName = AmplifierConstants.AmplifiersAssemblyName,
                AmplifierNode = "ralvaTra.Signum.Amplifiers.StratusAmplifier",
                ExternalAssembly = "SybeTix",
                ExternalConnectionName = "SybeTix.StratusConnection"
            };
            // Starts from a blank setup for this description. Each input's channel is switched on,
            // labelled with the input name and added.
            var setup = AmplifierSetup.NewBlankAmplifierSetup(description, "test");
            foreach (var input in inputs)
            {
                var channel = input.GetChannelDescription(setup.AmplifierId, 0);
                channel.On = true;
                channel.LabelName = input.AmplifierInputName;
                setup.Channels.Add(channel);
            }
            return setup;
        }

        [Fact]
        public void StratusDriver_CreatedByReflection_ConnectsToMockAmplifier_AndDeliversData()
        {
            AmplifierSetup setup = MockM48Setup();
            // SybeTix's MockAmplifier served at the amplifier's main port on this machine.
            var p = SybeTix.StratusAmplifierTools.GetStratusAmplifierConnectionParams();
            var mock = new MockAmplifier();
            // The peer uses the IV and key returned by GetStratusAmplifierConnectionParams.
            // Disposing it at the end of the using block happens after the finally below has
            // stopped the driver and disposed the mock.
            using (new SybeTix.Tests.StratusTestPeer(mock, new StratusCryptoHelper(p.IV, p.KEY), SelraLor.Misc.StratusAmplifier_MainPort))
            {
                // As 006 AmplifierProcessor creates the driver: by type name from the setup's assembly.
                var amp = AssemblyLoader.GetAssemblyByName(setup.AmplifierAssemblyName).CreateInstance(setup.AmplifierNode) as IAmplifier;
                Assert.NotNull(amp);
                try
                {
                    // The amplifier's address comes from its stored connection (006: AmplifierConnection.Load); here this machine.
                    amp.GetType().GetMethod("SetConnection").Invoke(amp, new object[] { new AmplifierConnection { Address = "127.0.0.1", AmplifierId = AmplifierConstants.M48 } });
                    amp.SetupAmplifier(setup);

                    var watch = Stopwatch.StartNew();
                    // Calls GetNextPacket every 20 ms while waiting up to 10 seconds for
                    // IsConnected.
                    while (!amp.IsConnected && watch.Elapsed < TimeSpan.FromSeconds(10))
                    {
                        amp.GetNextPacket();
                        Thread.Sleep(20);
                    }
                    Assert.True(amp.IsConnected);

                    amp.CheckAmplifierSetup();
                    amp.SetInfo(new ExamInfo { ExamId = Guid.NewGuid() });
                    amp.SetRecordingCommand(new RecordingCommand(RecordingModes.PC, AmplifierModes.Signal));

                    StoragePacket data = null;
                    watch.Restart();
                    // Waits up to 15 seconds. Any packet that is not a StoragePacket becomes null
                    // through the as-cast, so the loop keeps polling.
                    while (data == null && watch.Elapsed < TimeSpan.FromSeconds(15))
                    {
                        data = amp.GetNextPacket() as StoragePacket;
                        Thread.Sleep(10);
                    }
                    Assert.NotNull(data);
                }
                finally
                {
                    // StopAll(false) runs first, then the mock is disposed, even when an assertion
                    // has failed.
                    amp.StopAll(false);
                    mock.Dispose();
                }
            }
        }

        [Fact]
        public void FlatlineFill_WithNoDataBefore_GivesOneZeroBlockAtTheGap()
        {
            // With an empty history and a gap at sample counter 1000, exactly one block is
            // produced at counter 1000 with 32 samples.
            var filled = new StratusDataHelper().FlatlineFill(1000, new List<StratusHeadboxData>(), 32);

            Assert.Single(filled);
            Assert.Equal(1000UL, filled[0].Data.header.sample_counter);
            Assert.Equal(32, filled[0].Data.header.number_of_samples);
        }

        [Fact]
        public void MissingDataCollection_ForgetsReportsBeforeTheCounter()
        {
            var missing = new MissingDataCollection();
            missing.AddItem(new MissingData { sample_counter = 100, number_of_samples = 10 });
            missing.AddItem(new MissingData { sample_counter = 300, number_of_samples = 10 });

            // Reports at counters 100 and 300 were added. Removing everything below 200 drops only
            // the one at 100.
            missing.RemoveAllLessThan(200);

            Assert.False(missing.IsMissing(100, 10));
            Assert.True(missing.IsMissing(300, 10));
        }
    }
}
