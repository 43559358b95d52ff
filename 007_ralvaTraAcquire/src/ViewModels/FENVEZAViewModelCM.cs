/*
 * Takes its display toggles from the remote-control buses resolved from the Unity container. At
 * construction it reads the current thumbnail settings through the get bus and applies them, and
 * each later SetThumbnailSettings event from the receive bus applies new ones. Applying sets the
 * three CMShow flags, the main view mode and the operator's minimize button. Construction also
 * adds a PacketsForwarder to the recorder's post-processors.
 */
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Threading;
using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Monitoring.Domain;
using ralvaTra.Monitoring.Domain.RC;
using ralvaTra.Patient.CommonUI;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Desktop.Logics;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.ViewModels.Logics;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels.Logics;
using Microsoft.Win32;
using Toolbox.Utils;
using Customers.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.FileFormats.Signum;
using Unity;
using log4net;

namespace ralvaTra.Acquire.ViewModels
{
    /// <summary>
    /// Variant whose thumbnail FENVEZA, trends and video visibility, view mode and minimize button are
    /// set by remote control.
    /// </summary>
    public class FENVEZAViewModelCM : FENVEZAViewModel
    {
        public FENVEZAViewModelCM(MainViewModel main, RecorderProxy recorder, VideoViewModel videoViewModel, OperatorViewModel operatorViewModel) : base(main, recorder, videoViewModel)
        {
            _operatorViewModel = operatorViewModel;
            UnityResolver.UnityContainer.Resolve<IRemoteControlReceiveBus>().SetThumbnailSettings += RcReceiveBusOnSetThumbnailSettings;
            _remoteControlGetBus = UnityResolver.UnityContainer.Resolve<IRemoteControlGetBus>();
            _Init();
        }

        private void _Init()
        {
            var thumbnailSettings = _remoteControlGetBus.GetThumbnailSettings();
            CMShowFenveza = thumbnailSettings.ShowFenveza;
            CMShowTrends = thumbnailSettings.ShowTrends;
            CMShowVideo = thumbnailSettings.ShowVideo;
            _operatorViewModel.ShowMinimizeButton = thumbnailSettings.ShowMinimizeButton;
            MainViewModel.ViewMode = thumbnailSettings.ViewMode;

            RecorderProxy.AddPostProcessor(new PacketsForwarder(), true);
        }


        /// <summary>
        /// A null settings object leaves everything as it was. Here the minimize button is set
        /// through MainViewModel.OperatorViewModel, whereas _Init sets it on the operator view
        /// model passed to the constructor.
        /// </summary>
        private void RcReceiveBusOnSetThumbnailSettings(object sender, ThumbnailSettings settings)
        {
            if (settings == null)
                return;

            CMShowFenveza = settings.ShowFenveza;
            CMShowTrends = settings.ShowTrends;
            CMShowVideo = settings.ShowVideo;
            MainViewModel.ViewMode = settings.ViewMode;
            MainViewModel.OperatorViewModel.ShowMinimizeButton = settings.ShowMinimizeButton;
        }


        /// <summary>
        /// CMShowVideo reads false while the right toolbar's video view model has no video,
        /// whatever was set. It is re-announced only when set, so a change in HasVideo alone raises
        /// nothing from this class.
        /// </summary>
        public bool CMShowVideo { get { return _cmShowVideo && RightToolbarViewModel.VideoViewModel.HasVideo; } set { _cmShowVideo = value; _SendPropertyChanged(nameof(CMShowVideo)); } }
        public bool CMShowFenveza { get { return _cmShowFenveza; } set { _cmShowFenveza = value; _SendPropertyChanged(nameof(CMShowFenveza)); } }
        public bool CMShowTrends { get { return _cmShowTrends; } set { _cmShowTrends = value; _SendPropertyChanged(nameof(CMShowTrends)); } }

        private readonly OperatorViewModel _operatorViewModel;
        private readonly IRemoteControlGetBus _remoteControlGetBus;

        private bool _cmShowVideo;
        private bool _cmShowFenveza;
        private bool _cmShowTrends;


    }
}
