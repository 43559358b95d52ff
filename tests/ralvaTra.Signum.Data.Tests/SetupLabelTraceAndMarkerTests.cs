/*
 * Checks the configuration-side data classes. It covers equality and change listing of fresh
 * amplifier setups, and copying label combinations with Update. It also carries a montage trace
 * through a CfgTrace and back with ConvertToInfo, and checks that a marker's effective end follows
 * its start.
 */
using System;
using System.Linq;
using ralvaTra.Signum.Config.Data;
using Xunit;

namespace ralvaTra.Signum.Data.Tests
{
    public class SetupLabelTraceAndMarkerTests
    {
        [Fact]
        public void TwoFreshAmplifierSetupsCompareWithoutThrowing()
        {
            // Two default-constructed setups must compare equal without an exception, so Equals
            // has to handle whatever a fresh instance leaves at its defaults.
            Assert.True(new AmplifierSetup().Equals(new AmplifierSetup()));
        }

        [Fact]
        public void TwoFreshAmplifierSetupsListNoChanges()
        {
            Assert.True(new AmplifierSetup().GetChangesComparedTo(new AmplifierSetup()).IsEmpty);
        }

        [Fact]
        public void LabelUpdateTakesOverEveryCombinationOfTheSource()
        {
            var source = new CfgLabel { Name = "Fp1-F3" };
            source.CfgLabelCombinations.Add(new CfgLabelCombination(new LabelCombinationItem("Fp1-F3", "Fp1", 1)));
            source.CfgLabelCombinations.Add(new CfgLabelCombination(new LabelCombinationItem("Fp1-F3", "F3", -1)));
            var target = new CfgLabel { Name = "Fp1-F3" };

            // Both combinations of the source, Fp1 at 1 and F3 at -1, must arrive in the target.
            target.Update(source);

            Assert.Equal(2, target.CfgLabelCombinations.Count);
        }

        [Fact]
        public void TraceInitializeKeepsIndexColourFlagsAndSpecialFilters()
        {
            var display = new MontageDisplayParameter(20, 90);
            var trace = new MontageTrace(Guid.NewGuid(), 3, "Fp1-F3", true, 0xFF0000u, false, false, true, display,
                                         FilterBuilder.Create.HighPass(1).LowPass(15).Build().ToArray(),
                                         new[] { new TraceCombination("Fp1", 1), new TraceCombination("F3", -1) });
            var montage = new Montage("Bipolar", Guid.NewGuid(), Guid.NewGuid(), new[] { trace }, 0);

            var cfg = new CfgTrace();
            // Initialize reads the trace together with its montage, and ConvertToInfo builds a new
            // MontageTrace. Index 3, the colour, the false On and Visible flags, the true Audio
            // flag and exactly one special filter from the high-pass and low-pass build must all
            // survive.
            cfg.Initialize(trace, montage);
            var back = (MontageTrace)cfg.ConvertToInfo();

            Assert.Equal(3, back.Index);
            Assert.Equal(0xFF0000u, back.Color);
            Assert.False(back.On);
            Assert.False(back.Visible);
            Assert.True(back.Audio);
            Assert.Single(back.SpecialFilters);
        }

        [Fact]
        public void MovingAMarkerMovesItsEffectiveEnd()
        {
            var start = new DateTime(2026, 1, 2, 3, 4, 5);
            var marker = new EventMarker(start, TimeSpan.FromSeconds(5), Guid.NewGuid());
            Assert.Equal(start.AddSeconds(5), marker.EffectiveEndTime);

            // The effective end starts as start plus the 5 s duration, and moving the start 30 s
            // later must move it to 35 s, so the end follows StartTime rather than staying fixed.
            marker.StartTime = start.AddSeconds(30);

            Assert.Equal(start.AddSeconds(35), marker.EffectiveEndTime);
        }
    }
}
