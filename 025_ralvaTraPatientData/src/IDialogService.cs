/*
 * Declares showing dialogs by dialog name and assembly name with a data context, and getting a
 * window object.
 */
namespace ralvaTra.Patient.Data
{
    public interface IDialogService
    {
        bool? ShowTransparentDialog(string dialogName, string assemblyName, object datacontext,double dialogOpacity = 0.9);
        /// <summary>
        /// The out parameter hands back the dialog instance alongside the returned result object.
        /// </summary>
        object ShowTransparentDialog(string dialogName, string assemblyName, object datacontext, double opacity, bool keepWaiting, out object dialogInstance, bool topmostWindow = true);
        object GetWindow();
        object ShowTopMostModalDialog(string dialogName, string assemblyName, object datacontext);

    }
}
