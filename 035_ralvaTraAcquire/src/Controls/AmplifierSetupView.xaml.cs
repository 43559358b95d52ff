/*
 * Hosts the setup control of the amplifier selected in the AmplifierSelectViewModel held as data
 * context, showing it in PART_AmpSetup. When a data context of that type arrives, it subscribes to
 * the view model's PropertyChanged and fills the host if it is still empty. After that, each
 * SelectedAmplifier change swaps the content. The content is always placed through the dispatcher,
 * and any exception there is logged and rethrown.
 */
namespace ralvaTra.Acquire.Controls
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using ralvaTra.Acquire.ViewModels;
    using log4net;

    public partial class AmplifierSetupView : UserControl
    {
        private static readonly ILog _logger = LogManager.GetLogger( typeof( AmplifierSetupView ) );

        public AmplifierSetupView()
        {
            this.InitializeComponent();
            DataContextChanged += AmplifierSetupView_DataContextChanged;
        }

        private void AmplifierSetupView_DataContextChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
            if (e.NewValue is AmplifierSelectViewModel)
            {
                var avm = (AmplifierSelectViewModel)e.NewValue;
                avm.PropertyChanged += AmplifierSelectPropertyChanged;

                // Only fills an empty host, so a view that already shows a control keeps it until
                // SelectedAmplifier changes.
                if (PART_AmpSetup.Content == null)
                {
                    if (avm?.SelectedAmplifier?.SetupViewControl != null)
                    {
                        this._CreateAmplifierView();
                    }
                }
            }
        }

        private void AmplifierSelectPropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            if (e.PropertyName == "SelectedAmplifier")
            {
                this._CreateAmplifierView();
            }
        }

        private void _CreateAmplifierView()
        {
            try
            {
                // Invoke runs the assignment on the control's dispatcher thread and blocks until
                // it is done.
                Dispatcher.Invoke( () =>
                                   {
                                       PART_AmpSetup.Content = ( this.DataContext as AmplifierSelectViewModel )?.SelectedAmplifier?.SetupViewControl;
                                   } );
            }
            catch (Exception ex)
            {
                _logger.Error( ex );
                throw;
            }
        }
    }
}
