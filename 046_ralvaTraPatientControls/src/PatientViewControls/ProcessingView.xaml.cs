/*
 * Processing view whose DataContext, outside the designer, is the ITasksService from the service
 * container. Hosts set ParentTabItem and ParentTabControl. Once the tab control is assigned, the
 * view listens to its selection and visibility changes. If the DataContext is a
 * TaskProgressViewModel, it sets IsActive to whether the tab control is visible and its selected
 * item is ParentTabItem.
 */
namespace ralvaTra.Patient.Controls.PatientViewControls {
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using ralvaTra.Patient.ViewModels;
    using Toolbox.Utils;

    /// <summary>
    /// Interaction logic for ProcessingView.xaml
    /// </summary>
    public partial class ProcessingView: UserControl {
        public ProcessingView () {
            InitializeComponent();

            if(!DesignerProperties.GetIsInDesignMode(this)){
                DataContext = ServiceContainer.Current.GetService<Toolbox.Utils.Interfaces.ITasksService>();
            }
        }

        public static readonly DependencyProperty ParentTabItemProperty =
            DependencyProperty.Register("ParentTabItem", typeof(TabItem), typeof(ProcessingView));

        public static readonly DependencyProperty ParentTabControlProperty =
            DependencyProperty.Register("ParentTabControl", typeof(TabControl), typeof(ProcessingView));

        public TabItem ParentTabItem {
            get { return (TabItem)GetValue(ParentTabItemProperty); }
            set { SetValue(ParentTabItemProperty, value); }
        }

        public TabControl ParentTabControl {
            get { return (TabControl)GetValue(ParentTabControlProperty); }
            set { SetValue(ParentTabControlProperty, value); }
        }

        /// <summary>
        /// Only a change to ParentTabControl starts the subscription. ParentTabItem is read again
        /// at each update, so it may be set before or after the tab control.
        /// </summary>
        protected override void OnPropertyChanged (DependencyPropertyChangedEventArgs e) {
            base.OnPropertyChanged(e);
            if (e.Property == ParentTabControlProperty){
                _SubscribeToTabChanges();
            }
        }

        /// <summary>
        /// Does nothing when the property was cleared to null.
        /// </summary>
        private void _SubscribeToTabChanges () {
            if (ParentTabControl == null){
                return;
            }

            ParentTabControl.SelectionChanged += ParentTabControl_SelectionChanged;
            ParentTabControl.IsVisibleChanged += ParentTabControl_IsVisibleChanged;
        }

        private void ParentTabControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            _UpdateIsActive();
        }

        /// <summary>
        /// Example: with the tab control Visible and SelectedItem equal to ParentTabItem, IsActive
        /// becomes true. Picking another tab, or setting the control to Hidden or Collapsed, makes
        /// it false. Any other DataContext is left untouched.
        /// </summary>
        private void _UpdateIsActive () {
            if (!(DataContext is TaskProgressViewModel)){
                return;
            }

            (DataContext as TaskProgressViewModel).IsActive = (ParentTabControl.Visibility == Visibility.Visible && ParentTabItem == ParentTabControl.SelectedItem);
        }

        private void ParentTabControl_SelectionChanged (object sender, SelectionChangedEventArgs e) {
            _UpdateIsActive();
        }

        private void OnIsVisibleChanged (object sender, DependencyPropertyChangedEventArgs e) {
        }
    }
}
