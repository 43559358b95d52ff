using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using TaskStatus = Toolbox.Utils.Interfaces.TaskStatus;

namespace Toolbox.Utils.Converters
{
    /// <summary>
    /// convertit un status de tache en couleur
    /// </summary>
    public class TaskStatusToColorConverter : IValueConverter
    {
        /// <summary>
        /// convertit un status de tache en couleur
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a TaskStatus, including null, gets the default progress brush.
            if(!(value is TaskStatus status))
            {
                // TryFindResource returns null when the application has no brush under this key.
                return Application.Current.TryFindResource("ProgressBarProgressBrush");
            }

            switch (status)
            {
                case TaskStatus.Completed:
                    return Application.Current.TryFindResource("ProgressBarProgressBrushSuccess");
                case TaskStatus.Error:
                    return Application.Current.TryFindResource("ProgressBarProgressBrushError");
                // A task waiting for a connection is drawn with the same brush as an error.
                case TaskStatus.WaitingForConnection:
                    return Application.Current.TryFindResource("ProgressBarProgressBrushError");
                case TaskStatus.Failed:
                    return Application.Current.TryFindResource("ProgressBarProgressBrushFailed");
                default:
                    // Every other status, including running or pending, keeps the default brush.
                    return Application.Current.TryFindResource("ProgressBarProgressBrush");
            }
        }

        /// <summary>
        /// convertit une couleur en status de tache
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
