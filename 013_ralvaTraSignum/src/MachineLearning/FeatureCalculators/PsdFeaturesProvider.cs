/*
 * Supplies the hooks AFeaturesProvider uses to produce spectrum features: a spectrum data
 * supplier, the settings loaded into it, the calculator, a pass-through scale and the packet
 * timestamp. _SetInfo loads a fixed five-trace review montage, one band-pass channel control and a
 * spectrum setup into each supplier. The features themselves come from PsdFeatureCalculator.
 */
using ralvaTra.Signum.Data;
using static ralvaTra.Signum.Data.ContextTypes;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Server;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ralvaTra.Signum.MachineLearning.FeatureCalculators
{
    public class PsdFeaturesProvider : AFeaturesProvider<SpectrumPacket>
    {
        
        private SpectrumInfo _GetSpectrum()
        {
            return new SpectrumInfo() { DetrendType = Detrend.Average, FrequencyResolution = 0.1, Overlap = 0.0, WindowType = WindowType.Hamming };
        }

        private AllChannelControl _GetAcc()
        {
            var filters = new Filter[]
            {
                new Filter(FilterTypes.BandPass, 0.1, 40.0)
            };

            return new AllChannelControl(100.0, 100.0, filters);
        }

        private Montage _GetMontage()
        {
            
            var traces = new List<MontageTrace>();
            traces.Add(new MontageTrace("C3", "M2"));
            traces.Add(new MontageTrace("C4", "M1"));
            traces.Add(new MontageTrace("E1", "M2"));
            traces.Add(new MontageTrace("E2", "M1"));
            // Chin gets an empty reference, unlike the four traces before it, which each pair a
            // channel with a mastoid.
            traces.Add(new MontageTrace("Chin", ""));

            // A new Guid is made on every call, so each supplier receives a montage with a
            // different id.
            return new Montage("SleepTrainingMontage", Guid.NewGuid(), MontageTypeId.ReviewMontage, traces.ToArray(), 0);
        }


        protected override DataSupplier _GetDataSupplier(IDataAccess exam)
        {
            return new DataSupplier(DataSupplierTypes.SpectrumDataSupplier, MontageTypeId.ReviewMontage);
        }

        protected override void _SetInfo(DataSupplier supplier)
        {
            // Montage, channel control and spectrum settings are all set on the supplier before
            // the base class uses it.
            supplier.SetInfo(_GetMontage());
            supplier.SetInfo(_GetAcc());
            supplier.SetInfo(_GetSpectrum());
        }

        /// <summary>
        /// Features are passed on unchanged.
        /// </summary>
        protected override double[] _Scale(double[] p) => p;

        protected override FeatureCalculatorBase _GetFeatureCalculator()
        {
            return new PsdFeatureCalculator();
        }

        protected override DateTime _GetTimeStamp(IPacket packet)
        {
            // A packet that is not a SpectrumPacket leaves spectrum null, and reading Timestamp
            // then throws.
            var spectrum = packet as SpectrumPacket;
            return spectrum.Timestamp;
        }


    }
}
