using System;
using System.Linq;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Server.Processors;
using Xunit;

namespace ralvaTra.Signum.Server.Tests
{
    public class ProcessingChainTests
    {
        private const int Rate = 256;

        /// <summary>C3 = 10 Hz + 80 Hz + common 1 Hz, M2 = common 1 Hz, 4 s.</summary>
        private static DataPacket Recording()
        {
            // Both channels start as a 40 µV 10 Hz sine. M2 is then replaced below.
            var packet = SignalTests.Sine(10, 40, Rate, 4, 2);
            var c3 = packet[0];
            var m2 = packet[1];
            m2.Name = "M2";
            c3.Name = "C3";
            for (int i = 0; i < c3.Count; i++)
            {
                // The 200 µV 1 Hz component goes into both C3 and M2, so C3-M2 is left with only
                // the 10 Hz and 80 Hz parts.
                double common = 200 * Math.Sin(2 * Math.PI * i / Rate);
                c3.Samples[i] += common + 20 * Math.Sin(2 * Math.PI * 80 * i / Rate);
                m2.Samples[i] = common;
            }
            return packet;
        }

        /// <summary>
        /// The montage processors take their settings from info packets in the stream (as the
        /// reader's chain gets them); sent through the last processor they reach every stage.
        /// </summary>
        private static void SetInfos(ralvaTra.Signum.Data.Processors.AProcessor processor, params Filter[] filters)
        {
            var infos = new IInfoBase[]
            {
                new LabelCollection(new[] { new Label("C3", SeriesDescriptions.FENVEZA), new Label("M2", SeriesDescriptions.FENVEZA) }),
                new Montage("C3-M2", Guid.NewGuid(), ContextTypes.MontageTypeId.ReviewMontage, new[] { new MontageTrace("C3", "M2") }, 0),
                new AllChannelControl(100, 100, filters),
                new DisplayInfo((IDpiScaleProvider)null)
                {
                    DisplayId = ContextTypes.MontageTypeId.ReviewMontage,
                    DisplayWidthPixels = 1000,
                    Timebase = new Timebase(TimeBaseUnitType.Paperspeed, 30),
                    PixelHeightMM = 0.282,
                    PixelWidthMM = 0.282,
                },
            };
            // the display settings are read from the info manager (DisplayProcessor)
            var manager = new InfoManager(ContextTypes.MontageTypeId.ReviewMontage);
            // The manager is assigned before any info packet is sent, so a stage that reads it
            // finds it set.
            processor.InfoManager = manager;
            IPacket[] passed;
            foreach (var info in infos)
            {
                // The manager gets each info before the packet is processed, so a stage that looks
                // it up while handling the packet already sees it.
                manager.SetInfo(info);
                processor.Process(new InfoPacket(info), out passed);
            }
        }

        [Fact]
        public void DerivationSubtractsTheReferenceOfTheMontageTrace()
        {
            var derivation = new DerivationProcessor();
            SetInfos(derivation);
            var input = Recording();

            IPacket[] output;
            Assert.True(derivation.Process(input, out output));

            var trace = Assert.Single((DataPacket)output[0]);
            Assert.Equal("C3-M2", trace.Name);
            for (int i = 0; i < trace.Count; i++)
                Assert.Equal(input[0].Samples[i] - input[1].Samples[i], trace.Samples[i], 9);
        }

        [Fact]
        public void ChainFiltersTheDerivedTraceAndYieldsADisplayPacket()
        {
            var derivation = new DerivationProcessor();
            var filter = new FilterProcessor { PreProcessor = derivation };
            var display = new DisplayProcessor { PreProcessor = filter };
            // The 30 Hz low pass removes the 80 Hz part and keeps the 10 Hz sine.
            SetInfos(display, new Filter(FilterTypes.LowPass, 0, 30));

            IPacket[] filtered;
            // Processing at the filter stage returns the filtered trace before the display stage
            // turns it into a page.
            Assert.True(filter.Process(Recording(), out filtered));
            var trace = ((DataPacket)filtered[0])[0];
            // after 1 s settling the 80 Hz component is gone: what is left is the 40 µV 10 Hz sine
            var settled = trace.Samples.Skip(Rate).Take(2 * Rate).ToArray();
            // The peak must stay near 40 µV. If the 20 µV 80 Hz part got through, it would push
            // the peak past 45.
            Assert.InRange(settled.Max(), 30, 45);

            IPacket[] shown;
            Assert.True(display.Process(Recording(), out shown));
            var page = Assert.IsAssignableFrom<DisplayPacket>(Assert.Single(shown));
            // The page holds the one C3-M2 trace.
            Assert.Single(page);
        }

        [Fact]
        public void ASerieMissingFromTheMontageIsStillShown()
        {
            var display = new DisplayProcessor();
            SetInfos(display);

            IPacket[] shown;
            // The single serie C0 is not in the C3-M2 montage. It must still appear, under its own
            // name.
            Assert.True(display.Process(SignalTests.Sine(10, 40, Rate, 0.5), out shown));
            var page = Assert.IsAssignableFrom<DisplayPacket>(Assert.Single(shown));
            Assert.Equal("C0", Assert.Single(page).Name);
        }
    }
}
