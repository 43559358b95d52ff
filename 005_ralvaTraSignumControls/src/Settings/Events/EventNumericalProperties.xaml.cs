/*
 * Toggles a per-item editing flag when a list box is double-clicked, so that at most one generated
 * item container has the flag set at a time.
 */
using ralvaTra.Patient.CommonUI;
using Unity;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ralvaTra.Signum.Controls.Settings.Events
{
    /// <summary>
    /// Interaction logic for EventNumericalProperties.xaml
    /// </summary>
    public partial class EventNumericalProperties : UserControl
    {
        public EventNumericalProperties()
        {
            this.InitializeComponent();
        }

        private void _ListBoxMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var listBox = sender as ListBox;
            var item = listBox.SelectedItem;
            var listBoxItem = listBox.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
            if (listBoxItem == null)
                return;

            // This is read before the loop clears every flag. Double-clicking an item whose flag
            // is already true therefore turns it off, and any other item becomes the only one set.
            bool oldValue = (bool)listBoxItem.GetValue(CustomPropertyHelper.EditingProperty);

            foreach (object iteminList in listBox.Items)
            {
                // Items with no generated container return null here and are left untouched.
                var itemForT = listBox.ItemContainerGenerator.ContainerFromItem(iteminList) as ListBoxItem;
                if (itemForT != null)
                {
                    itemForT.SetValue(CustomPropertyHelper.EditingProperty, false);
                }
            }

            listBoxItem.SetValue(CustomPropertyHelper.EditingProperty, !oldValue);
        }
    }
}
