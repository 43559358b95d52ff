/*
 * Hosts the stack of panel items beside a trace, with commands that pop single panels out into
 * their own windows through the exam container service and put them back when those windows close.
 * Pop-out runs PrePopOut, frees the height, checks and hides the toggle, removes the panel from
 * its StackPanel and hands it to PopoutChild. Closing the window runs the matching pop-in steps
 * and reinserts the panel after its toggle, or at index 1 for video panels. Drag handlers choose
 * the cursor, and scrolling refreshes the video players that are visible.
 */
using ralvaTra.Patient.CommonUI;
using ralvaTra.Signum.Controls.Video;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;
using ralvaTra.Signum.ViewModels.Video;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using Toolbox.Utils;
using Toolbox.VideoControl;

namespace ralvaTra.Signum.Controls.TraceControls.Panels
{
	/// <summary>
	/// Subtracts the system vertical scroll bar width from a double, clamped at 0. For example,
	/// with a bar width of 17, 300 gives 283 and 10 gives 0. Input that is not a double gives NaN.
	/// </summary>
	class RemoveScrollbarWidthConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value is double)
			{
				return Math.Max(0, ((double)value) - SystemParameters.VerticalScrollBarWidth);
			}
			return double.NaN;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	public class PanelItemAvailableVisibilityConverter : IMultiValueConverter
	{
		/// <summary>
		/// Treats values[0] as the availability flag and values[1] as the settings flag, each
		/// parsed from its ToString. A parameter of "Invert" flips only the settings flag, and the
		/// result is Visible only when both flags end up true. For example, true and false with
		/// Invert gives Visible, and an unparseable value gives Collapsed.
		/// </summary>
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			bool invert = false;
			if (parameter != null && parameter.ToString() == "Invert")
			{
				invert = true;
			}

			if (bool.TryParse(values[0].ToString(), out bool isAvailable) && bool.TryParse(values[1].ToString(), out bool isAvailableDueToSettings))
			{
				if (invert)
					isAvailableDueToSettings = !isAvailableDueToSettings;

				if (!isAvailableDueToSettings)
					return Visibility.Collapsed;

				return isAvailable ? Visibility.Visible : Visibility.Collapsed;
			}
			return Visibility.Collapsed;
		}
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// Interaction logic for PanelItems.xaml
	/// </summary>
	public partial class PanelItems : UserControl
	{
		public static readonly DependencyProperty StateProperty = DependencyProperty.Register("State",
			typeof(SignumStateManager),
			typeof(PanelItems)
			);

		public SignumStateManager State
		{
			get { return (SignumStateManager)GetValue(StateProperty); }
			set { SetValue(StateProperty, value); }
		}

		public static readonly DependencyProperty TraceInteractionProperty = DependencyProperty.Register("TraceInteraction",
			typeof(TraceInteraction),
			typeof(PanelItems)
			);

		/// <summary>
		/// PopoutVideo receives the panel to pop out as its command parameter, while the other
		/// commands each target one fixed named part.
		/// </summary>
		public Toolbox.Utils.CommandParam PopoutVideo { get; private set; }
		public ICommand PopoutEventList { get; private set; }
		public ICommand PopoutAmplitudeMap { get; private set; }
		public ICommand PopoutArtifact { get; private set; }
		public ICommand PopoutMeasurement { get; private set; }
		public ICommand PopoutTimeCursor { get; private set; }

		public TraceInteraction TraceInteraction
		{
			get { return (TraceInteraction)GetValue(TraceInteractionProperty); }
			set { SetValue(TraceInteractionProperty, value); }
		}

		private Point _startDragPoint;
		private bool _isDragging;
		protected const double _dragMinDistance = 1;
		/// <summary>
		/// True while a drag is over an element wired to _Enter and false after _Leave;
		/// _GiveFeedback chooses the cursor from it.
		/// </summary>
		private bool _isInRange;

		public PanelItems()
			: base()
		{
			_startDragPoint = new Point(-1, -1);
			_isDragging = false;
			_isInRange = false;

			_windows = new List<Window>();

			// Every command can always execute, and each execute delegate forwards to one of the
			// pop-out helpers below.
			PopoutVideo = new Toolbox.Utils.CommandParam(
				o =>
				{
					return true;
				}
			, o =>
			{
				_PopoutVideo(o);
			}
			);
			PopoutEventList = new Command(
				() =>
				{
					return true;
				}
			, _PopoutEventList
			);

			PopoutAmplitudeMap = new Command(
				() =>
				{
					return true;
				},
			_PopoutAmplitudeMap
			);

			PopoutArtifact = new Command(
				() =>
				{
					return true;
				},
			_PopoutArtifact
			);

			PopoutTimeCursor = new Command(
				() =>
				{
					return true;
				},
			_PopoutTimeCursor
			);

			// The commands are created before InitializeComponent so XAML bindings to these plain
			// properties find non-null values when the markup loads.
			InitializeComponent();
		}

		private List<Window> _windows;

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);

			// Runs only when the DataContext changes from a value to null. Dropping the cached
			// players makes the next scroll collect them afresh.
			if (e.Property == FrameworkElement.DataContextProperty && e.OldValue != null && e.NewValue == null)
			{
				//Clean up video stuff
				if (_videoPlayers != null)
				{
					_videoPlayers.Clear();
					_videoPlayers = null;
				}
			}
		}

		private void _PopoutTimeCursor()
		{
			_PopoutPanelItem(PART_TimeCursor);
		}

		private void _PopoutVideo(object videoPanelItem)
		{
			_PopoutVideoPanelItem((PanelItemBase)videoPanelItem);
		}

		private void _PopoutArtifact()
		{
			_PopoutPanelItem(PART_Artifacts);
		}

		private void _PopoutEventList()
		{
			_PopoutPanelItem(PART_EventList);
		}

		private void _PopoutAmplitudeMap()
		{
			_PopoutPanelItem(PART_AmplitudeMap);
		}


		/// <summary>
		/// Video panels are removed from whatever StackPanel is their parent rather than from
		/// PART_PanelItems, so Parent must be a StackPanel. PostPopOut runs in finally and sets
		/// IsPoppedOut even if an earlier step throws.
		/// </summary>
		private Window _PopoutVideoPanelItem(PanelItemBase content)
		{
			try
			{
				content.PrePopOut();
				// NaN lets the panel size to its popped-out window instead of keeping its in-panel
				// height.
				content.Height = double.NaN;
				content.TogglingElement.IsChecked = true;
				content.TogglingElement.Visibility = Visibility.Hidden;
				(content.Parent as StackPanel).Children.Remove(content);

				// PopoutChild creates the window that now owns the panel, sized from the panel's
				// popped-out size; the Closed handler is what brings the panel back.
				var child = ServiceContainer.Current.GetService<IExamContainerService>().PopoutChild(content, content.DesiredWidthPoppedOut, content.DesiredHeightPoppedOut);
				child.Closed += _VideoChildClosed;
				child.Title = content.Header;

				return child;
			}
			finally
			{
				content.PostPopOut();
			}
		}

		private Window _PopoutPanelItem(PanelItemBase content)
		{
			try
			{
				content.PrePopOut();
				content.Height = double.NaN;
				content.TogglingElement.IsChecked = true;
				content.TogglingElement.Visibility = Visibility.Hidden;
				PART_PanelItems.Children.Remove(content);

				// PopoutChild creates the window that owns the panel; _ChildClosed returns the
				// panel to PART_PanelItems when that window closes.
				var child = ServiceContainer.Current.GetService<IExamContainerService>().PopoutChild(content, content.DesiredWidthPoppedOut, content.DesiredHeightPoppedOut);
				child.Closed += _ChildClosed;
				child.Title = content.Header;

				return child;
			}
			finally
			{
				content.PostPopOut();
			}
		}

		private void _VideoChildClosed(object sender, EventArgs e)
		{
			// Recovers the panel from the closing window's content. That content is cleared before
			// reinsertion, because a WPF element can have only one logical parent.
			PanelItemBase content = (sender as Window).Content as PanelItemBase;
			try
			{
				content.PrePopIn();
				// Restores the panel's own in-panel height; for VideoPanel this is NaN, so the
				// panel sizes to its content.
				content.Height = content.DesiredHeightInPanel;
				content.TogglingElement.Visibility = Visibility.Visible;

				(sender as Window).Content = null;

				(content.TogglingElement.Parent as StackPanel).Children.Insert(1, content);
			}
			finally
			{
				content.PostPopIn();
			}
		}
		private void _ChildClosed(object sender, EventArgs e)
		{
			PanelItemBase content = (sender as Window).Content as PanelItemBase;
			try
			{
				content.PrePopIn();
				content.Height = content.DesiredHeightInPanel;
				content.TogglingElement.Visibility = Visibility.Visible;

				(sender as Window).Content = null;

				// Reinserts the panel directly after its toggle button; for example, a toggle at
				// index 4 puts the panel at 5, keeping each panel under its own header.
				PART_PanelItems.Children.Insert(PART_PanelItems.Children.IndexOf(content.TogglingElement) + 1, content);
			}
			finally
			{
				content.PostPopIn();
			}
		}

		/// <summary>
		/// Expanding or collapsing a tree item also selects it.
		/// </summary>
		private void _ItemCollapsed(object sender, RoutedEventArgs e)
		{
			(sender as TreeViewItem).IsSelected = true;
		}
		private void _ItemExpanded(object sender, RoutedEventArgs e)
		{
			(sender as TreeViewItem).IsSelected = true;
		}

		private void _Leave(object sender, DragEventArgs e)
		{
			_isInRange = false;
		}
		private void _Enter(object sender, DragEventArgs e)
		{
			_isInRange = true;
		}
		/// <summary>
		/// Outside any range the window cursor from resources is shown and default cursors are off.
		/// Inside a range the override is cleared and the default drag cursors apply.
		/// </summary>
		private void _GiveFeedback(object sender, GiveFeedbackEventArgs e)
		{
			if (!_isInRange)
			{
				Mouse.SetCursor((this.FindResource(SignumImages.WindowCursorKey) as Image).Cursor);
			}
			else
			{
				Mouse.SetCursor(null);
			}
			e.Handled = true;
			e.UseDefaultCursors = _isInRange;
		}

		/// <summary>
		/// Sets the attached hover flag on the tree item while a drag is over it; _MouseLeave
		/// clears it again.
		/// </summary>
		private void _MouseEnter(object sender, DragEventArgs e)
		{
			(sender as TreeViewItem).SetValue(CustomPropertyHelper.IsHoverOverProperty, true);
		}

		private void _MouseLeave(object sender, DragEventArgs e)
		{
			(sender as TreeViewItem).SetValue(CustomPropertyHelper.IsHoverOverProperty, false);
		}

		private List<Video.SingleVideoPlayer> _videoPlayers;
		/// <summary>
		/// Skipped until the scroll viewer has loaded. The first call collects the
		/// SingleVideoPlayer descendants and caches them, and each scroll then refreshes only the
		/// players that report themselves visible to the user.
		/// </summary>
		private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e) //watch for scrolling to refresh video players
		{
			if ((sender as FrameworkElement)?.IsLoaded == false)
			{
				return;
			}
			if (_videoPlayers == null)
			{
				_videoPlayers = VisualHelper.GetAllVisualChildren<Video.SingleVideoPlayer>(this, 2);
			}
			if (_videoPlayers == null)
				return;

			foreach (var vp in _videoPlayers)
			{
				if (vp?.IsUserVisible() == true)
				{
					vp.Refresh();
				}
			}
		}
	}
}
