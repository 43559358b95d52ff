/*
 * Code-behind for the montage list. Each time the control becomes visible, it asks its
 * MontageViewModel to select the current montage, so the list shows that montage whenever it
 * appears.
 */
using System.Windows;
using System.Windows.Controls;
using log4net;
using ralvaTra.Signum.ViewModels.Settings;

namespace ralvaTra.Signum.Controls.Settings.MontageGroup.MontageEditor
{
	/// <summary>
	/// Interaction logic for MontageListView.xaml
	/// </summary>
	public partial class MontageListView : UserControl
	{
        private static ILog _logger = LogManager.GetLogger(typeof(MontageListView));
		
        public MontageListView()
		{
			this.InitializeComponent();
			IsVisibleChanged+=_IsVisibleChanged;
		}

        private void _IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Acts only on a hidden-to-visible change; becoming hidden does nothing.
                if ((bool) e.NewValue == true && (bool)e.OldValue == false)
                {
                    var dataContext = DataContext as MontageViewModel;
                    if (dataContext != null)
                    {
                        dataContext.SelectCurrentMontage();
                    }

                }
            }
            catch (System.Exception exp)
            {
                // Errors are logged and swallowed, so a failed selection does not propagate out of
                // the visibility event.
                _logger.Error(exp);
            }
        }
	}
}
