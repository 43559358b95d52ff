/*
 * Code-behind for the montage editor view. It loads its XAML and exposes an IsReadOnly dependency
 * property that markup can bind to or set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using log4net;
using ralvaTra.Signum.ViewModels.Settings;

namespace ralvaTra.Signum.Controls.Settings.MontageGroup.MontageEditor
{
	/// <summary>
	/// Interaction logic for MontageView.xaml
	/// </summary>
	public partial class MontageView : UserControl
	{
        #region Static fields

        /// <summary>
        /// The default is false; the property has no change callback, so this class does nothing by
        /// itself when the value changes.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(MontageView), new UIPropertyMetadata(false));

        #endregion

        #region public properties
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }
        #endregion

        public MontageView()
		{
			this.InitializeComponent();
		}

        /// <summary>
        /// This override only calls the base implementation and adds no behaviour.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }
	}
}
