/*
 * Panel of user-group associations that shows itself only when its DataContext reports
 * IsUserGroupsVisible, and that exposes a minimum width for its lists.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ralvaTra.Patient.Controls.CommonControls
{
    /// <summary>
    /// Interaction logic for UserGroupsAssociations.xaml
    /// </summary>
    public partial class UserGroupsAssociations
    {
        public UserGroupsAssociations()
        {
            this.InitializeComponent();
            this.DataContextChanged += _DataContextChanged;
        }

        /// <summary>
        /// The Visibility binding is rebuilt on every DataContext change, with the new context as
        /// Source; true maps to Visible and false to Collapsed, and a context without the property
        /// falls back to Collapsed.
        /// </summary>
        private void _DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.SetBinding(VisibilityProperty, new Binding(nameof(ViewModels.ReportResultViewModel.IsUserGroupsVisible)) { Source=this.DataContext, Converter= new BooleanToVisibilityConverter(), FallbackValue = Visibility.Collapsed });
        }
        
        #region ListsMinWidth dependency property
        /// <summary>
        /// Defaults to 150 when not set.
        /// </summary>
        public static readonly DependencyProperty ListsMinWidthProperty = DependencyProperty.Register(nameof(ListsMinWidth), typeof(int), typeof(UserGroupsAssociations), new UIPropertyMetadata(150));

        public int ListsMinWidth
        {
	        get => (int)GetValue(ListsMinWidthProperty);
            set => SetValue(ListsMinWidthProperty, value);
        }
		#endregion
	}
}
