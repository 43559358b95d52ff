/*
 * Window that hosts a popped-out panel. It ignores content changes, and on each resize it sets any
 * UserControl content's width to the window width less 20, never below 0; for example 300 gives
 * 280, and 15 gives 0.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Signum.Controls.TraceControls.Panels
{
    /// <summary>
    /// Interaction logic for PanelItemWindow.xaml
    /// </summary>
    public partial class PanelItemWindow : Window
    {
        public PanelItemWindow()
        {
            InitializeComponent();
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            //NOP
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            if (Content != null && Content is UserControl)
            {
                (Content as UserControl).Width = Math.Max(0, sizeInfo.NewSize.Width - 20);
            }
            base.OnRenderSizeChanged(sizeInfo);
        }
    }
}
