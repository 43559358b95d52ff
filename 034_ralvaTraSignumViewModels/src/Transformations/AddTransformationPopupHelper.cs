/*
 * Builds and shows the non-modal popup for adding transformations to the selected traces. The view
 * model is built first, then the window that binds to it, and the window is shown last. The view
 * model is a chain: a montage group model whose label system matches the current perspective,
 * wrapped in a montage model, wrapped in the add-transformation model. The caller supplies two
 * handlers: a close action wired to the view model's RequestClose and a closing handler wired to
 * the window's Closing event. The created window is handed back through the out parameter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels.Settings;
using Unity;
using Toolbox.Utils;

namespace ralvaTra.Signum.ViewModels.Transformations
{
    /// <summary>
    /// Helper that instantiates a popout window for Add Trends
    /// </summary>
    public class AddTransformationPopupHelper
    {
        /// <summary>
        /// The out window is assigned before Show, so it is available to the caller even when
        /// showing it fails.
        /// </summary>
        public static void PrepareAndShowAddTransformationPopup(out System.Windows.Window popoutWindow, List<MontageTrace> traces, SignumStateManager state, Action _onRequestCloseAddTracesPopup, CancelEventHandler _trendsPopoutClosing)
        {
            var addTransformationViewModel = _PrepareVM(traces, state, _onRequestCloseAddTracesPopup);
            popoutWindow = _PrepareWindow(_trendsPopoutClosing, addTransformationViewModel);

            // Window.Show returns immediately, so this method does not wait for the popup to
            // close.
            popoutWindow.Show();
        }
        private static AddTransformationViewModel _PrepareVM(List<MontageTrace> selectedTraces,
                                                          SignumStateManager state,
                                                          Action _onRequestCloseAddTracesPopup)
        {
            // The patient state comes from the global Unity container rather than from the caller.
            var patientState = UnityResolver.UnityContainer.Resolve<PatientStateManager>();

            // The group's label system is the one whose id equals the perspective's id, or the
            // first configured one if none matches; SingleOrDefault throws if two label systems
            // share that id, and a null state leaves it null.
            var vm = new MontageGroupViewModel(state, patientState);
            //set labelsystem to current
            vm.SelectedLabelSystem = state?.ConfigCache.LabelSystems?.SingleOrDefault(l => l.LabelSystemId == state?.Perspective?.LabelSystemId);
            //if null then set to default
            if (vm.SelectedLabelSystem == null)
                vm.SelectedLabelSystem = state?.ConfigCache.LabelSystems?.FirstOrDefault();

            // The montage model wraps the group model, and the add-transformation model wraps the
            // montage model together with the traces passed in.
            var montageViewModel = new MontageViewModel(state, patientState, vm);
            var addTransformationViewModel = new AddTransformationViewModel(selectedTraces, state, montageViewModel);

            // The caller's close action runs when the view model raises RequestClose.
            addTransformationViewModel.RequestClose += _onRequestCloseAddTracesPopup;
            return addTransformationViewModel;
        }
        
        private static System.Windows.Window _PrepareWindow(CancelEventHandler _trendsPopoutClosing, AddTransformationViewModel addTransformationViewModel)
        {
            // The dialog service supplies the window, and the cast throws if it returns anything
            // other than a WPF Window.
            var trendPopoutWindow = (System.Windows.Window)_GetService<IDialogService>().GetWindow();

            // The control is loaded by its type name and assembly name, so renaming either string
            // breaks loading.
            trendPopoutWindow.Content = DialogService.LoadUserControlContent("ralvaTra.Signum.Controls.Transformations.AddTransformationControl", "ralvaTra.Signum.Controls");
            trendPopoutWindow.DataContext = addTransformationViewModel;

            // The popup has a fixed size of 800 by 900 and stays above other windows.
            trendPopoutWindow.Height = 800;
            trendPopoutWindow.Width = 900;
            trendPopoutWindow.WindowStyle = System.Windows.WindowStyle.ToolWindow;
            trendPopoutWindow.Topmost = true;
            trendPopoutWindow.Title = Localization.Strings.AddTrendString;
            // The caller's handler is subscribed here and is not removed by this class.
            trendPopoutWindow.Closing += _trendsPopoutClosing;
            return trendPopoutWindow;
        }

        /// <summary>
        /// Services are resolved from the shared ServiceContainer.Current instance.
        /// </summary>
        protected static TServiceContract _GetService<TServiceContract>() where TServiceContract : class
        {
            return ServiceContainer.Current.GetService<TServiceContract>();
        }
    }
}
