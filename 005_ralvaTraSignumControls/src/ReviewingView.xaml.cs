namespace ralvaTra.Signum.Controls {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;

    using ViewModels;
    using Patient.ViewModels;
    using TraceControls;
    using TraceControls.Panels;

    using ralvaTra.Signum.Controls.CommonControls;

    /// <summary>
    /// Interaction logic for ReviewingView.xaml
    /// </summary>    
    public partial class ReviewingView : InterceptLeaveTabControl
    {
        private EventPalette2 _palette;
        private EventLayer _eventLayer;

        public ReviewingView()
        {
            this.InitializeComponent();
            PART_MainReview.Loaded += _MainReviewLoaded;
        }

        /// <summary>
        /// References are cached once the inner view has loaded, because its template parts do not
        /// exist before that, and the handler detaches itself so it runs only once.
        /// </summary>
        private void _MainReviewLoaded(object sender, RoutedEventArgs e)
        {
            _palette = PART_MainReview.EventPalette2;
            _eventLayer = PART_MainReview.PART_OfflineView.PART_ReviewTraces.PART_EventLayer;
            PART_MainReview.Loaded -= _MainReviewLoaded;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // The IcpSelectionControl (owned by EventLayer) has been causing a memory leak
            // On analysing this, found the sequence of events is
            // 1) DataContext was set to ReviewTraceDisplayViewModel
            // 2) some destructor message was sent to ReviewTraceDisplayViewModel (I'm guessing because it was providing a non
            //    null context (the current trace) and was removed
            // 3) DataContext is set to null - this is triggering garbage collection
            //
            //      At this point, the link from ReviewingView to ReviewTraceDisplayViewModel has gone
            //      BUT there is some other link to EventLayer, which in turn has a link to the whole ReveiwingView
            //      So whole of ReviewingView remains for ever in memory
            //
            //      We need to trigger intervention when ReviewTraceDisplayViewModel goes away
            //
            // 4) This checks for ReviewingView emptying it's DataContext and clears references
            base.OnPropertyChanged(e);

            // Only a switch from a non-null to a null DataContext drops the cached references;
            // setting a new context keeps them.
            if (e.Property == FrameworkElement.DataContextProperty && e.OldValue != null && e.NewValue == null)
            {
                // Clearing these breaks the chain from the event layer back to this view, which
                // let the whole view survive collection.
                _palette = null;
                _eventLayer = null;
            }
        }

        /// <summary>
        /// Always true for this view.
        /// </summary>
        public bool IsTraceViewActive
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Null before the inner view loads and after the DataContext has been cleared.
        /// </summary>
        public EventPalette2 EventPalette
        {
            get { return _palette; }
        }

        public EventLayer EventLayer
        {
            get { return _eventLayer; }
        }

        /// <summary>
        /// Closing Settings sets NoView, which the converter shows on the trace tab; the state is
        /// set to Trace so that it says what is shown (trace keys and wheel paging check Trace).
        /// </summary>
        private void _TabSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var state = DataContext as SignumStateManager;
            if (state != null && state.CurrentView == Data.SignumView.NoView)
                state.CurrentView = Data.SignumView.Trace;
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            // hack to get around Defib view's key processing
            // this should not be in this window
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                ReviewDisplayViewModel vm = (this.DataContext as SignumStateManager)?.ReviewDisplay as ReviewDisplayViewModel;
                vm?.AddLastPruneEvent();
            }
            // The base handler runs afterwards, so the prune event is added before other key-up
            // handling.
            base.OnKeyUp(e);
        }
    }
}
