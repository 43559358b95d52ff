/*
 * Base class for panels that can sit in a stacked panel list or be popped out into their own
 * window. Subclasses override the header, sizes, index and Expanded. The popped-out height
 * defaults to the in-panel height plus 32. The Pre and Post pop hooks run around each move, and
 * the Post hooks keep IsPoppedOut current.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ralvaTra.Signum.Controls.TraceControls.Panels
{
	public class PanelItemBase : UserControl, IPanelItem
	{
		public virtual string Header
		{
			get { return string.Empty; }
		}
		/// <summary>
		/// The base implementation throws, so any panel that is popped back in must override this.
		/// </summary>
		public virtual double DesiredHeightInPanel => throw new System.NotSupportedException();

		public static readonly DependencyProperty TogglingElementProperty = DependencyProperty.Register("TogglingElement",
			typeof(ToggleButton),
			typeof(PanelItemBase)
			);

		/// <summary>
		/// The toggle button that stands for this panel in the list. Pop-out hides it, and pop-in
		/// reinserts the panel after it.
		/// </summary>
		public ToggleButton TogglingElement
		{
			get { return (ToggleButton)GetValue(TogglingElementProperty); }
			set { SetValue(TogglingElementProperty, value); }
		}

		public bool IsPoppedOut { get; set; }

		public virtual double DesiredHeightPoppedOut
		{
			get { return DesiredHeightInPanel + 32; }
		}

		public virtual double DesiredWidthPoppedOut
		{
			get { return ActualWidth; }
		}

		/// <summary>
		/// The base implementation throws unless a subclass overrides it.
		/// </summary>
		public virtual int DesiredIndexInPanel => throw new System.NotSupportedException();

		public virtual bool Expanded => true;

		internal virtual void PrePopOut() { }

		internal virtual void PostPopOut()
		{
			IsPoppedOut = true;
		}

		internal virtual void PrePopIn() { }

		internal virtual void PostPopIn()
		{
			IsPoppedOut = false;
		}
	}
}
