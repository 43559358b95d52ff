/*
 * Exposes two show flags, one for the panel and one for the event palette, each with a command
 * that toggles it. Neither flag is stored in this class: each one reads and writes the inverted
 * collapsed setting on LocalUIConfiguration.Current, so the value lives in that shared
 * configuration object.
 */
using ralvaTra.Patient.Data;
using Toolbox.Utils;

namespace ralvaTra.Signum.ViewModels
{
    public class PanelViewModel : SignumViewModelBase
    {
        private bool _showPanel;

        public Command CollapsePanelCommand { get; private set; }
        public Command CollapseEventPaletteCommand { get; private set; }

        public PanelViewModel(SignumStateManager state) : base(state)
        {
            this.CollapsePanelCommand = new Command(this._CanCollapsePanel, this._ExecuteCollapsePanel);
            this.CollapseEventPaletteCommand = new Command(this._CanCollapseEventPalette, this._ExecuteCollapseEventPalette);
        }


        /// <summary>
        /// Always returns true, so the collapse command is always enabled. The event palette
        /// command behaves the same way.
        /// </summary>
        private bool _CanCollapsePanel()
        {
            return true;
        }


        private void _ExecuteCollapsePanel()
        {
            // Toggles through the property, so the inverted configuration value is written and
            // ShowPanel is notified.
            this.ShowPanel = !this.ShowPanel;
        }

        private bool _CanCollapseEventPalette()
        {
            return true;
        }


        private void _ExecuteCollapseEventPalette()
        {
            this.ShowEventPalette = !this.ShowEventPalette;
        }


        public bool ShowEventPalette
        {
            // Inverted mapping: collapsed true reads as ShowEventPalette false, and setting
            // ShowEventPalette true stores collapsed false.
            get { return !LocalUIConfiguration.Current.IsEventPaletteCollapsed; }
            set
            {
                LocalUIConfiguration.Current.IsEventPaletteCollapsed = !value;
                this._SendPropertyChanged("ShowEventPalette");
            }
        }


        public bool ShowPanel
        {
            get { return !LocalUIConfiguration.Current.IsPanelCollapsed; }
            set
            {
                LocalUIConfiguration.Current.IsPanelCollapsed = !value;
                this._SendPropertyChanged("ShowPanel");
            }
        }
    }
}
