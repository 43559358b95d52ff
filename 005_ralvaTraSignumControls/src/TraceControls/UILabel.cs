using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;

namespace ralvaTra.Signum.Controls.TraceControls
{
    /// <summary>
    /// Class labeling the channels in the display.
    /// </summary>
    [TemplatePart(Name = ElementLabel, Type = typeof(TextBlock))]
    [TemplatePart(Name = ElementButton, Type = typeof(ToggleButton))]
    public class UILabel : Control
    {
        #region member members
        #endregion

        #region member parameters
        /// <summary>
        /// Holds a check request made before the template exists, so it can be applied in
        /// OnApplyTemplate.
        /// </summary>
        private bool _pendingCheck;
        #endregion

        #region Dependency properties
        /// <summary>
        /// Dependency Property to enable/disable selection toggling.
        /// </summary>        
        public static readonly DependencyProperty IsSelectionToggleEnabledProperty =
            DependencyProperty.Register("IsSelectionToggleEnabled", typeof(bool), typeof(UILabel),
            new PropertyMetadata(true));

        /// <summary>
        /// Dependency Property to set the spetial type of a trace
        /// </summary>        
        public static readonly DependencyProperty SpecialProperty =
            DependencyProperty.Register("Special", typeof(bool), typeof(UILabel),  new UIPropertyMetadata(false));

        /// <summary>
        /// Dependency Property to set the label alignment.
        /// </summary>        
        public static readonly DependencyProperty TextAlignmentProperty =
            DependencyProperty.Register("TextAlignment", typeof(HorizontalAlignment),
            typeof(UILabel), new PropertyMetadata(HorizontalAlignment.Left));
        #endregion Dependency properties

        #region Dependency properties accessors
        /// <summary>
        /// Gets or sets will selection toggling be enabled.
        /// </summary>
        public bool IsSelectionToggleEnabled
        {
            get { return (bool)GetValue(IsSelectionToggleEnabledProperty); }
            set { SetValue(IsSelectionToggleEnabledProperty, value); }
        }

        /// <summary>
        /// Gets or sets the spetial type of a trace
        /// </summary>
        public bool Special
        {
            get { return (bool)GetValue(SpecialProperty); }
            set { SetValue(SpecialProperty, value); }
        }

        /// <summary>
        /// Gets or sets the alignment of the label content.
        /// </summary>
        public HorizontalAlignment TextAlignment
        {
            get { return (HorizontalAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }
        #endregion Dependency properties accessors

        #region Template parts
        /// <summary>
        /// Both parts are required: OnApplyTemplate dereferences them without a null check.
        /// </summary>
        private const string ElementLabel = "PART_Label";
        private const string ElementButton = "PART_Button";
        #endregion Template parts       

        #region Template parts entities
        private TextBlock _label;
        private ToggleButton _button;
        #endregion Template parts entities

        private MontageTrace _trace;

        static UILabel()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UILabel), new FrameworkPropertyMetadata(typeof(UILabel)));
        }

        /// <summary>
        /// Instantiates and applies the custom style to the control template.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _label = this.GetTemplateChild(ElementLabel) as TextBlock;
            // The trace given in the constructor must be non-null here, since TraceName reads it
            // directly.
            _label.Text = TraceName;
            _button = this.GetTemplateChild(ElementButton) as ToggleButton;

            // A check requested before the template was applied is applied now and then forgotten,
            // so it is never applied twice.
            if (_pendingCheck)
            {
                _button.IsChecked = true;
                _pendingCheck = false;
            }
        }

        /// <summary>
        /// Gets the name of the trace.
        /// </summary>                
        public String TraceName
        {
            get
            {
                // Throws if the label was built with a null trace; only Index guards against that.
                return _trace.AbbreviatedName;
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            
            // Only the Special property is handled; other property changes just reach the base
            // class.
            if (e.Property.Name == "Special")
            {
                // This cast throws if the data context is set to anything other than a
                // DisplayViewModelBase.
                var traceViewModel = (DisplayViewModelBase)DataContext;

                // Clearing Special resets the trace in the single channel view before the trace's
                // own flag is cleared.
                if (!Special && traceViewModel != null)
                {
                    traceViewModel.SingleChannelControlViewModel.ResetTrace(_trace);

                    _trace.Special = false;
                }
                else if (Special && _trace.Special == false)
                {
                    _trace.Special = true;
                }                
            }
        }

        public MontageTrace Trace { get { return _trace; } }

        #region constructor
        /// <summary>
        /// The display service argument is not kept.
        /// </summary>
        public UILabel(MontageTrace trace, IDisplayBase dispService)
        {
            _trace = trace;
            _pendingCheck = false;
        }
        #endregion

        #region Model properties and parameters
        #region isChecked
        /// <summary>
        /// Returns true if the button is checked
        /// </summary>
        public bool IsChecked
        {
            get
            {
                // Before the template is applied, reads return the pending value so the getter and
                // setter stay consistent.
                if (_button == null)
                {
                    return _pendingCheck;
                }

                // Throws if the toggle button is in its indeterminate state, because IsChecked is
                // then null.
                return _button.IsChecked.Value;
            }
            set
            {
                //If not yet initialized, remember this for OnApplyTemplate
                if (_button == null)
                {
                    _pendingCheck = value;
                    return;
                }

                _button.IsChecked = value;
            }
        }
        #endregion isChecked

        /// <summary>
        /// Gets the trace id
        /// </summary>
        public Guid TraceId
        {
            get
            {
                return _trace.TraceId;
            }
        }

        /// <summary>
        /// Gets the trace index
        /// </summary>
        public int Index
        {
            get
            {
                // Returns -1 when there is no trace, so callers can tell an unbound label apart
                // from a real index.
                if (_trace == null)
                {
                    return -1;
                }
                return _trace.Index;
            }
        }

        #endregion Model properties and parameters
    }
}
