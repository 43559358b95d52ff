/*
 * Checks band power and peak frequency at the edges of a four-bin spectrum. It also checks how a
 * monitor ICP reading maps to systolic and diastolic values in the vital signs dictionary, and
 * that a video file without sync points yields DateTime.MinValue.
 */
using System;
using ralvaTra.Signum.Data.VitalSignsHelpers;
using VitalSignsCommon;
using Xunit;

namespace ralvaTra.Signum.Data.Tests
{
    public class SpectrumMonitorAndVideoStartTests
    {
        [Fact]
        public void BandPowerCountsTheLastBinAndTheShareOfASingleBin()
        {
            // bins of 1 Hz centred on 0, 1, 2 and 3 Hz
            var spectrum = new Spectrum(new[] { 1.0, 2, 3, 4 }, 4, 1.0);

            // Bin 2 spans 1.5 to 2.5 Hz and bin 3 spans 2.5 to 3.5 Hz, both wholly inside 1.5 to 4
            // Hz, so the power is 3 + 4 = 7 and the band above 3.5 Hz adds nothing.
            Assert.Equal(7, spectrum.BandPower(1.5, 4), 9);
            // 2.6 to 2.9 Hz lies inside bin 3, covering 0.3 of its 1 Hz width, so it gets 0.3 of
            // that bin's value 4.
            Assert.Equal(0.3 * 4, spectrum.BandPower(2.6, 2.9), 9);
            // a band from 0 Hz holds the whole DC bin
            Assert.Equal(6, spectrum.BandPower(0, 2.5), 9);
        }

        [Fact]
        public void PeakFrequencyOfABandHoldingNoBinIsZero()
        {
            var spectrum = new Spectrum(new[] { 1.0, 2, 3, 4 }, 4, 1.0);

            // both bounds within bin 3, and a lower bound above the upper one
            Assert.Equal(0, spectrum.PeakFrequency(3.2, 3.6));
            Assert.Equal(0, spectrum.PeakFrequency(3, 1));
        }

        [Fact]
        public void MonitorIcpChannelsGiveTheSystolicAndDiastolicIcp()
        {
            var dictionary = new VitalSignsDataDictionary();
            dictionary.Update(VitalSignsDeviceType.Philips_MDS, new SpiNumericData(SpiDataCode.ICP, default(SpiUnitCode))
            {
                TimeStamp = DateTime.UtcNow, Value = 15, SystolicValue = 20, DiastolicValue = 10
            });

            // The reading was stored with systolic 20, diastolic 10 and value 15, and ids 1061 and
            // 1062 must return 20 and 10, not the 15.
            Assert.Equal(20, dictionary.GetDataValue(1061));
            Assert.Equal(10, dictionary.GetDataValue(1062));
        }

        [Fact]
        public void VideoStartOfAFileWithoutSyncPointsGivesMinValue()
        {
            var pcPosition = DateTime.MinValue;

            // A file built from a name alone has no sync points, so position zero converts to
            // DateTime.MinValue; pcPosition is passed by reference and also starts at MinValue.
            Assert.Equal(DateTime.MinValue, new VideoFile("a.avi").VideoPosToFENVEZAPos(TimeSpan.Zero, ref pcPosition));
        }
    }
}
