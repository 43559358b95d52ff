/*
 * Base for report inlines: a Run that stores any object in the Value dependency property and shows
 * it as text formatted with the Format string. Setting Value through the CLR property first stores
 * the value and then replaces the run's Text with the result of FormatValue, so Format must be set
 * beforehand to take effect. A bubbling ValueChanged routed event with decimal old and new values
 * is also registered.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using ralvaTra.Patient.Reports.Parser.Interfaces;

namespace ralvaTra.Patient.Reports.Parser
{
	/// <summary>
	/// Custom Inline, laters for templating
	/// </summary>
	public abstract class InlineBase : Run, IInlineBase
	{
		#region Dependency properties


		/// <summary>
		/// Value format
		/// </summary>
		public static readonly DependencyProperty FormatProperty =
				DependencyProperty.Register("Format", typeof(string), typeof(InlineBase));

		/// <summary>
		/// Gets or sets the value format
		/// </summary>
		public virtual String Format
		{
			get { return (string)GetValue(FormatProperty); }
			set { SetValue(FormatProperty, value); }
		}

		/// <summary>
		/// Value hosted by the inline
		/// </summary>
		public static readonly DependencyProperty ValueProperty =
				DependencyProperty.Register("Value", typeof(object), typeof(InlineBase));

		/// <summary>
		/// Gets or sets the value hosted by the inline
		/// </summary>
		public virtual object Value
		{
			get { return GetValue(ValueProperty); }
			set
			{
				SetValue(ValueProperty, value);
                // Text is recomputed only here. Changing Format afterwards, or writing
                // ValueProperty through SetValue, a binding or XAML, bypasses this wrapper and
                // leaves Text as it was.
                Text = FormatValue(value, Format);
			}
		}

		/// <summary>
		/// Raised when the value changes
		/// </summary>
		public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
									"ValueChanged",
									RoutingStrategy.Bubble,
									typeof(RoutedPropertyChangedEventHandler<decimal>),
									typeof(InlineBase)
									);

		/// <summary>
		/// Raises the given args unchanged; their RoutedEvent must be set to ValueChangedEvent for
		/// the event to route.
		/// </summary>
		protected virtual void OnValueChanged(RoutedPropertyChangedEventArgs<decimal> args)
		{
			RaiseEvent(args);
		}

		#endregion


		/// <summary>
		/// A null value gives an empty string, and a null or empty format gives value.ToString().
		/// Otherwise the exact runtime type is checked against DateTime and the listed numeric
		/// types: 3.14159 as a double with "F2" gives "3.14". Any other type, such as a string or a
		/// byte, ignores the format.
		/// </summary>
		public static string FormatValue(object value, string format)
		{
			if (value == null) return "";
			if (string.IsNullOrEmpty(format)) return value.ToString();

			Type type = value.GetType();

			if (type == typeof(DateTime))
				return ((DateTime)value).ToString(format);
			if (type == typeof(decimal))
				return ((decimal)value).ToString(format);
			if (type == typeof(double))
				return ((double)value).ToString(format);
			if (type == typeof(float))
				return ((float)value).ToString(format);
			if (type == typeof(int))
				return ((int)value).ToString(format);
			if (type == typeof(long))
				return ((long)value).ToString(format);
			if (type == typeof(short))
				return ((short)value).ToString(format);
			if (type == typeof(uint))
				return ((uint)value).ToString(format);
			if (type == typeof(ulong))
				return ((ulong)value).ToString(format);
			if (type == typeof(ushort))
				return ((ushort)value).ToString(format);

			return value.ToString();
		}

	}
}
