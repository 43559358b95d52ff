/*
 * Code-behind and a converter for a dialog that copies perspectives between local and server
 * lists. Each selection change refreshes the multi-bindings on the two copy buttons. The converter
 * then turns both current selections into one SelectedPerspectiveItemsForSync object, which the
 * buttons use as their command parameter.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels.Settings;
using Toolbox.Utils.UITools;

namespace ralvaTra.Acquire.Controls
{
	/// <summary>
	/// 	A view for synchronizing perspectives between client and server
	/// </summary>
	public partial class SyncPerspectivesView : UserControl
	{
		public SyncPerspectivesView()
		{
			InitializeComponent();
		}

		private void _PerspectivesListOnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Refreshing the targets by hand reruns the converter, so each button's parameter
			// reflects the new selection.
			BindingOperations.GetMultiBindingExpression(CopyToServerButton, ButtonBase.CommandParameterProperty).UpdateTarget();
			BindingOperations.GetMultiBindingExpression(CopyToLocalButton, ButtonBase.CommandParameterProperty).UpdateTarget();
		}

		private void PART_Close_Click(object sender, RoutedEventArgs e)
		{
			UITools.GetParentWindow(this).DialogResult = false;
			UITools.GetParentWindow(this).Close();
		}
	}

	/// <summary>
	/// 	Multiple-value converter that converts selected perspectives from two lists into an instance of
	///		ServerSettingsSyncViewModel.SelectedPerspectiveItemsForSync
	/// </summary>
	internal class SyncPerspectivesConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// values[0] is the local selection and values[1] the remote one. Each must be
			// enumerable and hold only PerspectiveLastUpdated items, or the cast throws. ToList
			// copies the selection as it is right now.
			var selectedLocalSettings = ((IEnumerable)values[0]).Cast<PerspectiveLastUpdated>().ToList();
			var selectedRemoteSettings = ((IEnumerable)values[1]).Cast<PerspectiveLastUpdated>().ToList();

			return new SelectedPerspectiveItemsForSync()
			{
				SelectedLocalSettings = selectedLocalSettings,
				SelectedRemoteSettings = selectedRemoteSettings
			};
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
