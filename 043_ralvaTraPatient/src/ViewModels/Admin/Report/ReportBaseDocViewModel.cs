/*
 * Abstract base for view models that edit a report type's template as a flow document. It keeps
 * the shared report state, data source and state manager that subclasses use. The cancel command
 * throws away edits by reloading the stored template and rebuilding the document. Saving strips
 * free text and image sources, stores new images, saves the XAML as UTF-8 bytes and then puts the
 * editing content back. Subclasses supply UpdateViewChildren to rebind their views after a reload.
 */
using System;
using System.Linq;
using System.Text;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Reports.Parser;
using System.Windows.Markup;
using System.IO;
using ralvaTra.Patient.Reports;
using Toolbox.Utils;
using Toolbox.Utils.UITools;

namespace ralvaTra.Patient.ViewModels.Admin.Report
{
    public abstract class ReportBaseDocViewModel : PatientViewModelBase
    {
        #region Private properties

        /// <summary>
        /// Holds the selected report type and the current flow document, which both cancel and save
        /// read and replace.
        /// </summary>
        protected ReportState _reportState;
        

        protected IPatientData _source;

        protected PatientStateManager _state;

        #endregion Private properties

        #region Abstracting Methods

        /// <summary>
        /// Called after cancel replaces the flow document, so a subclass can point its child views
        /// at the new document.
        /// </summary>
        public abstract void UpdateViewChildren();

        #endregion Abstracting Methods

        #region Constructor
        public ReportBaseDocViewModel(IPatientData source, PatientStateManager state, ReportState reportState)
            : base(source, state, true)
        {
            CancelReportTypeCommand = new Command(CanCancelReportType, ExecuteCancelReportType);
            _reportState = reportState;
            _source = source;
            _state = state;
        }
        #endregion Constructor

        #region Command
        public Command CancelReportTypeCommand { get; protected set; }
        #endregion Command

        #region Command

        public virtual void ExecuteCancelReportType()
        {
            try
            {
                // With no selected report type there is nothing to reload, so the command does
                // nothing.
                if (this._reportState.SelectedReportType == null)
                    return;
                // The report type is matched by id in the state's cached list, but its template is
                // fetched fresh from the data source, which discards unsaved edits.
                ReportType refreshedReportType = this.State.ReportTypes.FirstOrDefault(u => u.ReportTypeId == this._reportState.SelectedReportType.ReportTypeId);
                using (new WaitCursor(false))
                    this._reportState.SelectedReportType.Template = this._PatientDataSource.GetReportTypeTemplate(refreshedReportType.ReportTypeId);
                // Rebuild the document first, then update the children, then raise the change
                // notice, so views bind to the new document.
                this._reportState.CurrentFlowDocument = this._reportState.BuildFlowDocument(this._reportState.SelectedReportType.Template);
                this.UpdateViewChildren();
                this._SendPropertyChanged("SelectedReportType");
            }
            catch (Exception ex)
            {
                // Failures go to State.Error instead of being thrown to the caller.
                this.State.Error = ex;
            }
        }

        public virtual bool CanCancelReportType()
        {
            return true;
        }

        #endregion Command

        #region Save

        protected void _SaveDocument()
        {
            try
            {
                using (new WaitCursor(false))
                {
                    DocumentManager doc;
                    bool newImage = false;
                    // Saving needs both a selected type and a document; without either it returns
                    // with nothing changed.
                    if (_reportState.SelectedReportType == null || _reportState.CurrentFlowDocument == null)
                        return;

                    //Add information about free text.
                    FreeTextHelper.AddValueTypes(_reportState.CurrentFlowDocument, _state.ReportFields);

                    //Insert images into the database and remove Uri source from document.

                    doc = new DocumentManager();
                    doc.XamlDocument = _reportState.CurrentFlowDocument;
                    _reportState.CurrentFlowDocument = doc.ReadFlowDocument();

                    // Only named images not yet in the database are inserted, and newImage records
                    // whether any were added.
                    foreach (string image in doc.GetImageList())
                    {
                        if (!String.IsNullOrEmpty(image) && !_PatientDataSource.IsImageInDb(image))
                        {
                            _SaveReportTypeImage(_reportState.SelectedReportType.ReportTypeId, image);
                            newImage = true;
                        }
                    }

                    // Image sources are removed only after the image list has been collected, so
                    // the saved template carries no file sources.
                    doc.RemoveImageSource();

                    //Remove value from freetext so the contain size is valid.
                    FreeTextHelper.RichTextBoxToField(doc.XamlDocument);

                    //Save to memory and feed back to view model.
                    string xaml = XamlWriter.Save(doc.XamlDocument);
                    // The template is stored as the UTF-8 bytes of the XAML, and its change time
                    // is stamped before the update.
                    _reportState.SelectedReportType.Template = Encoding.UTF8.GetBytes(xaml);
                    _reportState.SelectedReportType.LastChanged = DateTime.Now;
                    _PatientDataSource.UpdateReportType(_reportState.SelectedReportType);

                    //Add free text back to document.
                    doc.SetImageSource();
                    // After the update the image sources and free text are put back, so the open
                    // document looks as it did before saving.
                    FreeTextHelper.FieldToRichTextBox(doc.XamlDocument);

                    //Update the cache so the change is reflected all over.
                    if (newImage)
                        State.RefreshStaticData(RefreshHint.ReportTypes);
                }
            }
            catch (Exception ex)
            {
                State.Error = ex;
            }
        }

        protected void _SaveReportTypeImage(Guid reportTypeId, string imageName)
        {
            // The width is measured from the file under the full report image path, while the
            // bytes are loaded by name only.
            int width = ImageHelper.GetImageWidth(System.IO.Path.Combine(ImageHelper.ReportImagePathFull, imageName));
            byte[] imageData = ImageHelper.ReportImageToByte(imageName, true); 
            using (new WaitCursor(false))
            {
                ReportTypeImage image = new ReportTypeImage();
                image.ReportTypeId = reportTypeId;
                image.ImageName = imageName;
                image.LastChanged = DateTime.Now;
                image.ImageWidth = width;
                image.Data = imageData;
                _source.InsertReportTypeImage(image);
            }
        }

        #endregion Save
    }
}
