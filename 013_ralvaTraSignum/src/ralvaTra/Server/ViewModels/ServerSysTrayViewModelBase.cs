/*
 * Tray window model that ties a ServerLogicsBase to the tray UI: console, tooltip and clear events
 * from the logics are copied into the base view model's console text and tooltip. Status changes
 * trigger a UI refresh, and exiting stops the server before the window exits.
 */
using ralvaTra.Server.Logics.Common;
using System.Windows;
using System.Windows.Media.Imaging;
using ralvaTra.Patient.CommonUI;
using Toolbox.Utils.CustomEventArgs;
using Toolbox.Utils;
using Toolbox.Utils.ExtensionMethods;
using Toolbox.Utils.SysTrayWindow.ViewModels;


namespace ralvaTra.Server.ViewModels
{
    public class ServerSysTrayViewModelBase : SysTrayWindowViewModelBase
    {
        #region Fields

        protected ServerLogicsBase _serverLogics;

        #endregion

        #region Ctors

        public ServerSysTrayViewModelBase(ServerLogicsBase serverLogics)
        {
            _serverLogics = serverLogics;
            _serverLogics.ConsoleMessageReady += _OnConsoleMessageReady;
            _serverLogics.ToolTipMessageReady += _OnToolTipMessageReady;
            _serverLogics.ClearConsole += _OnClearConsole;
            _serverLogics.StatusChanged += _ServerLogicsStatusChanged;
            
        }

        #endregion


        #region Methods

        private void _ServerLogicsStatusChanged(object sender, System.EventArgs e)
        {
            // Runs on every StatusChanged, which can arrive on the start or restart worker thread
            // instead of the UI thread.
            Application.Current.InvalidateRequerySuggested();
        }

        protected override void _ExecuteExit()
        {
            // The server is stopped synchronously before the base exit runs.
            _serverLogics.Stop();
            base._ExecuteExit();
        }

        private void _OnClearConsole(object sender, System.EventArgs e)
        {
            base.ClearConsole();
        }

        private void _OnToolTipMessageReady(object sender, MessageEventArgs e)
        {
            ToolTipText = e.Message;
        }

        private void _OnConsoleMessageReady(object sender, MessageEventArgs e)
        {
            // Each message is assigned separately, and the base ConsoleText setter decides how it
            // is stored.
            base.ConsoleText = e.Message;
        }


        public override string ToolTipImagePath
        {
            // If the resource is missing or is not a BitmapImage, the as-cast yields null and this
            // getter throws NullReferenceException; the same applies to _GetImagePath.
            get { return (Application.Current.TryFindResource(Images.Tasks24ImageKey) as BitmapImage).UriSource.ToString(); }
        }

        protected override string _GetImagePath()
        {
           return (Application.Current.TryFindResource(Images.Warning32ImageKey) as BitmapImage).UriSource.ToString();
        }

        #endregion
    }
}
