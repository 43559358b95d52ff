// Stand-in for OxyPlot.Wpf (the customised OxyPlot WPF plot control the review's Plot2 derives
// from). A plain WPF control without rendering: a mouse press runs the two hooks the derived plot
// overrides, around the (here empty) press handling.
using System.Windows.Controls;
using System.Windows.Input;

namespace OxyPlot
{
    public enum OxyMouseButton { None, Left, Middle, Right, XButton1, XButton2 }
}

namespace OxyPlot.Wpf
{
    public class Plot : Control
    {
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            bool control = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            OxyMouseButton button = (OxyMouseButton)((int)e.ChangedButton + 1);
            _PreMouseDownAction(ref control, ref button);
            _PostMouseDownAction();
        }

        protected virtual void _PreMouseDownAction(ref bool control, ref OxyMouseButton button) { }

        protected virtual void _PostMouseDownAction() { }
    }
}
