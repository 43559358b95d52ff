using System;
using System.Windows;
using ralvaTra.Acquire.Config.Wizard;
using ralvaTra.Acquire.Config.Wizard.ViewModels;

namespace ralvaTra.Acquire.ConfigWizard
{
    internal static class Program
    {
        /// <summary>Creates the desktop wizard's state manager and shows it in the wizard window.</summary>
        [STAThread]
        private static void Main()
        {
            var app = new Application();
            app.Run(new ServerConfigWizardWindow(new DesktopConfigWizardStateManager()));
        }
    }
}
