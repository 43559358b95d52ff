/*
 * Defines attached properties that styles and templates use to carry extra per-element data, such
 * as hover brushes, icons, nested commands, margins, captions and flags. Each has the usual static
 * Get/Set pair so XAML can set it. An Editing flag stored on item containers drives the in-place
 * editing helpers for Selector controls. StartEditingSelectedItem clears the flag on every
 * realised container and toggles it on the selected one, StopEditingSelectedItem clears it, and
 * IsEditing reads it. The editing and max-width accessors accept null, whereas most others pass
 * straight to GetValue and SetValue.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ralvaTra.Patient.CommonUI
{
	public static class CustomPropertyHelper
	{
		/// <summary>
		/// Registered without metadata, so each property falls back to its type's default: null for
		/// references, 0 for numbers and false for bools.
		/// </summary>
		public static readonly DependencyProperty HoverTabItemBackgroundBrushProperty =
			DependencyProperty.RegisterAttached("HoverTabItemBackgroundBrush", typeof(Brush), typeof(CustomPropertyHelper));
		public static readonly DependencyProperty InnerCommandProperty =
			DependencyProperty.RegisterAttached("InnerCommand", typeof(ICommand), typeof(CustomPropertyHelper));
		public static readonly DependencyProperty InnerCommandParameterProperty =
			DependencyProperty.RegisterAttached("InnerCommandParameter", typeof(object), typeof(CustomPropertyHelper));
		public static readonly DependencyProperty InnerCommand2Property =
			DependencyProperty.RegisterAttached("InnerCommand2", typeof(ICommand), typeof(CustomPropertyHelper));
		public static readonly DependencyProperty IconTemplateProperty =
			DependencyProperty.RegisterAttached("IconTemplate", typeof(ControlTemplate), typeof(CustomPropertyHelper));
		public static readonly DependencyProperty ImageSourceProperty =
			DependencyProperty.RegisterAttached("ImageSource", typeof(ImageSource), typeof(CustomPropertyHelper));
		public static readonly DependencyProperty HoverImageSourceProperty =
			DependencyProperty.RegisterAttached("HoverImageSource", typeof(ImageSource), typeof(CustomPropertyHelper));
		public static readonly DependencyProperty TabMarginWidthProperty =
			DependencyProperty.RegisterAttached("TabMarginWidth", typeof(double), typeof(CustomPropertyHelper));
		public static readonly DependencyProperty GapMarginWidthProperty =
			DependencyProperty.RegisterAttached("GapMarginWidth", typeof(double), typeof(CustomPropertyHelper));
		public static readonly DependencyProperty AttachedControlProperty =
			DependencyProperty.RegisterAttached("AttachedControl", typeof(UserControl), typeof(CustomPropertyHelper));
		public static readonly DependencyProperty ContentCaptionProperty =
			DependencyProperty.RegisterAttached("ContentCaption", typeof(string), typeof(CustomPropertyHelper));
		public static readonly DependencyProperty ToolTipTextProperty =
			DependencyProperty.RegisterAttached("ToolTipText", typeof(string), typeof(CustomPropertyHelper));
		/// <summary>
		/// Unlike the other registrations, this name carries the 'Property' suffix, matching the
		/// GetEditableListItemMaxWidthProperty and SetEditableListItemMaxWidthProperty accessors
		/// below.
		/// </summary>
		public static readonly DependencyProperty EditableListItemMaxWidthProperty =
			DependencyProperty.RegisterAttached("EditableListItemMaxWidthProperty", typeof(int),
				typeof(CustomPropertyHelper));
		public static readonly DependencyProperty EditingProperty =
			DependencyProperty.RegisterAttached("Editing", typeof(bool), typeof(CustomPropertyHelper));
		public static readonly DependencyProperty IsHoverOverProperty =
			DependencyProperty.RegisterAttached("IsHoverOver", typeof(bool), typeof(CustomPropertyHelper));
		public static readonly DependencyProperty IsWorkflowProperty =
			DependencyProperty.RegisterAttached("IsWorkflow", typeof(bool), typeof(CustomPropertyHelper));
	
		public static Brush GetHoverTabItemBackgroundBrush(DependencyObject obj)
		{
			return (Brush) obj.GetValue(HoverTabItemBackgroundBrushProperty);
		}

		public static void SetHoverTabItemBackgroundBrush(DependencyObject obj, Brush value)
		{
			obj.SetValue(HoverTabItemBackgroundBrushProperty, value);
		}

		/// <summary>
		/// InnerCommand, InnerCommand2 and InnerCommandParameter only store values; this class
		/// never executes the commands, so templates or other code must bind to and invoke them.
		/// </summary>
		public static ICommand GetInnerCommand(DependencyObject obj) 
		{
			return (ICommand) obj.GetValue(InnerCommandProperty);
		}

		public static void SetInnerCommand(DependencyObject obj, ICommand value) 
		{
			obj.SetValue(InnerCommandProperty, value);
		}

		public static object GetInnerCommandParameter(DependencyObject obj)
		{
			return obj.GetValue(InnerCommandParameterProperty);
		}

		public static void SetInnerCommandParameter(DependencyObject obj, object value)
		{
			obj.SetValue(InnerCommandParameterProperty, value);
		}

		public static ICommand GetInnerCommand2(DependencyObject obj)
		{
			return (ICommand) obj.GetValue(InnerCommand2Property);
		}

		public static void SetInnerCommand2(DependencyObject obj, ICommand value)
		{
			obj.SetValue(InnerCommand2Property, value);
		}
	
		public static ControlTemplate GetIconTemplate(DependencyObject obj)
		{
			return (ControlTemplate) obj.GetValue(IconTemplateProperty);
		}

		public static void SetIconTemplate(DependencyObject obj, ControlTemplate value)
		{
			obj.SetValue(IconTemplateProperty, value);
		}
	
		public static ImageSource GetImageSource(DependencyObject obj)
		{
			return (ImageSource) obj.GetValue(ImageSourceProperty);
		}

		public static void SetImageSource(DependencyObject obj, ImageSource value)
		{
			obj.SetValue(ImageSourceProperty, value);
		}
	
		public static ImageSource GetHoverImageSource(DependencyObject obj)
		{
			return (ImageSource) obj.GetValue(HoverImageSourceProperty);
		}

		public static void SetHoverImageSource(DependencyObject obj, ImageSource value)
		{
			obj.SetValue(HoverImageSourceProperty, value);
		}

		/// <summary>
		/// When unset, this returns the registered default of 0.0, so the unboxing cast does not
		/// meet null.
		/// </summary>
		public static double GetTabMarginWidth(DependencyObject obj)
		{
			return (double) obj.GetValue(TabMarginWidthProperty);
		}

		public static void SetTabMarginWidth(DependencyObject obj, double value)
		{
			obj.SetValue(TabMarginWidthProperty, value);
		}

		public static double GetGapMarginWidth(DependencyObject obj)
		{
			return (double) obj.GetValue(GapMarginWidthProperty);
		}

		public static void SetGapMarginWidth(DependencyObject obj, double value)
		{
			obj.SetValue(GapMarginWidthProperty, value);
		}

		public static UserControl GetAttachedControl(DependencyObject obj)
		{
			return (UserControl) obj.GetValue(AttachedControlProperty);
		}

		public static void SetAttachedControl(DependencyObject obj, UserControl value)
		{
			obj.SetValue(AttachedControlProperty, value);
		}
	
		public static string GetContentCaption(DependencyObject obj)
		{
			return (string) obj.GetValue(ContentCaptionProperty);
		}

		public static void SetContentCaption(DependencyObject obj, string value)
		{
			obj.SetValue(ContentCaptionProperty, value);
		}

		public static string GetToolTipText(DependencyObject obj)
		{
			return (string) obj.GetValue(ToolTipTextProperty);
		}

		public static void SetToolTipText(DependencyObject obj, string value)
		{
			obj.SetValue(ToolTipTextProperty, value);
		}

		/// <summary>
		/// Declared as extension methods: a null target reads as 0, and a set on null is ignored.
		/// </summary>
		public static int GetEditableListItemMaxWidthProperty(this DependencyObject obj)
		{
			return obj == null ? 0 : (int)obj.GetValue(EditableListItemMaxWidthProperty);
		}

		public static void SetEditableListItemMaxWidthProperty(this DependencyObject obj, int value)
		{
			if(obj == null) return;
			obj.SetValue(EditableListItemMaxWidthProperty, value);
		}

		/// <summary>
		/// Returns false for a null object, and any exception from the read is caught and also
		/// reported as false.
		/// </summary>
		public static bool GetEditing(this DependencyObject obj)
		{
			try
			{
				return obj == null ? false : (bool)obj.GetValue(EditingProperty);
			}
			catch{}
			return false;
		}

		/// <summary>
		/// Silently ignores a null object and any exception from the write, so a failed set leaves
		/// the flag as it was with no signal to the caller.
		/// </summary>
		public static void SetEditing(this DependencyObject obj, bool editing)
		{
			try
			{
				if (obj == null) return;
				obj.SetValue(EditingProperty, editing);
			}
			catch { }
		}

		/// <summary>
		/// ContainerFromItem returns null when nothing is selected or the selected item's container
		/// has not been generated, for example in a virtualised list. In that case nothing happens.
		/// </summary>
		public static void StopEditingSelectedItem(this Selector selector)
		{
			var selected = selector.ItemContainerGenerator.ContainerFromItem(selector.SelectedItem);
			if (selected == null || !GetEditing(selected)) return;
			SetEditing(selected,false);
		}

		/// <summary>
		/// Reports false when nothing is selected or the selected item has no realised container.
		/// </summary>
		public static bool IsEditing(this Selector selector)
		{
			var selected = selector.SelectedItem;
			var container = selector.ItemContainerGenerator.ContainerFromItem(selected);
			var editing = false;
			if (container != null)
			{
				editing = GetEditing(container);
			}
			return editing;
		}

		/// <summary>
		/// Acts as a toggle. It records the selected container's current flag, clears the flag on
		/// every realised container, then sets the selected one to the opposite value. Calling it
		/// twice on the same selection therefore starts and then stops editing, and at most one
		/// realised container is left editing. With no container, SetEditing ignores the null and
		/// only the clearing takes effect.
		/// </summary>
		public static void StartEditingSelectedItem(this Selector selector)
		{
			try
			{
				var selected = selector.SelectedItem;
				var container = selector.ItemContainerGenerator.ContainerFromItem(selected);
				var editing = false;
				if (container != null)
				{
					editing = GetEditing(container);
				}
				// The flag must be read before this loop, because the loop also clears it on the
				// selected container.
				foreach (var item in selector.Items)
				{
					var old = selector.ItemContainerGenerator.ContainerFromItem(item);
					if (old != null)
					{
						SetEditing(old, false);
					}
				}
				SetEditing(container, !editing);
			}
			catch { }
		}

		/// <summary>
		/// Unlike GetEditing, these accessors do not guard against a null object, so GetValue and
		/// SetValue throw on one.
		/// </summary>
		public static bool GetIsHoverOver(DependencyObject obj)
		{
			return (bool) obj.GetValue(IsHoverOverProperty);
		}

		public static void SetIsHoverOver(DependencyObject obj, bool value)
		{
			obj.SetValue(IsHoverOverProperty, value);
		}

		public static bool GetIsWorkflow(DependencyObject obj)
		{
			return (bool) obj.GetValue(IsWorkflowProperty);
		}

		public static void SetIsWorkflow(DependencyObject obj, bool value)
		{
			obj.SetValue(IsWorkflowProperty, value);
		}
	}
}
