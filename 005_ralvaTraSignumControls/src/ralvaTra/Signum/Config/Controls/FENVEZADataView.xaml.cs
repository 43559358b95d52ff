/*
 * A settings view for a database connection whose view model it creates itself. Focus leaving the
 * server combo box commits typed text: blank text is removed and a new name is added and selected.
 * Opening the server drop-down refreshes the server list. Opening the database drop-down first
 * commits the server text, then refreshes the database list only when a server is selected. The
 * password is copied by hand in both directions, on load and on each change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Signum.ViewModels;

namespace ralvaTra.Signum.Config.Controls
{
	/// <summary>
	/// Interaction logic for FENVEZADataView.xaml
	/// </summary>
	public partial class FENVEZADataView : UserControl
	{
		#region Construction

		/// <summary>
		/// The view creates its own view model; every handler below returns quietly when
		/// DataContext is not an FENVEZADataViewModel.
		/// </summary>
		public FENVEZADataView()
		{
			this.InitializeComponent();
			this.DataContext = new FENVEZADataViewModel();
		}

		#endregion

		#region Events

		#region PART_ServerList

		private void
		ComboBox_LostFocus
		(
			object				sender,
			RoutedEventArgs			e
		)
		{
			var
			model = this.DataContext as FENVEZADataViewModel;
			if( model == null )
			{
				return;
			}

			var combo = sender as ComboBox;
			var text = combo.Text;

			// Remove is called with the untrimmed text, so it only removes an entry that matches
			// that exact whitespace string. Text that is already in the list leaves
			// SelectedDBServer unchanged.
			if( text.Trim().Length == 0 )
			{
				model.Servers.Remove(text);
			}
			else
			if(! model.Servers.Contains(text) )
			{
				model.Servers.Add(text);
				model.SelectedDBServer = text;
			}
		}

		private void
		PasswordBox_PasswordChanged
		(
			object				sender,
			RoutedEventArgs			e
		)
		{
			var
			model = this.DataContext as FENVEZADataViewModel;
			if( model == null )
			{
				return;
			}

			var passwd = sender as PasswordBox;
			// PasswordBox.Password is not a dependency property, so it cannot be bound and is
			// copied on every change.
			model.DBPassword = passwd.Password;
		}

		private void
		ComboBox_DropDownOpened
		(
			object				sender,
			EventArgs			e
		)
		{
			var
			model = this.DataContext as FENVEZADataViewModel;
			if( model == null )
			{
				return;
			}

			// The server list is refreshed every time the drop-down opens.
			model.ExecuteRefreshServerList();
		}

		#endregion

		#region PART_DBList

		private void
		PART_DBList_DropDownOpened
		(
			object				sender,
			EventArgs			e
		)
		{
			// Commits a server name typed but not yet committed by a focus change before the
			// database list is fetched; the null args are not read by that handler.
			this.ComboBox_LostFocus(this.PART_ServerList, null);
			var
			model = this.DataContext as FENVEZADataViewModel;
			if( model == null )
			{
				return;
			}
			// IsNullOrWhiteSpace already covers null and empty; for example, "  " returns here
			// without a refresh.
			if( model.SelectedDBServer == null ||
			    String.IsNullOrWhiteSpace(model.SelectedDBServer) ||
			    String.IsNullOrEmpty(model.SelectedDBServer) )
			{
				return;
			}
			model.ExecuteRefreshDatabaseList();
		}

		#endregion

		#region PASSWORD BOX

		private void
		PasswordBox_Loaded
		(
			object				sender,
			RoutedEventArgs			e
		)
		{
			var
			model = this.DataContext as FENVEZADataViewModel;
			if( model == null )
			{
				return;
			}
			var box = sender as PasswordBox;
			// Setting Password raises PasswordChanged, which writes the same value back to the
			// model.
			box.Password = model.DBPassword;
		}

		#endregion

		#endregion
	}
}
