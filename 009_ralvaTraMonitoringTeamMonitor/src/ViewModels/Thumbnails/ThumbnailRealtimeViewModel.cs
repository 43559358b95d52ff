/*
 * Runs a realtime thumbnail whose acquire process starts on InitExamData and restarts after every
 * exit. Its window is embedded in a container handle given by the view and resized to follow the
 * container size. A one-monitor start only switches the remote view to Intermittent mode. A
 * two-monitor start detaches the window and fills the other screen. Pin returns to Normal mode and
 * re-embeds the window. StatusMessage, ShowInternalAcquireContainer and ShowStartButton are
 * derived values; the class raises change notifications for them from its own PropertyChanged
 * handler and from OnAnotherScreen. PushPackets feeds deserialized packets to the status
 * indicator.
 */
using ralvaTra.Monitoring.Domain;
using ralvaTra.Monitoring.TeamMonitor.ViewModels.Displays;
using ralvaTra.Patient.Data;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using System.ServiceModel;
using System.Windows;
using System.Linq;

namespace ralvaTra.Monitoring.TeamMonitor.ViewModels.Thumbnails
{
	[ServiceBehavior (InstanceContextMode = InstanceContextMode.Single)]
	public class ThumbnailRealtimeViewModel: ThumbnailViewModel
	{
		/// <summary>
		/// Last container size from OnAcquireContainerSizeChanged. It stays at zero until the first
		/// size event, and AdaptAcquireSizeToContainer uses it.
		/// </summary>
		private double _containerWidth;
		private double _containerHeight;

		/// <summary>
		/// Counts every start, including automatic restarts after an exit, and is never reset here.
		/// </summary>
		private int _startingAttempt;
		private int _row;
		private int _column;
		
		private bool _onAnotherScreen;

		/// <summary>
		/// Zero until SetAcquireContainer is called. _MoveToInternalAcquireContainer reparents the
		/// window to this handle.
		/// </summary>
		private IntPtr _acquireContainerHandle = IntPtr.Zero;
		private int _columnSpan = 1;

		public int Row
		{
			get { return _row; }
			set
			{
				_row = value;
				_SendPropertyChanged("Row");
			}
		}

		public int Column
		{
			get { return _column; }
			set
			{
				_column = value;
				_SendPropertyChanged("Column");
			}
		}

		public int ColumnSpan
		{
			get { return _columnSpan; }
			set
			{
				_columnSpan = value;
				_SendPropertyChanged("ColumnSpan");
			}
		}

		public bool OnAnotherScreen
		{
			get { return _onAnotherScreen; }
			set
			{
				_onAnotherScreen = value;
				_SendPropertyChanged("OnAnotherScreen");
				_SendPropertyChanged("ShowInternalAcquireContainer");
				_SendPropertyChanged("StatusMessage");
			}
		}

		public string StatusMessage
		{
			get
			{
				if (State == AcquireState.Starting)
				{
					// The first start (_startingAttempt 1) shows the plain message. The third
					// start shows the message followed by " (3)".
					return _startingAttempt < 2 ? Localization.Strings.TeamMonitorStartingStatusMessageString : $"{Localization.Strings.TeamMonitorStartingStatusMessageString} ({_startingAttempt})";
				}

				return OnAnotherScreen ? Localization.Strings.TeamMonitorOnAnotherStringStatusMessageString : null;
			}
		}

		public override bool ShowStartButton
		{
			get { return !IsUnpinned; }
		}

		public bool ShowInternalAcquireContainer
		{
			get { return State == AcquireState.Started && !OnAnotherScreen; }
		}

		public ThumbnailRealtimeViewModel(MainViewModel mainViewModel, DisplayRealtimeViewModel displayViewModel) : base(mainViewModel, displayViewModel)
		{
			StartedEvent += OnStartedEvent;
			// Listens to its own notifications so that the derived properties refresh when State
			// or IsUnpinned change.
			PropertyChanged += OnPropertyChanged;
		}

		private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "State")
			{
				_SendPropertyChanged("StatusMessage");
				_SendPropertyChanged("ShowInternalAcquireContainer");
			}

			if (e.PropertyName == "IsUnpinned")
				_SendPropertyChanged("ShowStartButton");
		}

		private void OnStartedEvent(object sender, Guid e)
		{
			_MoveToInternalAcquireContainer();
		}

		public override void Pin()
		{
			Application.Current.Dispatcher?.BeginInvoke(new Action(() =>
			{
				_logger.Info($"{ExamId} - > Pin");

				IsUnpinned = false;

				if (OnAnotherScreen)
				{
					OnAnotherScreen = false;
					_MoveToInternalAcquireContainer();
				}
				
				Task.Run(() =>
				{
					try
					{
						_rcChannel.SetThumbnailSettings(new ThumbnailSettings
						{
							ShowFenveza = true,
							ShowTrends = true,
							ShowVideo = true,
							ShowMinimizeButton = false,
							ViewMode = RCViewMode.Normal
						});
					}
					catch (Exception e)
					{
						_logger.Error(e);
						_KillAcquireProcess(false);
					}
				});
			}));	
		}

		public override ThumbnailSettings GetThumbnailSettings()
		{
			_logger.Info($"{ExamId} - > GetThumbnailSettings");
			return new ThumbnailSettings
			{
				ShowFenveza = true,
				ShowTrends = true,
				ShowVideo = true,
				ShowMinimizeButton = false,
				ViewMode = RCViewMode.Normal
			};
		}
		
		public override void InitExamData(MonitoringExam monitoringExam, int inspectionInterval)
		{
			base.InitExamData(monitoringExam, inspectionInterval);
			// Realtime thumbnails start acquiring as soon as exam data is set.
			_StartAcquireProcess();
		}

		protected override void _StartAcquireProcess()
		{
			State = AcquireState.Starting;
			// The counter is incremented before the base start, so StatusMessage already shows the
			// new attempt number.
			_startingAttempt++;
			base._StartAcquireProcess();
		}

		protected override void _AcquireProcessOnExited(object sender, EventArgs e)
		{
			base._AcquireProcessOnExited(sender, e);
			// Restarts after every exit with no limit in this class, and each restart increments
			// _startingAttempt.
			_StartAcquireProcess();
		}
		
		public void SetAcquireContainer(IntPtr ptr)
		{
			_logger.Info($"{ExamId} - > SetAcquireContainer");
			_acquireContainerHandle = ptr;
		}

		protected void _MoveToInternalAcquireContainer()
		{
			_logger.Info($"{ExamId} - > _MoveToInternalAcquireContainer");

			IsUnpinned = false;

			Task.Run(async () =>
			{
                WindowBehavior.SetWindowStylesChild(_originalWindowHandle);
                WindowBehavior.SetParent(_originalWindowHandle, _acquireContainerHandle);
                WindowBehavior.ShowWindowAsync(_originalWindowHandle, 3); //SW_SHOWMAXIMIZED

				// The window is resized twice, after 0.5 s and then 2 s more, so the size is
				// reapplied if the window changed after the first pass.
				await Task.Delay(500).ConfigureAwait(false);
				AdaptAcquireSizeToContainer();

				await Task.Delay(2000).ConfigureAwait(false);
				AdaptAcquireSizeToContainer();
			});
		}

		public void ReleaseCommonContainer()
		{
			// Only an unpinned thumbnail is pinned back; otherwise the call does nothing.
			if (!IsUnpinned)
				return;
			
			Pin();
		}
		
		public override void PushPackets(byte[] packets)
		{
			try
			{
				// Null input or a null deserialization result pushes nothing. Exceptions are
				// logged and swallowed.
				if (packets == null)
					return;
				
				var deserializedPackets = PacketSerializer.Deserialize(packets, PacketCompression.None);
				if (deserializedPackets == null)
					return;
					
				foreach (var deserializedPacket in deserializedPackets)
					StatusIndicatorViewModel.Push(deserializedPacket);
			}
			catch (Exception e)
			{
				_logger.Error(e);
			}
		}

		protected override void _StartOneMonitor()
		{
			// The window stays where it is; only the unpinned flag and the remote view mode
			// change.
			IsUnpinned = true;

			Task.Run(() =>
            {
                try
                {
                    _rcChannel.SetThumbnailSettings(new ThumbnailSettings
                    {
                        ShowFenveza = true,
                        ShowTrends = true,
                        ShowVideo = true,
                        ShowMinimizeButton = false,
                        ViewMode = RCViewMode.Intermittent
                    });
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                    _KillAcquireProcess(false);
                }
            });
		}

		protected override void _StartTwoMonitors(System.Windows.Forms.Screen anotherScreen)
		{
			OnAnotherScreen = true;
			IsUnpinned = true;

			// Detaching the window from its parent and applying popup style makes it a top-level
			// window before it is sized to the other screen.
			WindowBehavior.SetParent(_originalWindowHandle, IntPtr.Zero);
			WindowBehavior.SetWindowStylesPopup(_originalWindowHandle);
			WindowBehavior.MoveWindow(_originalWindowHandle, anotherScreen.Bounds.X, anotherScreen.Bounds.Y, anotherScreen.Bounds.Width, anotherScreen.Bounds.Height, true);
			WindowBehavior.ShowWindowAsync(_originalWindowHandle, 3); //SW_MAXIMIZE
			
			Task.Run(() =>
			{
				try
				{
					_rcChannel.SetThumbnailSettings(new ThumbnailSettings
					{
						ShowFenveza = true,
						ShowTrends = true,
						ShowVideo = true,
						ShowMinimizeButton = true,
						ViewMode = RCViewMode.Intermittent
					});
				}
				catch (Exception e)
				{
					_logger.Error(e);
					_KillAcquireProcess(false);
				}
			});
		}

		protected override bool _OnCanStartExecute()
        {
            // The start command is enabled only when the thumbnail is started and pinned.
            return State == AcquireState.Started && !IsUnpinned;
        }

		public override void OnAcquireContainerSizeChanged(object sender, SizeChangedEventArgs e)
		{
			_containerWidth = e.NewSize.Width;
			_containerHeight = e.NewSize.Height;

			// The size is stored even when nothing is running, so the next resize uses the latest
			// values.
			if (_process == null || State != AcquireState.Started) return;
			if(!OnAnotherScreen)
				AdaptAcquireSizeToContainer();
		}

		private void AdaptAcquireSizeToContainer()
		{
			if (OnAnotherScreen)
				return;
			// Example: an 800x600 container gives a window at (-7,-7) sized 814x614, so the window
			// extends 7 pixels past each edge.
			WindowBehavior.MoveWindow(_originalWindowHandle, -7, -7, (int)Math.Round(_containerWidth) + 14, (int)Math.Round(_containerHeight) + 14, true);
		}
	}
}
