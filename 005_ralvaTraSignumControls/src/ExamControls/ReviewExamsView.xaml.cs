/*
 * A review exams view that tells its ReviewExamListViewModel whether it is currently shown. Once
 * ParentTabControl is set to a tab control, handlers are attached to that control's selection and
 * visibility changes. Each change recomputes whether the tab control is visible and ParentTabItem
 * is its selected tab. The result is written to the view model's IsActive only when it differs.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Signum.Controls.ExamControls
{
    /// <summary>
    /// Interaction logic for ReviewExamsView.xaml
    /// </summary>
    public partial class ReviewExamsView : ExamsViewBase
    {


        #region PROPERTIES

        /// <summary>
        /// Assigning a non-null value here is what starts the tracking; see OnPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty ParentTabControlProperty =
            DependencyProperty.Register("ParentTabControl", typeof(TabControl), typeof(ReviewExamsView), new PropertyMetadata());

        public static readonly DependencyProperty ParentTabItemProperty =
            DependencyProperty.Register("ParentTabItem", typeof(TabItem), typeof(ReviewExamsView), new PropertyMetadata());

        public TabControl ParentTabControl
        {
            get { return (TabControl)this.GetValue(ParentTabControlProperty); }
            set { this.SetValue(ParentTabControlProperty, value); }
        }

        public TabItem ParentTabItem
        {
            get { return (TabItem)this.GetValue(ParentTabItemProperty); }
            set { this.SetValue(ParentTabItemProperty, value); }
        }

        #endregion

        #region INITIALIZING

        public ReviewExamsView()
        {
            InitializeComponent();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Setting ParentTabItem alone subscribes nothing. IsActive is not computed at this
            // point; it first updates on the next selection or visibility change.
            if (e.Property == ParentTabControlProperty && ParentTabControl != null)
            {
                this._SubscribeToTabChanges();
            }
        }
        #endregion

        #region METHODS

        private void _SubscribeToTabChanges()
        {
            if (ParentTabControl == null)
                return;
            ParentTabControl.SelectionChanged += new SelectionChangedEventHandler(ParentTabControl_SelectionChanged);
            ParentTabControl.IsVisibleChanged += new DependencyPropertyChangedEventHandler(ParentTabControl_IsVisibleChanged);
        }

        private void ParentTabControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _UpdateIsActive();
        }

        private void _UpdateIsActive()
        {
            var vm = this.DataContext as ViewModels.ReviewExamListViewModel;
            if (vm == null)
                return;

            // Uses the tab control's own Visibility value. For example, visible with ParentTabItem
            // selected gives true, and visible with any other tab selected gives false.
            bool isActive = ParentTabControl.Visibility == Visibility.Visible && ParentTabItem == ParentTabControl.SelectedItem;

            // Writing only on a change keeps the view model from seeing repeated identical
            // IsActive assignments.
            if (isActive != vm.IsActive)
                vm.IsActive = isActive;
        }

        /// <summary>
        /// SelectionChanged is a routed event, so selection changes in lists nested inside the tabs
        /// also arrive here. The recomputed result stays the same unless the tab or visibility
        /// changed.
        /// </summary>
        private void ParentTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _UpdateIsActive();
        }
        #endregion
    }
}
