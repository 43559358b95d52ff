using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using ralvaTra.Signum.Data;

namespace ralvaTra.Acquire.Controls
{
    /// <summary>
    /// Converts an <see cref="AmplifierStatus"/> object to a boolean value based on the specified parameter.
    /// </summary>
    /// <remarks>The converter interprets the <paramref name="parameter"/> as a set of conditions, each
    /// represented by a string keyword. These keywords describe different aspects of the amplifier status, such as
    /// connection state, mode, or recording status. Multiple keywords can be combined using the pipe ('|') character.
    /// Matching is case-insensitive. The following keywords are supported:
    /// <para>- For <see cref="AmplifierStatus.ConnectionStatus"/>: "disconnected", "connecting", "connected"</para>
    /// <para>- For <see cref="AmplifierStatus.Mode"/> (only when <see cref="AmplifierStatus.ConnectionStatus"/> is
    /// connected): "none", "stop", "eegdata", "impedance"</para>
    /// <para>- For recording status: "isrecording"</para>
    /// <para>- For inversion: "invert"</para>
    /// <para>If multiple keywords are used, the method evaluates to true if any of the specified conditions is met. If the
    /// "invert" keyword is included, the result of the evaluation is inverted.</para>
    /// </remarks>
    /// <example>
    /// In WPF XAML you can use this converter to to control whether a ComboBox is enabled (IsEnabled):
    /// <code>
    ///    IsEnabled="{Binding Path=AmplifierStatus,
    ///                        Converter={StaticResource AmplifierStatusToBooleanConverter},
    ///                        ConverterParameter='eegdata|isrecording|invert'}"
    /// </code>
    /// If AmplifierStatus.ConnectionStatus is connected and AmplifierStatus.Mode is eegdata, or AmplifierStatus.IsRecording
    /// is true, then the expression is false and the ComboBox will be disabled. If none of these conditions is met,
    /// the expression is true (because of the "invert" keyword) and the ComboBox will be enabled.
    /// </example>
    internal class AmplifierStatusToBooleanConverter : IValueConverter
    {
        /// <param name="parameter">A string containing a set of keywords to control how the return value is computed.
        /// Valid keywords are: disconnected, connecting, connected, none, stop, eegdata, impedance, isrecording
        /// and invert. See <see cref="AmplifierStatusToBooleanConverter"/>.</param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The type checks come first because WPF passes the bound value as object. A null
            // value is not an AmplifierStatus and throws here too.
            if (!(value is AmplifierStatus))
            {
                throw new ArgumentException("value must be of type AmplifierStatus");
            }

            if (parameter != null && !(parameter is string))
            {
                throw new ArgumentException("parameter must be null or of type string");
            }

            var matched = false;
            // Splitting on '|' keeps empty entries, and ToLower makes matching case-insensitive. A
            // null parameter becomes a single empty keyword that matches nothing, so the result is
            // false unless inverted. Keywords are not trimmed, so "eegdata | invert" matches
            // neither keyword.
            var keywords = ((parameter as string) ?? string.Empty).ToLower().Split('|');

            var status = (AmplifierStatus)value;

            // The branches set matched only to true, never back to false, so any matching keyword makes
            // the result true before inversion.
            switch (status.ConnectionStatus)
            {
                case AmplifierConnectionStatuses.Disconnected:
                    if (keywords.Contains("disconnected"))
                    {
                        matched = true;
                    }

                    break;
                case AmplifierConnectionStatuses.Connecting:
                    if (keywords.Contains("connecting"))
                    {
                        matched = true;
                    }

                    break;
                case AmplifierConnectionStatuses.Connected:
                    // Contains on the split array compares whole entries, so "connected" does not
                    // match "disconnected" or "connecting".
                    if (keywords.Contains("connected"))
                    {
                        matched = true;
                    }

                    break;
            }

            // Mode keywords only count while connected, so "stop" with a disconnected amplifier
            // still gives false.
            if (status.ConnectionStatus == AmplifierConnectionStatuses.Connected)
            {
                switch (status.Mode)
                {
                    case AmplifierModes.None:
                        if (keywords.Contains("none"))
                        {
                            matched = true;
                        }

                        break;
                    case AmplifierModes.Stop:
                        if (keywords.Contains("stop"))
                        {
                            matched = true;
                        }

                        break;
                    case AmplifierModes.FenvezaData:
                        if (keywords.Contains("eegdata"))
                        {
                            matched = true;
                        }

                        break;
                    case AmplifierModes.Impedance:
                        if (keywords.Contains("impedance"))
                        {
                            matched = true;
                        }

                        break;
                }
            }

            // The recording check applies whatever the connection status is, unlike the mode
            // keywords.
            if (((RecordingStatus)status).IsRecording && keywords.Contains("isrecording"))
            {
                matched = true;
            }

            // Invert is applied last, after every condition. For example,
            // "eegdata|isrecording|invert" while recording gives true, which becomes false.
            var inv = keywords.Contains("invert");

            // Invert if needed
            matched ^= inv;

            // The result is boxed as a bool, so the binding target must accept a boolean.
            return matched;
        }

        /// <exception cref="NotSupportedException">Always thrown; converting back is not supported.</exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Bindings using this converter must be one-way, because any write-back throws.
            throw new NotSupportedException();
        }
    }
}
