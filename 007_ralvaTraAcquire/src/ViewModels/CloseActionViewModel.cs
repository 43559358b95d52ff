/*
 * Holds the user's choice when closing while a recording is in progress: the recording is either
 * stopped or continued. CloseAction stays Unknown until one of the two commands runs.
 */
using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Patient.CommonUI;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.LittleHelper;
using ralvaTra.Signum.Server;
using log4net;
using System.Data.Entity;
using System.Runtime.CompilerServices;
using Toolbox.Utils;
using Toolbox.VideoControl;

namespace ralvaTra.Acquire.ViewModels
{
	public class CloseActionViewModel : ViewModelBase
	{
		private string _message;
		public string Message
		{
			get { return _message; }
			set
			{
				_message = value;
				_SendPropertyChanged("Message");
			}
		}

		public CloseAction CloseAction { get; private set; } = CloseAction.Unknown;

		/// <summary>
		/// Each get builds a new Command that can always execute and only records the choice.
		/// </summary>
		public Command StopRecordingCommand
		{
			get
			{
				return new Command(
					() =>
					{
						return true;
					},
					_ExecuteStopRecording
				);
			}
		}

		void _ExecuteStopRecording()
		{
			CloseAction = CloseAction.StopRecording;
		}

		public Command ContinueRecordingCommand
		{
			get
			{
				return new Command(
					() =>
					{
						return true;
					},
					_ExecuteContinueRecording
				);
			}
		}

		void _ExecuteContinueRecording()
		{
			CloseAction = CloseAction.ContinueRecording;
		}
	};
}
