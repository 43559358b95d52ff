/*
 * Code-behind for the OnlineView user control; its constructor only loads the XAML content.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using EventArgs = System.EventArgs;

namespace ralvaTra.Signum.Controls.TraceControls
{
    public partial class OnlineView : System.Windows.Controls.UserControl
    {
        public OnlineView()
        {
            InitializeComponent();
        }
    }
}
