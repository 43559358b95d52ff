/*
 * Lists the reader applications the user can open for one exam type and records which one is
 * chosen. Each entry is a helper whose command updates and saves the local configuration and then
 * raises ReaderToUseEvent. The view model subscribes to every helper and copies the reported name
 * into ReaderApp. The list order is: the "Review" entry when it is not already configured, then
 * each configured application, then a browse entry.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels.Properties;
using ralvaTra.Signum.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces; 

namespace ralvaTra.Patient.ViewModels
{
    public class SelectReaderViewModel : PatientViewModelBase
    {
        #region AddApp

        public void AddApp()
        {
        }

        #endregion

        #region Properties

        public string ReaderApp { get; set; }

        #endregion

        #region CTOR

        public SelectReaderViewModel(IPatientData source, PatientStateManager state, Guid examTypeId) : base(source, state, true)
        {
            _LoadApps(examTypeId);
        }

        /// <summary>
        /// All helpers get the same exam type id, so any choice is stored against that exam type.
        /// </summary>
        private void _LoadApps(Guid examTypeId)
        {
            List<SelectReaderHelper> helpers = new List<SelectReaderHelper>();
            SelectReaderHelper helper = new SelectReaderHelper();

            //Review is always default

            if (LocalConfiguration.CurrentConfiguration.ApplicationsToExamTypes.FirstOrDefault(u => u.ApplicationName == "Review") == null)
            {
                // This entry is added only when no configured application is named "Review";
                // otherwise the loop below lists that configured entry instead, so "Review"
                // appears once.
                helper.AppName = "Review";
                helper.AppPath = "";
                helper.ExamTypeId = examTypeId;

                // Every helper must be subscribed, or choosing it would never update ReaderApp.
                helper.ReaderToUseEvent += helper_ReaderToUseEvent;
                helpers.Add(helper);
            }

            //Loop over current pinned apps
            var pinnedApps = LocalConfiguration.CurrentConfiguration.ApplicationsToExamTypes;
            if (pinnedApps != null)
            {
                foreach (var cur in pinnedApps)
                {
                    // A new helper object is made for each configured application; only the
                    // variable is reused.
                    helper = new SelectReaderHelper();
                    helper.AppName = cur.ApplicationName;
                    helper.AppPath = cur.ApplicationPath;
                    helper.ExamTypeId = examTypeId;
                    helper.ReaderToUseEvent += helper_ReaderToUseEvent;

                    helpers.Add(helper);
                }
            }

            // The browse entry is recognised later only by its name matching this same resource
            // string, so the two lookups must stay in step.
            helper = new SelectReaderHelper();
            helper.AppName = _LoadString("BrowseWithDotsString");
            helper.AppPath = "";
            helper.ExamTypeId = examTypeId;

            helper.ReaderToUseEvent += helper_ReaderToUseEvent;
            helpers.Add(helper);
            this.SelectReaderHelpers = helpers.ToArray();

        }

        /// <summary>
        /// Get the name of the selected reader
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void helper_ReaderToUseEvent(object sender, ReaderToUseArgs e)
        {
            // Holds the last name reported by any helper; for a browsed file this is the file name
            // without its extension.
            ReaderApp = e.ReaderName;
        }

        #endregion
        public SelectReaderHelper[] SelectReaderHelpers { get; set; }

        protected override void _StaticDataRefreshed(RefreshHint hint)
        {
        }
        /// <summary>
        /// For sending the name of the selected reader
        /// </summary>
        public class ReaderToUseArgs : EventArgs
        {
            public ReaderToUseArgs(string name)
            {
                ReaderName = name;
            }

            public string ReaderName { get; set; }
        }

        #region SelectAppHelper

        public class SelectReaderHelper : ViewModelBase
        {
            #region CTOR

            public SelectReaderHelper()
            {
                SelectAppCommands = new List<Command>();
                // The command can always run; all choices are made inside _ExecuteSelectApp.
                SelectAppCommand = new Command(() => { return (true); }, _ExecuteSelectApp);
            }

            #endregion

            #region Properties

            public List<Command> SelectAppCommands { get; private set; }

            public bool CanExecuteCommand { get; set; }

            public Command SelectAppCommand { get; set; }

            public string AppName { get; set; }

            public Guid ExamTypeId { get; set; }

            public string AppPath { get; set; }

            #endregion

            #region Execute/Can Execute for Commands

            /// <summary>
            /// Handles three cases: the browse entry, an application already in the configuration,
            /// and an application that is not yet configured. Only a cancelled browse returns
            /// early. Every other path saves the configuration and reports the name.
            /// </summary>
            private void _ExecuteSelectApp()
            {
                string appName = AppName;
                string appPath = "";

                if (appName == _LoadString("BrowseWithDotsString"))
                {
                    // Offers only .exe files; anything other than exactly one chosen file ends the
                    // command without saving or raising the event.
                    string[] Choices = ServiceContainer.Current.GetService<IFileDialogService>().ShowOpenFileDialog("Application (.exe)|*.exe", "*.exe", false, null);

                    if (Choices != null && Choices.Length == 1)
                    {
                        appPath = Choices[0];
                        // For example, a chosen file Viewer.exe gives the name "Viewer", which is
                        // stored and reported.
                        appName = Path.GetFileNameWithoutExtension(appPath);

                        LocalConfiguration.CurrentConfiguration.SetExamTypeApplication(appName, appPath, ExamTypeId);
                    }
                    else
                    {
                        return;
                    }
                }
                else if (LocalConfiguration.CurrentConfiguration.ApplicationsToExamTypes.FirstOrDefault(u => u.ApplicationName == appName) != null)
                {
                    //Want to change the default reader?
                    if (LocalConfiguration.CurrentConfiguration.GetApplicationFromExamType(ExamTypeId).ApplicationName != appName)
                    {
                        // A configured application that is already the one set for this exam type
                        // needs no question. Any other configured application is set for this exam
                        // type only if the user answers Yes.
                        IMessageBoxService mbox = ServiceContainer.Current.GetService<IMessageBoxService>();
                        // The loaded text is a format string; the application name is inserted
                        // into it.
                        string s = _LoadString("DefaultApplicationString");
                        if (mbox.ShowYesNoQuestion(_LoadString("MakeDefaultApplicationString"), string.Format(s, appName)) == MessageBoxResult.Yes)
                        {
                            LocalConfiguration.CurrentConfiguration.SetExamTypeApplication(appName, AppPath, ExamTypeId);
                        }
                    }
                }
                else
                {
                    // An application not yet in the configuration, such as "Review", is stored for
                    // this exam type without asking.
                    LocalConfiguration.CurrentConfiguration.SetExamTypeApplication(appName, AppPath, ExamTypeId);
                }

                // Saving also runs when the user declined the prompt, so it may write an unchanged
                // configuration.
                LocalConfiguration.CurrentConfiguration.Save();

                //Let the LocalViewModel know which reader is selected
                if (ReaderToUseEvent != null)
                {
                    // The name is reported even when the user declined to make it the default.
                    ReaderToUseEvent(this, new ReaderToUseArgs(appName));
                }

            }

            #endregion

            public event EventHandler<ReaderToUseArgs> ReaderToUseEvent;
        }
        #endregion

    }
}
