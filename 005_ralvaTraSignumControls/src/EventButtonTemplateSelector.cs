using System.Windows;
using System.Windows.Controls;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.Controls
{
    /// <summary>
    /// just needed to have two different tt that are using the datatriggerconverters
    /// because datatriggerconverters can't be overridden in styles
    /// </summary>
    public class EventButtonTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// The normal event template
        /// </summary>
        public DataTemplate EventTemplate { get; set; }

        /// <summary>
        /// The template for durations that have start and end
        /// </summary>
        public DataTemplate DurationEventTemplate { get; set; }


        /// <summary>
        /// Expects the item to be an EventType; any other item gets the normal event template.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if ((item as EventType)?.IsDuration == true)
            {
                return DurationEventTemplate;
            }

            return EventTemplate;
        }
    }
}
