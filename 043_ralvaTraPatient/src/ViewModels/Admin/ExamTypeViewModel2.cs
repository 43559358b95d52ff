using ralvaTra.Patient.Data;
using System;
using System.ComponentModel;
using Toolbox.Utils;
using Toolbox.Utils.UITools;

namespace ralvaTra.Patient.ViewModels.Admin
{
    /// <summary>
    /// The <see cref="ExamTypeViewModel2"/> basically implements the same functionality as its base class,
    /// extended with editing of a help page of the selected <see cref="ExamType"/>.
    /// </summary>
	public class ExamTypeViewModel2 : ExamTypeViewModel
	{
        #region Constructor

        /// <summary>
        /// Creates an instance.
        /// </summary>
        /// <param name="source">A patient data source that provides services on which this viewmodel depends.</param>
        /// <param name="state">A patient state manager that provides access to global states of this viewmodel.</param>
        public ExamTypeViewModel2(IPatientData source, PatientStateManager state) : base(source, state)
		{
 			// The browse command is enabled only while an exam type is selected.
 			BrowseHelpPageCommand = new Command(_CanBrowseHelpPage, _ExecuteBrowseHelpPage);
            _helpPageChanged = false;
            PropertyChanged += _ExamTypeViewModel2PropertyChanged;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the <see cref="BrowseHelpPageCommand"/> object that opens a file browse dialog
        /// that makes it possible to select a XPS help page for the selected exam type.
        /// </summary>
        public Command BrowseHelpPageCommand { get; private set; }

        /// <summary>
        /// Gets / sets the IsDisabledVisible property.
        /// </summary>
        public bool IsDisabledVisible
        {
            get { return _isDisabledVisible; }
            set
            {
                _isDisabledVisible = value;
                _SendPropertyChanged("IsDisabledVisible");
            }
        }
        #endregion        
        #region Private Member Variables

        private bool _helpPageChanged;
        private bool _isDisabledVisible;
	    #endregion

        #region Implementation of Abstract Methods
        /// <summary>
        /// Called after the user has been logged in.
        /// </summary>
        /// <param name="sender">The initiator of this event.</param>
        /// <param name="e">An empty argument.</param>
        protected override void _LoggedIn(object sender, EventArgs e)
        {
            try
            {
                // The flag is set before the base login handling, so it stays on even if that call
                // throws. Exceptions are logged and not passed on.
                IsDisabledVisible = true;
                base._LoggedIn(sender, e);

            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
            }
        }

        /// <summary>
        /// Saves this <see cref="ExamTypeViewModel2"/> before changing/refreshing current data in this viewmodel.
        /// </summary>
        protected override void _PreRefreshSave()
		{
			base._PreRefreshSave();

            // The selection is read once, so the help page and the exam type id both come from the
            // same exam type.
            var selectedExamType = SelectedExamType;
		    if (_helpPageChanged)
            {
                try
                {
                    using (new WaitCursor(false))
                    {
                        // The base save has already run, so only the help page is written here. A
                        // failure is reported through State.Error instead of being rethrown, so
                        // the refresh still goes ahead.
                        _PatientDataSource.UpdateExamTypeHelpPage(selectedExamType.ExamTypeId, selectedExamType.HelpPage); 
                    }
                }
                catch (Exception e)
                {
                    State.Error = e;
                }
            }
            // The flag is cleared even when the update failed, so a failed help page change is not
            // retried on the next refresh.
            _helpPageChanged = false;
		}

		#endregion

		#region Overrides

	    /// <summary>
	    /// Called when a property of the selected exam type has changed.
	    /// Remembers if the help page path property has changed.
	    /// </summary>
	    /// <param name="sender"></param>
	    /// <param name="e"></param>
	    protected override void _SelectedExamTypePropertyChanged(object sender, PropertyChangedEventArgs e)
	    {
	        base._SelectedExamTypePropertyChanged(sender, e);
	        // Only a HelpPagePath change marks the help page for saving. All other property
	        // changes are left to the base save.
	        if (e.PropertyName == "HelpPagePath")
            {
                _helpPageChanged = true;
            }
        }

	    #endregion

        #region Private Member Functions

        /// <summary>
        /// Returns true if a command to show the open file dialog to select a XPS can be executed.
        /// </summary>
        /// <returns>true if a command to show the open file dialog to select a XPS can be executed; otherwise false.</returns>
        private bool _CanBrowseHelpPage()
	    {
            // The dialog result is written to the selected exam type, so browsing needs a
            // selection.
            return SelectedExamType != null;
	    }

        /// <summary>
        /// Shows the open file dialog to select a XPS for the help page of the selected exam type.
        /// </summary>
        private void _ExecuteBrowseHelpPage()
        {
            var files = _GetService<Toolbox.Utils.Interfaces.IFileDialogService>()
                                    .ShowOpenFileDialog("XPS Document (.xps)|*.xps", "*.xps", false, "", String.Empty);

            // A cancelled dialog, or any result other than exactly one file, leaves the help page
            // path as it was.
            if (files == null || files.Length != 1)
                return;

            // The help page is saved only once a HelpPagePath change notification reaches
            // _SelectedExamTypePropertyChanged.
            SelectedExamType.HelpPagePath = files[0];
		}

        #endregion

        #region Event handlers

        private void _ExamTypeViewModel2PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedExamType")
            {
                // A new selection starts with no pending help page change, so the flag only ever
                // refers to the exam type currently selected.
                _helpPageChanged = false;
            }
        }
        #endregion
	}
}
