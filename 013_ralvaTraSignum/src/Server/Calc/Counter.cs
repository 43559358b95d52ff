/*
 * Tallies how each detected beat was classified. It keeps lifetime totals plus a sliding window of
 * the latest classifications, so the caller can read a fraction for each category. Each AddToBin
 * call raises one total and one window count, and appends a flag to each of the five parallel
 * history lists. Once the window grows past BinLength, the oldest flag is dropped from every list
 * and subtracted from its window count. GetBinValues divides each window count by the window
 * length, and IsReady turns true on the first overflow. The remaining public counters are raised
 * directly by the caller.
 */
using System.Collections.Generic;
using System;
using log4net;
using ralvaTra.Signum.Server.Processors;

namespace ralvaTra.Signum.Server.Calc
{
    /// <summary>
    /// The class <c>Counter</c> is created by <c>PeakDetection</c>.
    /// It is supposed to count the number of peaks according to certain rules.
    /// The rules are hard coded. This class could be improved and made more general.
    /// </summary>
    public class Counter
    {
        private static ILog _logger = LogManager.GetLogger(typeof(Counter));
        /// <summary>
        /// Lifetime totals; unlike the window counts below, these never decrease.
        /// </summary>
        public int Main;
        public int Peaks;
        public int ZeroThresholds;
        public int NoPeaks;
        public int NoAbovePeaks;
        public int NoAboveDerivPeaks;
        public int TooLargePeak;
        public int OnlyOnePeak;
        public int OneMatchingDeriv;
        public int MatchingDeriv;
        public int NoMatchingDeriv;
        /// <summary>
        /// Five parallel histories with one flag per AddToBin call. At most one of the five is true
        /// at any position, and all five always have the same length, which is why only
        /// LastTooLargePeak.Count is checked for overflow.
        /// </summary>
        public List<bool> LastTooLargePeak = new List<bool>();
        public List<bool> LastOnlyOnePeak = new List<bool>();
        public List<bool> LastOneMatchingDeriv = new List<bool>();
        public List<bool> LastMatchingDeriv = new List<bool>();
        public List<bool> LastNoMatchingDeriv = new List<bool>();
        /// <summary>
        /// Number of true flags currently held in the matching Last list.
        /// </summary>
        private int _countBinTooLarge;
        private int _countBinOnlyOne;
        private int _countBinOneMatchingDeriv;
        private int _countBinMatchingDeriv;
        private int _countBinNoMatchingDeriv;
        /// <summary>
        /// Set on the first window overflow and never cleared afterwards.
        /// </summary>
        private bool _isReady;
        private PanTompkinsParam _param;

        public Counter(PanTompkinsParam param)
        {
            Main = 0;
            Peaks = 0;
            ZeroThresholds = 0;
            NoPeaks = 0;
            NoAbovePeaks = 0;
            NoAboveDerivPeaks = 0;
            TooLargePeak = 0;
            OnlyOnePeak = 0;
            OneMatchingDeriv = 0;
            MatchingDeriv = 0;
            NoMatchingDeriv = 0;
            _param = param;
        }

        public bool IsReady => _isReady;

        /// <summary>
        /// Example with BinLength 3: after TooLargePeak and then three OnlyOnePeak calls, the lists
        /// reach length 4. The leading TooLargePeak flag is dropped, leaving window counts of 0 for
        /// TooLargePeak and 3 for OnlyOnePeak.
        /// </summary>
        public void AddToBin(string name)
        {
            if (name.Equals("TooLargePeak"))
            {
                _countBinTooLarge++;
                TooLargePeak++;
            }
            else if (name.Equals("OnlyOnePeak"))
            {
                _countBinOnlyOne++;
                OnlyOnePeak++;
            }
            else if (name.Equals("OneMatchingDeriv"))
            {
                _countBinOneMatchingDeriv++;
                OneMatchingDeriv++;
            }
            else if (name.Equals("MatchingDeriv"))
            {
                _countBinMatchingDeriv++;
                MatchingDeriv++;
            }
            else if (name.Equals("NoMatchingDeriv"))
            {
                _countBinNoMatchingDeriv++;
                NoMatchingDeriv++;
            }
            else
            {
                // An unrecognized name still appends a false flag to every list below, so it takes
                // a window slot without counting in any category.
                _logger.Error("We only have bins for the four differently detected peaks");
            }
            LastTooLargePeak.Add(name.Equals("TooLargePeak"));
            LastOnlyOnePeak.Add(name.Equals("OnlyOnePeak"));
            LastOneMatchingDeriv.Add(name.Equals("OneMatchingDeriv"));
            LastMatchingDeriv.Add(name.Equals("MatchingDeriv"));
            LastNoMatchingDeriv.Add(name.Equals("NoMatchingDeriv"));
            if (LastTooLargePeak.Count > _param.BinLength)
            {
                _isReady = true;
                // Each oldest flag must be read before RemoveAt(0) discards it; otherwise the
                // window count would keep a flag that has already left the window.
                _RemoveOldest(LastTooLargePeak, ref _countBinTooLarge);
                _RemoveOldest(LastOnlyOnePeak, ref _countBinOnlyOne);
                _RemoveOldest(LastOneMatchingDeriv, ref _countBinOneMatchingDeriv);
                _RemoveOldest(LastMatchingDeriv, ref _countBinMatchingDeriv);
                _RemoveOldest(LastNoMatchingDeriv, ref _countBinNoMatchingDeriv);
                LastTooLargePeak.RemoveAt(0);
                LastOnlyOnePeak.RemoveAt(0);
                LastOneMatchingDeriv.RemoveAt(0);
                LastMatchingDeriv.RemoveAt(0);
                LastNoMatchingDeriv.RemoveAt(0);

            }
        }

        private void _RemoveOldest(List<bool> list, ref int countBin)
        {
            if (list[0])
                countBin = countBin - 1;
        }

        /// <summary>
        /// Once the window has overflowed, the lists hold exactly BinLength entries, so n equals
        /// the list length in every case. Before that, fractions are taken over the entries seen so
        /// far, so 2 hits in 4 entries gives 0.5. All five results are 0 when nothing has been
        /// added.
        /// </summary>
        public void GetBinValues(out double tooLarge, out double onlyOne, out double onlyOneDeriv, out double matchingDeriv, out double noMatchingDeriv)
        {
            if (LastTooLargePeak.Count > 0)
            {
                int n = Math.Min(LastTooLargePeak.Count, _param.BinLength);
                tooLarge = (double)_countBinTooLarge / (double)n;
            }
            else
            {
                tooLarge = 0;
            }
            if (LastOnlyOnePeak.Count > 0)
            {
                int n = Math.Min(LastOnlyOnePeak.Count, _param.BinLength);
                onlyOne = (double)_countBinOnlyOne / (double)n;
            }
            else
            {
                onlyOne = 0;
            }
            if (LastOneMatchingDeriv.Count > 0)
            {
                int n = Math.Min(LastOneMatchingDeriv.Count, _param.BinLength);
                onlyOneDeriv = (double)_countBinOneMatchingDeriv / (double)n;
            }
            else
            {
                onlyOneDeriv = 0;
            }
            if (LastMatchingDeriv.Count > 0)
            {
                int n = Math.Min(LastMatchingDeriv.Count, _param.BinLength);
                matchingDeriv = (double)_countBinMatchingDeriv / (double)n;
            }
            else
            {
                matchingDeriv = 0;
            }
            if (LastNoMatchingDeriv.Count > 0)
            {
                int n = Math.Min(LastNoMatchingDeriv.Count, _param.BinLength);
                noMatchingDeriv = (double)_countBinNoMatchingDeriv / (double)n;
            }
            else
            {
                noMatchingDeriv = 0;
            }
        }

        /// <summary>
        /// Drops the history lists; AddToBin and GetBinValues cannot be used afterwards.
        /// </summary>
        public void Dispose()
        {
            LastTooLargePeak = null;
            LastOnlyOnePeak = null;
            LastOneMatchingDeriv = null;
            LastMatchingDeriv = null;
            LastNoMatchingDeriv = null;
        }

    }
}
