/*
 * A user control whose rendered size and view-model notifications both trigger _DrawGrid. When the
 * DataContext becomes a DisplayViewModelBase, the control subscribes to its PropertyChanged event
 * and reacts only to "DisplayInfo". A render size change with a positive width also calls
 * _DrawGrid. ShowButtons is a plain bool dependency property that defaults to false.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;
using Toolbox.Utils;


namespace ralvaTra.Signum.Controls.TraceControls
{
    /// <summary>
    /// Interaction logic for OnlineTraces.xaml
    /// </summary>
    public partial class OnlineTraces : UserControl
    {
        #region Dependency Properties

        public static readonly DependencyProperty ShowButtonsProperty =
            DependencyProperty.Register(
            "ShowButtons", typeof(Boolean), typeof(OnlineTraces));

        #endregion

        public bool ShowButtons
        {
            get
            {
                return ((bool)(this.GetValue(ShowButtonsProperty)));
            }
            set
            {
                this.SetValue(ShowButtonsProperty, value);
            }
        }

        #region Members

        private RenderTargetBitmap _Gridbitmap;


        #endregion
        #region Constructors

        public OnlineTraces()
        {
            InitializeComponent();
        }

        #endregion

        private void vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any other property name is ignored, so only display-layout changes reach _DrawGrid.
            if (e.PropertyName == "DisplayInfo") _DrawGrid();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // The handler is attached only when the new DataContext is a DisplayViewModelBase;
            // other data contexts are ignored.
            if (e.Property.Name == "DataContext")
            {
                if (e.NewValue is DisplayViewModelBase)
                {
                    (DataContext as DisplayViewModelBase).PropertyChanged += vm_PropertyChanged;
                }
            }
            base.OnPropertyChanged(e);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // Only the width is checked, so a zero-height size with a positive width still calls
            // _DrawGrid.
            if (sizeInfo.NewSize.Width > 0)
            {
                _DrawGrid();
            }
            base.OnRenderSizeChanged(sizeInfo);
        }

        private void _DrawGrid()
        {
        }
    }
}
