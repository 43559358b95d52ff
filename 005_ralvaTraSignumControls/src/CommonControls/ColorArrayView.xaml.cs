/*
 * Offers a palette of solid color brushes for picking one color, exposed through the bindable
 * SolidColors list and SelectedColor. The list starts with 16 fixed system brushes. Setting a
 * color either moves the selection onto the list's brush of equal color or appends the new brush
 * to the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace ralvaTra.Signum.Controls.CommonControls
{
	using Brushes = System.Windows.Media.Brushes;
	/// <summary>
	/// Interaction logic for ColorArrayView.xaml
	/// </summary>
	public partial class ColorArrayView : UserControl, INotifyPropertyChanged
	{
		#region Notify/property change -------------------------------------------
		public event PropertyChangedEventHandler PropertyChanged;
		private void NotifyPropertyChanged(String info)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(info));
			}
		}
		#endregion

		public ColorArrayView()
		{
			InitializeComponent();
			_GetBrushes();
			SolidColors = new ObservableCollection<SolidColorBrush>(_GetBrushes2());
		}

		public static readonly DependencyProperty SolidColorsProperty =
			DependencyProperty.Register("SolidColors", typeof(ObservableCollection<SolidColorBrush>), typeof(ColorArrayView));
		public ObservableCollection<SolidColorBrush> SolidColors
			{
				get { return (ObservableCollection<SolidColorBrush>)GetValue(SolidColorsProperty); }
				set { SetValue(SolidColorsProperty, value); }
			}

		public static readonly DependencyProperty SelectedColorProperty =
			DependencyProperty.Register("SelectedColor", typeof(SolidColorBrush), typeof(ColorArrayView));
		public SolidColorBrush SelectedColor
			{
				get { return (SolidColorBrush)GetValue(SelectedColorProperty); }
				set { SetValue(SelectedColorProperty, value); }
			}

		/// <summary>
		/// Builds 12 brushes from a ColorGenerator seeded with the color of the main template brush
		/// resource, using generator indices 0 through 11. The resource must be a SolidColorBrush,
		/// because a null from the cast throws when its Color is read.
		/// </summary>
		List<SolidColorBrush> _GetBrushes()
			{
				ralvaTra.Patient.CommonUI.ColorGenerator colorGenerator = new ralvaTra.Patient.CommonUI.ColorGenerator((FindResource(ralvaTra.Patient.CommonUI.Brushes.MainTemplateColorBrushKey) as Brush as SolidColorBrush).Color);
				List<SolidColorBrush> list = new List<SolidColorBrush>();
				for (int i = 0; i < 12; ++i)
				{
					list.Add(new SolidColorBrush(colorGenerator.GetColor(i)));
				}
				return list;
			}
		SolidColorBrush[] _GetBrushes2()
			{
				return new List<SolidColorBrush>
			{
				Brushes.Black,
				Brushes.Cyan,		Brushes.Blue,
				Brushes.Navy,		Brushes.DarkCyan,	Brushes.Red,
				Brushes.Maroon,		Brushes.Magenta,	Brushes.Purple,
				Brushes.Yellow,		Brushes.DarkOrange,	Brushes.Lime,
				Brushes.Green,		Brushes.White,		Brushes.Gray,
				Brushes.DarkGray
			}.ToArray();
			}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			if (e.Property == SelectedColorProperty)
			{
				if (e.NewValue == null)
				{
					return;
				}
				if (SolidColors == null)
				{
					return;
				}
				// Matching is by Color value, not by brush instance: setting a new brush of pure
				// red selects the stock Red brush from the list instead. Setting SelectedColor
				// again runs this method once more, where the brush matches itself and the value
				// no longer changes.
				SolidColorBrush sameColor = SolidColors.FirstOrDefault(c => c.Color == (e.NewValue as SolidColorBrush).Color);
				if (sameColor != null)
				{
					SelectedColor = sameColor;
					return;
				}
				else
				{
					// A color not yet in the list is added to it, so a selection made from outside
					// still appears among the choices.
					SolidColors.Add(e.NewValue as SolidColorBrush);
				}
			}
			base.OnPropertyChanged(e);
		}
	}
}
