/*
 * Binding converter that takes the TabItemCommands stored in an exam tab's Tag and returns one of
 * its commands, chosen by a converter parameter naming a TabItemCommand member.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Toolbox.Utils;

namespace ralvaTra.Signum.Controls
{
    public class TagToCommandConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            TabItemCommands cmds = value as TabItemCommands;
            // Enum.Parse is case-sensitive and throws on an unknown name, so "Popout" works but
            // "PopOut" throws. A value that is not a TabItemCommands instance yields null.
            TabItemCommands.TabItemCommand eCmd = (TabItemCommands.TabItemCommand)Enum.Parse(typeof(TabItemCommands.TabItemCommand), parameter.ToString());

            if (eCmd == TabItemCommands.TabItemCommand.CloseExam && cmds != null)
            {
                return cmds.CloseExamCommand;
            }

            if (eCmd == TabItemCommands.TabItemCommand.Popout && cmds != null)
            {
                return cmds.PopoutExamCommand;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converts one way only; converting back throws.
            throw new NotImplementedException();
        }
    }
}
