using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Toolbox.Utils;

using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Signum.Amplifiers.Controls;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels.Logics;
using log4net;

namespace ralvaTra.Signum.Amplifier.Trackit.ViewModels
{
    /// <summary>
    /// Kapselt die Funktionalitaet des Editierens der Verstaerkereinstellungen.
    /// </summary>
    public class GeneralAmplifierSetupViewModel : AmplifierSetupViewModel
    {
        private static ILog _logger = LogManager.GetLogger(typeof(GeneralAmplifierSetupViewModel));

        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="GeneralAmplifierSetupViewModel"/> Klasse.
        /// </summary>		
        public GeneralAmplifierSetupViewModel(ConfigCacheProxy configCache, PerspectiveSelector perspectiveSelector, RecorderProxy proxy)
            : base(configCache, perspectiveSelector, proxy)
        { }

        /// <summary>
        /// Liefert ob die Suche ueber das CMS angeboten wird.
        /// </summary>
        public override bool IsSearchingSupported 
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Liefert den Verbindungstyp der standardmaessig verwendet werden soll.
        /// </summary>
        public override AmplifierConnectionType DefaultConnectionType
        {
            get
            {
                // niederohmiger als Netzwerkkabel
                return AmplifierConnectionType.Usb;
            }
        }

        public override AmplifierConnectionType SupportedConnectionTypes
        {
            get { return AmplifierConnectionType.Usb; }
        }

        /// <summary>
        /// Searching is not supported, so nothing is found.
        /// </summary>
        public override AmplifierConnection[] SearchForAmplifier(AmplifierConnectionType type)
        {
            return new AmplifierConnection[0];
        }

        /// <summary>
        /// Erzeugt das UserControl fuer die Darstellung des Setup-Views.
        /// </summary>
        /// <returns>Das erzeugte UserControl.</returns>
        protected override UserControl _CreateSetupViewControl()
        {
            return new GeneralAmplifierSetupView();
        }

        protected override IEnumerable<SamplingRateViewModel> _GetSupportedCommonSamplingRates()
        {
            // The common rate offered is only the rate already stored in the setup, so it cannot
            // be changed here.
            return new[]
            {
                new SamplingRateViewModel(new SamplingRate(SelectedSetup.CommonSamplingRate.Numerator))
            };
        }

        /// <summary>
        /// Liefert die bei diesem Verstaerker im Standardmodus auswaehlbaren Abtastraten.
        /// </summary>
        /// <returns>Die verfuegbaen Abtastraten.</returns>
        protected override SamplingRateViewModel[] _GetSupportedSamplingRates()
        {
            // Each distinct sampling rate of the switched-on channels is offered once, in the
            // order first seen; with no channels on, the result is empty.
            var forSR = new List<int>();
            foreach (var channel in SelectedSetup.OnChannels)
            {
                if (!forSR.Contains(channel.SamplingRate.Numerator))
                    forSR.Add(channel.SamplingRate.Numerator);
            }
            var result = new SamplingRateViewModel[forSR.Count];
            for (var i = 0; i < forSR.Count; i++)
            {
                result[i] = new SamplingRateViewModel(new SamplingRate(forSR[i]));
            }
            return result;
        }

        /// <summary>
        /// Wird aufgerufen, wenn sich das evtl. setBelongTo welches auch das VM beeinflusst hat.
        /// </summary>
        protected override void _OnSelectedSetupChanged()
        {
            // Without an amplifier there are no inputs to build, so the base handling is skipped.
            if (SelectedSetup.Amplifier == null) return;
 
            base._OnSelectedSetupChanged();
        }
    }
}
