/*
 * Holds the fixed choice lists for display and filter settings, each as an array of doubles, plus
 * unit captions for some of them. One shared instance is built on the first read of Current, and
 * later reads return it. The private constructor fills every list once. Every list is in ascending
 * order, and the two filter-cut lists start with NaN for the unchecked state.
 */
using ralvaTra.Localization;

namespace ralvaTra.Signum.Data
{
    public class FormatItems
    {
        #region singleton pattern
        private static FormatItems _instance = null;

        /// <summary>
        /// Lazily creates the shared instance on first access; there is no other way to get one,
        /// since the constructor is private.
        /// </summary>
        public static FormatItems Current
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new FormatItems();
                }

                return _instance;
            }
        }
        #endregion singleton pattern

        #region Fields

        /// <summary>
        /// The private setter only stops the array itself from being replaced; anyone holding the
        /// reference can still change elements, and that change is seen by every user of the shared
        /// instance.
        /// </summary>
        public double[] Sensitivities
        {
            get;
            private set;
        }
        public double[] Paperspeeds
        {
            get;
            private set;
        }

        public double[] PageDurations
        {
            get;
            private set;
        }

        public double[] PagingSpeeds
        {
            get;
            private set;
        }

        public double[] LowCuts
        {
            get;
            private set;
        }

        public double[] HighCuts
        {
            get;
            private set;
        }

        public double[] Deflections
        {
            get;
            private set;
        }

        /// <summary>
        /// Unit captions are read from Strings on every access rather than stored, so nothing here
        /// caches them.
        /// </summary>
        public string FilterUnit
        {
            get
            {
                return Strings.HzString;
            }
        }

        public string DeflectionUnit
        {
            get
            {
                return Strings.MmString;
            }
        }

        public string PageDurationUnit
        {
            get
            {
                return Strings.SecPageString;
            }
        }

        public string PagingSpeedUnit
        {
            get
            {
                return Strings.TimesString;
            }
        }

        #endregion Fields

        private FormatItems()
        {
            // Sixteen values from 10 to 20000, in ascending order.
            Sensitivities = new double[]
                           {
                                10.0,
                                20.0,
                                30.0,
                                50.0,
                                70.0,
                                100.0,
                                150.0,
                                200.0,
                                300.0,
                                500.0,
                                700.0,
                                1000.0,
                                2000.0,
                                5000.0,
                                10000.0,
                                20000.0
                           };

            // Nine values from 6 to 240, ascending.
            Paperspeeds = new double[]
                           {
                                6.0,
                                8.0,
                                10.0,
                                15.0,
                                20.0,
                                30.0,
                                60.0,
                                120.0,
                                240.0
                           };

            // Ten values from 5 to 120, ascending.
            PageDurations = new double[]
                            {
                                5.0,
                                10.0,
                                15.0,
                                20.0,
                                30.0,
                                40.0,
                                50.0,
                                60.0,
                                90.0,
                                120.0
                            };

            // Sixteen values from 1 to 200, ascending.
            PagingSpeeds = new double[]
                            {
                                1.0,
                                2.0,
                                3.0,
                                4.0,
                                5.0,
                                7.0,
                                10.0,
                                15.0,
                                25.0,
                                30.0,
                                40.0,
                                50.0,
                                75.0,
                                100.0,
                                150.0,
                                200.0
                            };

            // Index 0 is NaN and means no low cut. It matches
            // FilterExtensions.GetHighPass/GetLowPass, which return NaN when no filter is present.
            // Matching needs double.Equals or IndexOf, which treat NaN as equal to NaN; == never
            // does. The 11 real values follow in ascending order.
            LowCuts = new double[]
                        {
                                double.NaN,//when it is unchecked
                                0.01,
                                0.016,
                                0.1,
                                0.16,
                                0.3,
                                0.5,
                                1,
                                1.6,
                                2,
                                3,
                                5
                        };

            // Same layout as LowCuts: NaN at index 0 for unchecked, then 13 values from 10 to 500,
            // ascending.
            HighCuts = new double[]
                            {
                                double.NaN,//when it is unchecked
                                10,
                                15,
                                25,
                                30,
                                35,
                                40,
                                45,
                                50,
                                70,
                                100,
                                200,
                                300,
                                500
                            };

            // Nine values from 10 to 1000, ascending.
            Deflections = new double[]
                            {
                                10,
                                30,
                                50,
                                100,
                                200,
                                300,
                                400,
                                500,
                                1000
                            };
        }
    }
}
