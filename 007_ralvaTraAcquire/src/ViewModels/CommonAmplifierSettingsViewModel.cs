/*
 * Amplifier settings view model that also owns a vital-signs settings view model. It pushes the
 * video file split time to the recorder and decides whether online transfer mode can be selected.
 */
using Toolbox.Utils;
using System;
using ralvaTra.Acquire.ViewModels.Logics;
using Toolbox.VideoControl;
using ralvaTra.Signum.Data;
using ralvaTra.Localization;
using log4net;

namespace ralvaTra.Acquire.ViewModels
{
	public class CommonAmplifierSettingsViewModel : ToggleSettingRecordCameraViewModel
	{
		public CommonAmplifierSettingsViewModel(MainViewModel main, RecorderProxy recorder)
				: base(main, recorder, -1)
		{
			VitalSignsSettingsViewModel = new VitalSignsSettingsViewModel(main, recorder);
		}

		public VitalSignsSettingsViewModel VitalSignsSettingsViewModel { get; private set; }

		private int _videoFileSplitTimeIndex;
		public int VideoFileSplitTimeIndex
		{
			get { return _videoFileSplitTimeIndex; }
			set
			{
				_videoFileSplitTimeIndex = value;
				try
				{
					// Whatever index is given, the split time sent to the recorder is 5. A failed
					// push is logged, and the change notification still fires.
					RecorderProxy.VideoDescription.VideoFileSplitTimeMins = 5;
					RecorderProxy.SetInfo(RecorderProxy.VideoDescription);
				}
				catch (Exception er)
				{
					this._Logger.Error(er);
				}
				_SendPropertyChanged();
			}
		}

		public bool? IsOnlineTransferModeSelectionEnabled
		{
			get
			{
				// Returns true whenever the patient state is missing or not standalone, so this
				// never yields null.
				return MainViewModel?.PatientState?.IsStandaloneAcquisition != true;
			}
		}

		protected override void _OnLoggedIn(object sender, EventArgs eventArgs)
		{
			// Resetting the index on each login pushes the video description to the recorder
			// again.
			VideoFileSplitTimeIndex = 0;
			_SendPropertyChanged(nameof(IsOnlineTransferModeSelectionEnabled));
			base._OnLoggedIn(sender, eventArgs);
		}
	}
}
