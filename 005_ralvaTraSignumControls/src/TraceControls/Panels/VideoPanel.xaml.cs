/*
 * Panel item that wraps a video player whose header comes from its VideoPlayViewModel data
 * context, plus a converter that picks one video source by index. The panel sizes to content in
 * the list and opens as a 480 by 405 window. Its height is capped at 300 before it returns to the
 * list and at 4096 before it pops out. Becoming visible refreshes the player.
 */
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using ralvaTra.Signum.Controls.Video;
using ralvaTra.Signum.ViewModels;
using ralvaTra.Signum.ViewModels.Video;
using log4net;
using Toolbox.Utils;
using ralvaTra.Signum.Data;
using Toolbox.VideoControl;

namespace ralvaTra.Signum.Controls.TraceControls.Panels
{
	/// <summary>
	/// Interaction logic for VideoPanel.xaml
	/// </summary>
	public partial class VideoPanel : PanelItemBase
	{
		private TimeSpan VideoPositionHack;

		public VideoPanel()
		{
			InitializeComponent();
		}

		public override string Header
		{
			get
			{
				// Throws if the DataContext is not a VideoPlayViewModel, because the as-cast
				// yields null.
				return ((DataContext as VideoPlayViewModel).VideoHeader);
			}
		}

		/// <summary>
		/// NaN lets the panel size to its content when it is put back into the list.
		/// </summary>
		public override double DesiredHeightInPanel { get { return double.NaN; } }
		public override double DesiredHeightPoppedOut { get { return 405; } }
		public override double DesiredWidthPoppedOut { get { return 480; } }

		public override int DesiredIndexInPanel { get { return 0; } }

		public override bool Expanded { get { return true; } }

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);

			//get around bug iA-5221 and leave those switch above:
			if (e.Property == System.Windows.UIElement.VisibilityProperty && (Visibility == System.Windows.Visibility.Visible))
			{
				PART_VideoPlayer.Refresh();
			}
		}

		internal override void PrePopIn()
		{
			MaxHeight = 300;
		}

		internal override void PrePopOut()
		{
			MaxHeight = 4096;
		}
	}

	
	public class VideoSourceToDataContext : IValueConverter
	{
		/// <summary>
		/// Reads the index from the converter parameter and returns that item of a
		/// ListCollectionView. For example, parameter "1" with three items returns the second item.
		/// A negative, unparseable or out-of-range index, or a value of any other type, gives null.
		/// </summary>
		public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{

			var videoindex = -1;
			if (!int.TryParse(parameter.ToString(), out videoindex)){
				return null;
			}

			if(videoindex < 0){
				return null;
			}

			if(!(value is ListCollectionView))
			{
				return null;
			}

			if(((ListCollectionView)value).Count > videoindex)
			{
				return ((ListCollectionView)value).GetItemAt(videoindex);
			}

			return null;
		}

		public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
