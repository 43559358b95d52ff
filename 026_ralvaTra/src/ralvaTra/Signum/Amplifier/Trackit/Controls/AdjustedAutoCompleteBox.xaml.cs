/*
 * Extends the AutoCompleteBox base so the suggestion popup opens on focus or click with the text
 * selected, lists every item until a key other than Tab or Shift is typed, pages with Left and
 * Right, and closes on Escape or Return. OnApplyTemplate must run first, since it fills the text
 * box, popup and list box fields the handlers use.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ralvaTra.Signum.Amplifier.Trackit.ViewModels;

namespace ralvaTra.Signum.Amplifier.Trackit.Controls
{
	internal class AdjustedAutoCompleteBox: AutoCompleteBox
	{
		/// <summary>
		/// Prefix length zero and no filtering let the popup list every item as soon as it opens,
		/// before anything is typed.
		/// </summary>
		public AdjustedAutoCompleteBox()
		{
			GotFocus += AdjustedAutoCompleteBox_GotFocus;
			LostFocus += AdjustedAutoCompleteBox_LostFocus;

			MinimumPrefixLength = 0;
			FilterMode = AutoCompleteFilterMode.None;
		}

		private Popup _popup;
		private TextBox _textBox;
		private ListBox _listBox;
		/// <summary>
		/// Set by a left mouse press and cleared by the next GotFocus, so focus gained through a
		/// click skips the select-all and opening the mouse handler already did.
		/// </summary>
		private bool _mousePressBeforeGotFocus;

		public bool IsPopupOpen
		{
			get { return (bool)GetValue(IsPopupOpenProperty); }
			set { SetValue(IsPopupOpenProperty, value); }
		}
		
		public bool IsOn
		{
			get { return (bool)GetValue(IsOnProperty); }
			set { SetValue(IsOnProperty, value); }
		}
		
		public int MaxLength
		{
			get { return (int)GetValue(MaxLengthProperty); }
			set { SetValue(MaxLengthProperty, value); }
		}

		public static readonly DependencyProperty IsPopupOpenProperty = DependencyProperty.Register("IsPopupOpen", typeof(bool), typeof(AdjustedAutoCompleteBox));
		
		public static readonly DependencyProperty IsOnProperty = DependencyProperty.Register("IsOn", typeof(bool), typeof(AdjustedAutoCompleteBox));
		
		public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register("MaxLength", typeof(int), typeof(AdjustedAutoCompleteBox), null);


		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			try
			{
				// Acts only on a false-to-true change of IsOn while the text is empty; IsOn is
				// reset to false later on the dispatcher so the next true assignment counts as a
				// change again.
				if ((e.Property == IsOnProperty) && (bool)e.NewValue && !(bool)e.OldValue && string.IsNullOrEmpty(Text))
				{
					_popup.IsOpen = true;
					Dispatcher.BeginInvoke(new Action(() => IsOn = false));
					Focus();
				}
				base.OnPropertyChanged(e);
			}
			catch (Exception)
			{
			}

		}
		private void AdjustedAutoCompleteBox_GotFocus(object sender, RoutedEventArgs e)
		{
			if (!_mousePressBeforeGotFocus)
			{
				_textBox.SelectAll();
				_popup.IsOpen = true;
			}
			_mousePressBeforeGotFocus = false;
		}

		private void AdjustedAutoCompleteBox_LostFocus(object sender, RoutedEventArgs e)
		{
			if (!HasFocus() && _popup.IsOpen)
				_popup.IsOpen = false;
			FilterMode = AutoCompleteFilterMode.None;

			string tempCopy = Text;
			// Setting a different value and then the saved one raises two Text changes, so
			// whatever reacts to Text runs again although the final value is unchanged.
			Text = ".";
			Text = tempCopy;
		}

		protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			Path mouse = Mouse.DirectlyOver as Path;
			// A press while focused with the popup open closes it, unless the pointer is directly
			// over a Path; a press with the popup closed selects the text, clears the list
			// selection and opens it.
			if (HasFocus() && _popup.IsOpen && mouse == null)
			{
				_popup.IsOpen = false;
			}
			else if (!_popup.IsOpen)
			{
				_textBox.SelectAll();
				if (_listBox.SelectedItem != null)
					_listBox.SelectedItem = null;
				_popup.IsOpen = true;
			}
			_mousePressBeforeGotFocus = true;

			base.OnPreviewMouseLeftButtonDown(e);
		}

		// The first item's container gives the row height, read from its first visual child
		// when that is a Border; otherwise null.
		private Border _GetFirstItemBorder()
		{
			var container = _listBox.ItemContainerGenerator.ContainerFromItem(_listBox.Items[0]) as ListBoxItem;
			var element = container != null && VisualTreeHelper.GetChildrenCount(container) > 0 ? VisualTreeHelper.GetChild(container, 0) : null;
			return element as Border;
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (e.Key == Key.Right && _listBox != null)
			{
				if (_listBox.HasItems && _listBox.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
				{
					var border = _GetFirstItemBorder();

					if (border != null)
					{
						var itemHeight = border.ActualHeight;

						// Right moves down by one page of fully visible rows: a 200 high list with
						// 24 high rows gives floor(8.33) = 8, so index 3 becomes 11, and nothing
						// moves if that index would reach Items.Count.
						var numVisibleItems = (int)Math.Floor(_listBox.ActualHeight / itemHeight);
						if (_listBox.SelectedIndex + numVisibleItems < _listBox.Items.Count)
							_listBox.SelectedIndex = _listBox.SelectedIndex + numVisibleItems;
					}
				}
			}
			if (e.Key == Key.Left && _listBox != null)
			{
				if (_listBox.HasItems && _listBox.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
				{
					var border = _GetFirstItemBorder();
					if (border != null)
					{
						var itemHeight = border.ActualHeight;

						var numVisibleItems = (int)Math.Floor(_listBox.ActualHeight / itemHeight);
						
						// Left moves up by the same page size only when a full page lies above:
						// with 8 rows, index 10 becomes 2 and index 5 stays.
						if (_listBox.SelectedIndex >= numVisibleItems)
							_listBox.SelectedIndex = _listBox.SelectedIndex - numVisibleItems;
					}
				}
			}
			if (e.Key != Key.Tab && e.Key != Key.LeftShift && e.Key != Key.RightShift)
				FilterMode = AutoCompleteFilterMode.StartsWith;
			if (e.Key == Key.Escape)
			{
				_popup.IsOpen = false;
				// restore from modelview
				var model = DataContext as SetupChannelViewModel;
				if (model!= null) _textBox.Text = model.LabelName ?? "";
			}
			if (e.Key == Key.Return)
			{
				_popup.IsOpen = false;
			}

			base.OnKeyDown(e);
		}

		public override void OnApplyTemplate()
		{
			try
			{
				base.OnApplyTemplate();

				_textBox = GetTemplateChild("Text") as TextBox;
				_popup = GetTemplateChild("Popup") as Popup;

				if (_popup != null)
				{
					var child = _popup.Child as Grid;
					if (child != null)
					{
						// The list box is found by template shape: the popup's Grid, its first
						// child Border, that Border's inner Border, and that Border's child.
						var border2 = (((child.Children[0] as Border)).Child as Border);
						if (border2 != null)
						{
							var child2 = border2.Child;
							_listBox = child2 as ListBox;
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
