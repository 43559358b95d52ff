/*
 * Base view model that reaches the shared state and perspective selector through MainViewModel,
 * and forwards its load, shutdown, login and logout events to virtual no-op hooks.
 */
using System;
using ralvaTra.Patient.ViewModels.Logics;
using ralvaTra.Signum.ViewModels;
using ralvaTra.Signum.ViewModels.Logics;
using Toolbox.Utils;

namespace ralvaTra.Acquire.ViewModels
{
    public class AcquireViewModelBase : ViewModelBase
    {
        public MainViewModel MainViewModel { get; private set; }
        public SignumStateManager State => MainViewModel?.State;
        public PerspectiveSelector PerspectiveSelector => State?.PerspectiveSelector;

        public AcquireViewModelBase(MainViewModel mainViewModel)
        {
            // With a null main view model, no events are subscribed, and MainViewModel, State and
            // PerspectiveSelector all stay null.
            if (mainViewModel == null)
                return;

            MainViewModel = mainViewModel;
            MainViewModel.Loaded += _MainViewModelLoaded;
            MainViewModel.ShuttingDown += _MainViewModelShuttingDown;
            MainViewModel.LoginViewModel.LoggedIn += _OnLoggedIn;
            MainViewModel.LoginViewModel.LoggedOut += _OnLoggedOut;
        }

        protected virtual void _OnLoggedOut(object sender, EventArgs e)
        {
        }

        protected virtual void _OnLoggedIn(object sender, EventArgs eventArgs)
        {
        }

        protected virtual void _MainViewModelLoaded()
        {
        }

        protected virtual void _MainViewModelShuttingDown()
        {
        }
    }
}
