/*
 * Templated control that fills the ComboBox from its template with each string in
 * DisplayTypeStrings once the template is applied. The strings are added in the dictionary's
 * enumeration order. It also registers two dependency properties, a string array and a current
 * string, that markup can bind to.
 */
using ralvaTra.Signum.Data.DisplayTypes;
using static ralvaTra.Signum.Controls.Settings.MontageGroup.MontageEditor.DisplayTypeNames;
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Signum.Controls.Settings.MontageGroup.MontageEditor
{
    [TemplatePart(Name = "PART_DisplayCombobox", Type = typeof(ComboBox))]
    public class DisplayTypeControl : Control
    {
        /// <summary>
        /// Must match the x:Name of the ComboBox in the control template, because GetTemplateChild
        /// looks the ComboBox up by this name.
        /// </summary>
        private const string DisplayComboBox = "PART_DisplayCombobox";
        public static readonly DependencyProperty DisplayControlTypesProperty;
        public static readonly DependencyProperty CurrentDisplayControlTypeProperty;

        /// <summary>
        /// Both properties are registered without metadata, so they default to null. The default
        /// style key points at this type so WPF applies the style defined for DisplayTypeControl.
        /// </summary>
        static DisplayTypeControl()
        {
            DisplayControlTypesProperty = DependencyProperty.Register("DisplayControlTypes", typeof(string[]), typeof(DisplayTypeControl));
            CurrentDisplayControlTypeProperty = DependencyProperty.Register("CurrentDisplayControlType", typeof(string), typeof(DisplayTypeControl));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DisplayTypeControl), new FrameworkPropertyMetadata(typeof(DisplayTypeControl)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The items are added here in code rather than bound, so the ComboBox has no entries
            // until the template has been applied.
            ComboBox displayComboBox = GetTemplateChild(DisplayComboBox) as ComboBox;
            foreach (var stringRepresentation in DisplayTypeStrings.Values)
            {
                displayComboBox.Items.Add(stringRepresentation);
            }
        }

        public string[] DisplayControlTypes
        {
            get => (string[])GetValue(DisplayControlTypesProperty);
            set => SetValue(DisplayControlTypesProperty, value);
        }

        public string CurrentDisplayControlType
        {
            get => (string)GetValue(CurrentDisplayControlTypeProperty);
            set => SetValue(CurrentDisplayControlTypeProperty, value);
        }

    }
}
