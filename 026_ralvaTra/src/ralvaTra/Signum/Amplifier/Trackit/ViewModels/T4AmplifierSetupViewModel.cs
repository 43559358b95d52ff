using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using TrackIt;
using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Signum.Amplifier.Trackit.Controls;
using ralvaTra.Signum.Amplifiers.Controls;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Amplifier.Trackit.ViewModels;
using ralvaTra.Signum.ViewModels.Logics;
using log4net;

namespace ralvaTra.Signum.Amplifier.Trackit.ViewModels
{
    internal class T4A_AmplifierSetupViewModel : T4AmplifierSetupViewModel
    {
        private static ILog _logger = LogManager.GetLogger(typeof(T4A_AmplifierSetupViewModel));
        public T4A_AmplifierSetupViewModel(ConfigCacheProxy configCache, PerspectiveSelector perspectiveSelector, RecorderProxy proxy)
            : base(configCache, perspectiveSelector, proxy)
        { }

        /// <summary>
        /// Liefert die Port-Bezeichnung fuer das erzeugte Test-Signal.
        /// </summary>
        protected override string _AmplifierSearchName
        {
            get
            {
                // T4A differs from T4 only in this search name and in its view.
                return "T4A";
            }
        }

        /// <summary>
        /// Erzeugt das UserControl fuer die Darstellung des Setup-Views.
        /// </summary>
        /// <returns>Das erzeugte UserControl.</returns>
        protected override UserControl _CreateSetupViewControl()
        {
            return new T4A_AmplifierSetupView();
        }
    }

    internal class T4AmplifierSetupViewModel : R40AmplifierSetupViewModel
    {
        private static ILog _logger = LogManager.GetLogger(typeof(T4AmplifierSetupViewModel));
		public T4AmplifierSetupViewModel(ConfigCacheProxy configCache, PerspectiveSelector perspectiveSelector, RecorderProxy proxy)
            : base(configCache, perspectiveSelector, proxy)
        { }

        protected override FTDIConnection _GetFTDIConnetion()
        {
            return new T4FTDIConnection();
        }

        /// <summary>
        /// Liefert den String nach dem auf seriell gesucht werden soll.
        /// </summary>
        protected override string _GetAmplifierSearchString()
        {
            // Serial devices are looked for by this text.
            return "LifeLines";
        }

        /// <summary>
        /// Liefert die Port-Bezeichnung fuer das erzeugte Test-Signal.
        /// </summary>
        protected override string _AmplifierSearchName
        {
            get
            {
                return "T4";
            }
        }


        /// <summary>
        /// Erzeugt das UserControl fuer die Darstellung des Setup-Views.
        /// </summary>
        /// <returns>Das erzeugte UserControl.</returns>
        protected override UserControl _CreateSetupViewControl()
        {
            return new T4AmplifierSetupView();
        }
    }

    internal class T4_68AmplifierSetupViewModel : T4AmplifierSetupViewModel
    {
        public T4_68AmplifierSetupViewModel(ConfigCacheProxy configCache, PerspectiveSelector perspectiveSelector, RecorderProxy proxy)
            : base(configCache, perspectiveSelector, proxy)
        { }
        /// <summary>
        /// Erzeugt das UserControl fuer die Darstellung des Setup-Views.
        /// </summary>
        /// <returns>Das erzeugte UserControl.</returns>
        protected override UserControl _CreateSetupViewControl()
        {
            return new T4_68AmplifierSetupView();
        }
        /// <summary>
        /// Liefert die Ausrichtung des Bereichs in dem die Abtastrate und DC Einstellung steht.
        /// </summary>
        public override Orientation SamplingRateAndDCViewOrientation { get { return Orientation.Horizontal; } }
    }

    internal class T4_ICUAmplifierSetupViewModel : T4AmplifierSetupViewModel
    {
        public CollectionViewSource _FENVEZAHeadInputsViewSource;
        public CollectionViewSource _FENVEZAExtraInputsViewSource;

        public T4_ICUAmplifierSetupViewModel(ConfigCacheProxy configCache, PerspectiveSelector perspectiveSelector, RecorderProxy proxy)
            : base(configCache, perspectiveSelector, proxy)
        {
            // Both views share FENVEZAInputs and are sorted by input order, so each shows the same
            // inputs in the same sequence.
            this._FENVEZAHeadInputsViewSource = new CollectionViewSource();
            this._FENVEZAHeadInputsViewSource.Source = FENVEZAInputs;
            _FENVEZAHeadInputsViewSource.Filter += _onlyHead;
            _FENVEZAHeadInputsViewSource.SortDescriptions.Add(new SortDescription("AmplifierInputOrder", ListSortDirection.Ascending));

            this._FENVEZAExtraInputsViewSource = new CollectionViewSource();
            this._FENVEZAExtraInputsViewSource.Source = FENVEZAInputs;
            _FENVEZAExtraInputsViewSource.Filter += _onlyExtra;
            _FENVEZAExtraInputsViewSource.SortDescriptions.Add(new SortDescription("AmplifierInputOrder", ListSortDirection.Ascending));
        }

        /// <summary>
        /// Erzeugt das UserControl fuer die Darstellung des Setup-Views.
        /// </summary>
        /// <returns>Das erzeugte UserControl.</returns>
        protected override UserControl _CreateSetupViewControl()
        {
            return new T4_ICUAmplifierSetupView();
        }

        private void _onlyHead(object sender, FilterEventArgs e)
        {
            var input = e.Item as SetupFENVEZAChannelViewModel;
            if(input != null)
            {
                // Inputs with an order of 11 or more count as head inputs; below 11 they go to the
                // extra view, so each input appears in exactly one of the two views.
                if (input.AmplifierInputOrder < 11)
                {
                    e.Accepted = false;
                }
                else
                {
                    e.Accepted = true;
                }
            }
        }

        private void _onlyExtra(object sender, FilterEventArgs e)
        {
            // Items that are not FENVEZA input view models are left at the filter's default
            // acceptance.
            var input = e.Item as SetupFENVEZAChannelViewModel;
            if(input != null)
            {
                if (input.AmplifierInputOrder < 11)
                {
                    e.Accepted = true;
                }
                else
                {
                    e.Accepted = false;
                }
            }
        }

        /// <summary>
        /// Get and set FENVEZAHeadInputsViewSource
        /// </summary>
        public CollectionViewSource FENVEZAHeadInputsViewSource
        {
            get
            {
                return _FENVEZAHeadInputsViewSource;
            }

            set
            {
                _FENVEZAHeadInputsViewSource = value;
            }
        }

        /// <summary>
        /// Get and set FENVEZAExtraInputsViewSource
        /// </summary>
        public CollectionViewSource FENVEZAExtraInputsViewSource
        {
            get
            {
                return _FENVEZAExtraInputsViewSource;
            }

            set
            {
                _FENVEZAExtraInputsViewSource = value;
            }
        }
    }
}
